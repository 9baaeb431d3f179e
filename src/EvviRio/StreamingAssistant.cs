/*
 * Installs Streaming Assistant by downloading the setup file named in the settings and running it
 * silently, then asks winget whether it is present. SetOptions must be called first with the
 * server and the download folder. Install uses both, and Path.Combine throws on a null folder.
 */
using System.IO;
using EvviRio.Interfaces;
using EvviRio.Models;
using Installer;

namespace EvviRio;

public partial class StreamingAssistant : ISoftware
{
    public static int StaticAppId = 19;
    private static readonly Serilog.ILogger log = Serilog.Log.ForContext(typeof(StreamingAssistant));
    public int AppId { get { return StaticAppId; } }
    public string Status { get; set; } = ExecutionResult.WaitToExecute;

    public bool ToDo { get; set; } = SettingsService.GetSettings().StreamingAssistant.NeedToInstall;
    public string Name { get; set; } = SettingsService.GetSettings().StreamingAssistant.Description;
    public SoftwareType SoftwareType { get; set; } = SettingsService.GetSettings().StreamingAssistant.SoftwareType;


    private string _serverUri;
    private string _downPath;

    public bool Install()
    {
        log.Information($"Install {typeof(StreamingAssistant)}");

        // The download result is not checked. The winget check at the end decides success.
        Downloader.Download(SettingsService.GetSettings().StreamingAssistant.AppName, _serverUri, _downPath);

        SoftwareMsiInstaller.InstallProgram(Path.Combine(_downPath, SettingsService.GetSettings().StreamingAssistant.AppName), "/quiet /SILENT, /VERYSILENT");

        return IsInstalled();
    }

    public bool IsInstalled()
    {
        // Detection uses winget only, with no choco or registry check.
        return SoftwareService.IsInstalledWithWinget(SettingsService.GetSettings().StreamingAssistant.AppInstalledName);
    }

    public void SetOptions(string server, string downpath)
    {
        _serverUri = server;
        _downPath = downpath;
    }
}
