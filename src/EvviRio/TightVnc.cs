/*
 * Installs, detects and removes TightVNC from its settings section. It installs through
 * SoftwareService, with winget first and choco as the fallback, and confirms through a registry
 * lookup.
 */
using EvviRio.Interfaces;
using EvviRio.Models;
using Installer;

namespace EvviRio;

public class TightVnc : ISoftware
{
    public static int StaticAppId = 27;
    private static readonly Serilog.ILogger log = Serilog.Log.ForContext(typeof(TightVnc));
    public int AppId { get { return StaticAppId; } }
    public string Status { get; set; } = ExecutionResult.WaitToExecute;

    public bool ToDo { get; set; } = SettingsService.GetSettings().TightVnc.NeedToInstall;
    public string Name { get; set; } = SettingsService.GetSettings().TightVnc.Description;
    public SoftwareType SoftwareType { get; set; } = SettingsService.GetSettings().TightVnc.SoftwareType;

    public bool Install()
    {
        log.Information($"Install {typeof(TightVnc)}");

        // The outcome of InstallApp is not used. Any choco fallback id is derived from AppName,
        // and Install returns whatever IsInstalled finds.
        SoftwareService.InstallApp(SettingsService.GetSettings().TightVnc.AppName, true, true, SettingsService.GetSettings().TightVnc.AppSource);

        return IsInstalled();
    }

    public bool IsInstalled()
    {
        log.Information($"Is installed {typeof(TightVnc)}");

        // The registry lookup uses AppName, the same name passed to install and uninstall.
        var result = SoftwareService.IsInstalled(SettingsService.GetSettings().TightVnc.AppName);

        log.Information($"Is installed {result} {typeof(TightVnc)}");
        return result;
    }

    public bool Uninstall()
    {
        log.Information($"Uninstall {typeof(TightVnc)}");

        // Succeeds only when winget's output contains its successful-uninstall message.
        var result = SoftwareService.UnInstallApp(SettingsService.GetSettings().TightVnc.AppName);

        log.Information($"Uninstall app: {result} {typeof(TightVnc)}");
        return result;
    }
}
