/*
 * Installs, detects and removes Winbox from its settings section. Install and Uninstall go through
 * SoftwareService, and detection asks winget for the installed name.
 */
using EvviRio.Interfaces;
using EvviRio.Models;
using Installer;

namespace EvviRio;

public class Winbox : ISoftware
{
    public static int StaticAppId = 26;
    private static readonly Serilog.ILogger log = Serilog.Log.ForContext(typeof(Winbox));
    public int AppId { get { return StaticAppId; } }
    public string Status { get; set; } = ExecutionResult.WaitToExecute;

    public bool ToDo { get; set; } = SettingsService.GetSettings().Winbox.NeedToInstall;
    public string Name { get; set; } = SettingsService.GetSettings().Winbox.Description;
    public SoftwareType SoftwareType { get; set; } = SettingsService.GetSettings().Winbox.SoftwareType;

    public bool Install()
    {
        log.Information($"Install {typeof(Winbox)}");

        // InstallApp's return value is not used, and any choco fallback id is derived from
        // AppName. Install's answer comes from the winget check afterwards.
        SoftwareService.InstallApp(SettingsService.GetSettings().Winbox.AppName, true, true, SettingsService.GetSettings().Winbox.AppSource);

        return IsInstalled();
    }

    public bool IsInstalled()
    {
        log.Information($"Is installed {typeof(Winbox)}");
        // Detection uses winget alone, with no choco or registry check.
        var result = SoftwareService.IsInstalledWithWinget(SettingsService.GetSettings().Winbox.AppInstalledName);

        log.Information($"Is installed {result} {typeof(Winbox)}");
        return result;
    }

    public bool Uninstall()
    {
        log.Information($"Uninstall {typeof(Winbox)}");

        // True only when winget reports a successful uninstall.
        var result = SoftwareService.UnInstallApp(SettingsService.GetSettings().Winbox.AppName);

        log.Information($"Uninstall app: {result} {typeof(Winbox)}");
        return result;
    }
}
