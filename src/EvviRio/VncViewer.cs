/*
 * Installs, detects and removes the VNC viewer from its settings section. It installs through
 * SoftwareService, with winget first and choco as the fallback, and detects through the registry
 * by the installed name.
 */
using EvviRio.Interfaces;
using EvviRio.Models;
using Installer;

namespace EvviRio;

public class VncViewer : ISoftware
{
    public static int StaticAppId = 25;
    private static readonly Serilog.ILogger log = Serilog.Log.ForContext(typeof(VncViewer));
    public int AppId { get { return StaticAppId; } }
    public string Status { get; set; } = ExecutionResult.WaitToExecute;

    public bool ToDo { get; set; } = SettingsService.GetSettings().VncViewer.NeedToInstall;
    public string Name { get; set; } = SettingsService.GetSettings().VncViewer.Description;
    public SoftwareType SoftwareType { get; set; } = SettingsService.GetSettings().VncViewer.SoftwareType;

    public bool Install()
    {
        log.Information($"Install {typeof(VncViewer)}");

        // The install call's result is discarded, and no explicit choco name is given, so the
        // fallback id is derived from AppName. Install reports only what the registry check finds.
        SoftwareService.InstallApp(SettingsService.GetSettings().VncViewer.AppName, true, true, SettingsService.GetSettings().VncViewer.AppSource);

        return IsInstalled();
    }

    public bool IsInstalled()
    {
        log.Information($"Is installed {typeof(VncViewer)}");
        var result = SoftwareService.IsInstalled(SettingsService.GetSettings().VncViewer.AppInstalledName);

        log.Information($"Is installed {result} {typeof(VncViewer)}");
        return result;
    }

    public bool Uninstall()
    {
        log.Information($"Uninstall {typeof(VncViewer)}");

        // Returns true only when winget's output contains its successful-uninstall message.
        var result = SoftwareService.UnInstallApp(SettingsService.GetSettings().VncViewer.AppName);

        log.Information($"Uninstall app: {result} {typeof(VncViewer)}");
        return result;
    }
}
