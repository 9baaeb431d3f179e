/*
 * Installs Virtual Desktop by downloading the installer named in the settings and running it with
 * /quiet, then detects it through the registry. SetOptions must supply the server and the download
 * folder before Install, because both feed the download and the installer path.
 */
using System.IO;
using EvviRio.Interfaces;
using EvviRio.Models;
using Installer;

namespace EvviRio;

public partial class VirtualDesktop : ISoftware
{
    public static int StaticAppId = 23;
    private static readonly Serilog.ILogger log = Serilog.Log.ForContext(typeof(VirtualDesktop));
    public int AppId { get { return StaticAppId; } }
    public string Status { get; set; } = ExecutionResult.WaitToExecute;
    public bool ToDo { get; set; } = SettingsService.GetSettings().VirtualDesktop.NeedToInstall;
    public string Name { get; set; } = SettingsService.GetSettings().VirtualDesktop.Description;
    public SoftwareType SoftwareType { get; set; } = SettingsService.GetSettings().VirtualDesktop.SoftwareType;

    private string _serverUri;
    private string _downPath;

    public bool Install()
    {
        log.Information($"Install {typeof(VirtualDesktop)}");

        // The download result is not used. Install's answer comes from IsInstalled after the
        // installer exits.
        Downloader.Download(SettingsService.GetSettings().VirtualDesktop.AppName, _serverUri, _downPath);

        SoftwareMsiInstaller.InstallProgram(Path.Combine(_downPath, SettingsService.GetSettings().VirtualDesktop.AppName), "/quiet");

        return IsInstalled();
    }

    public bool IsInstalled()
    {
        log.Information($"Is installed {typeof(VirtualDesktop)}");
        // Registry lookup by AppInstalledName. It is true only if that installed entry is found.
        var result = SoftwareService.IsInstalled(SettingsService.GetSettings().VirtualDesktop.AppInstalledName);

        log.Information($"Is installed {result} {typeof(VirtualDesktop)}");
        return result;
    }

    /// <summary>
    /// Both values stay in fields until the next call and are read by every later Install.
    /// </summary>
    public void SetOptions(string server, string downpath)
    {
        _serverUri = server;
        _downPath = downpath;
    }
}
