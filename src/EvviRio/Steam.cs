/*
 * Installs, detects and removes Steam from the Steam section of the settings. SteamVR also uses it
 * to make sure Steam is present first. Install confirms with IsInstalled only after
 * SoftwareService.InstallApp reports success.
 */
using EvviRio.Interfaces;
using EvviRio.Models;
using Installer;

namespace EvviRio;

public class Steam : ISoftware
{
    public static int StaticAppId = 17;
    private static readonly Serilog.ILogger log = Serilog.Log.ForContext(typeof(Steam));
    public int AppId { get { return StaticAppId; } }
    public string Status { get; set; } = ExecutionResult.WaitToExecute;
    /// <summary>
    /// These three copy the settings when the object is created. Later settings changes reach only
    /// the methods, which read the settings again.
    /// </summary>
    public bool ToDo { get; set; } = SettingsService.GetSettings().Steam.NeedToInstall;
    public string Name { get; set; } = SettingsService.GetSettings().Steam.Description;
    public SoftwareType SoftwareType { get; set; } = SettingsService.GetSettings().Steam.SoftwareType;

    public bool Install()
    {
        log.Information($"Install {typeof(Steam)}");
        var steam = SettingsService.GetSettings().Steam;
        if (!SoftwareService.InstallApp(steam.AppName, true, true, steam.AppSource, steam.ChocoFallbackName))
        {
            return false;
        }

        return IsInstalled();
    }

    public bool IsInstalled()
    {
        log.Information($"Is installed {typeof(Steam)}");
        var steam = SettingsService.GetSettings().Steam;

        // Checks winget, then choco, then the registry. The first true stops the chain, so any one
        // source is enough.
        var result = SoftwareService.IsInstalledWithWinget(steam.AppInstalledName)
            || SoftwareService.IsInstalledWithChoco(steam.ChocoFallbackName)
            || SoftwareService.IsInstalled(steam.AppInstalledName);

        log.Information($"Is installed {result} {typeof(Steam)}");

        return result;
    }

    public bool Uninstall()
    {
        log.Information($"Uninstall {typeof(Steam)}");

        // Removal goes through winget only. It succeeds only when winget reports a successful
        // uninstall.
        var result = SoftwareService.UnInstallApp(SettingsService.GetSettings().Steam.AppName);

        log.Information($"Uninstall app: {result} {typeof(Steam)}");
        return result;
    }
}
