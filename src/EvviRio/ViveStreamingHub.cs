/*
 * Installs Vive Streaming Hub by downloading its setup file from the configured server and running
 * it with silent switches, then checks with winget. Call SetOptions first, because Install needs
 * the server for the download and the folder for the installer path.
 */
using System.IO;
using EvviRio.Interfaces;
using EvviRio.Models;
using Installer;

namespace EvviRio;

public partial class ViveStreamingHub : ISoftware
{
    public static int StaticAppId = 24;
    private static readonly Serilog.ILogger log = Serilog.Log.ForContext(typeof(ViveStreamingHub));
    public int AppId { get { return StaticAppId; } }
    public string Status { get; set; } = ExecutionResult.WaitToExecute;
    public bool ToDo { get; set; } = SettingsService.GetSettings().ViveStreamingHub.NeedToInstall;
    public string Name { get; set; } = SettingsService.GetSettings().ViveStreamingHub.Description;
    public SoftwareType SoftwareType { get; set; } = SettingsService.GetSettings().ViveStreamingHub.SoftwareType;

    private string _serverUri;
    private string _downPath;

    public bool Install()
    {
        log.Information($"Install {typeof(ViveStreamingHub)}");

        // The download outcome is not checked. Success is decided only by the winget check after
        // the installer exits.
        Downloader.Download(SettingsService.GetSettings().ViveStreamingHub.AppName, _serverUri, _downPath);

        SoftwareMsiInstaller.InstallProgram(Path.Combine(_downPath, SettingsService.GetSettings().ViveStreamingHub.AppName), "/quiet /SILENT, /VERYSILENT");

        return IsInstalled();
    }

    public bool IsInstalled()
    {
        // Detection uses winget only.
        return SoftwareService.IsInstalledWithWinget(SettingsService.GetSettings().ViveStreamingHub.AppInstalledName);
    }

    public void SetOptions(string server, string downpath)
    {
        _serverUri = server;
        _downPath = downpath;
    }
}
