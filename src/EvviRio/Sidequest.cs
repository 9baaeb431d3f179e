/*
 * Installs, detects and removes SideQuest using the SideQuest section of the settings. Install
 * hands the configured name, source and choco fallback name to SoftwareService.InstallApp and,
 * only if that succeeds, confirms the result with IsInstalled. Uninstall goes through winget
 * alone.
 */
using EvviRio.Interfaces;
using EvviRio.Models;
using Installer;

namespace EvviRio;

public class Sidequest : ISoftware
{
    public static int StaticAppId = 16;
    private static readonly Serilog.ILogger log = Serilog.Log.ForContext(typeof(Sidequest));
    public int AppId { get { return StaticAppId; } }
    public string Status { get; set; } = ExecutionResult.WaitToExecute;

    public bool ToDo { get; set; } = SettingsService.GetSettings().SideQuest.NeedToInstall;
    public string Name { get; set; } = SettingsService.GetSettings().SideQuest.Description;
    public SoftwareType SoftwareType { get; set; } = SettingsService.GetSettings().SideQuest.SoftwareType;

    public bool Install()
    {
        log.Information($"Install {typeof(Sidequest)}");

        var sideQuest = SettingsService.GetSettings().SideQuest;
        if (!SoftwareService.InstallApp(sideQuest.AppName, true, true, sideQuest.AppSource, sideQuest.ChocoFallbackName))
        {
            return false;
        }

        return IsInstalled();
    }

    public bool IsInstalled()
    {
        log.Information($"Is installed {typeof(Sidequest)}");
        var sideQuest = SettingsService.GetSettings().SideQuest;

        // The checks run in the order winget, choco, registry and stop at the first hit. A package
        // installed by either manager, or visible in the registry, counts as installed.
        var result = SoftwareService.IsInstalledWithWinget(sideQuest.AppInstalledName)
            || SoftwareService.IsInstalledWithChoco(sideQuest.ChocoFallbackName)
            || SoftwareService.IsInstalled(sideQuest.AppInstalledName);

        log.Information($"Is installed {result} {typeof(Sidequest)}");
        return result;
    }

    public bool Uninstall()
    {
        log.Information($"Uninstall {typeof(Sidequest)}");

        var result = SoftwareService.UnInstallApp(SettingsService.GetSettings().SideQuest.AppName);

        log.Information($"Uninstall app: {result} {typeof(Sidequest)}");
        return result;
    }
}
