/*
 * Installs, detects and removes Telegram using its settings section. It installs through
 * SoftwareService, with winget first and choco as the fallback, and detects through a registry
 * lookup of the installed name.
 */
using EvviRio.Interfaces;
using EvviRio.Models;
using Installer;

namespace EvviRio;

public class Telegram : ISoftware
{
    public static int StaticAppId = 21;
    private static readonly Serilog.ILogger log = Serilog.Log.ForContext(typeof(Telegram));
    public int AppId { get { return StaticAppId; } }
    public string Status { get; set; } = ExecutionResult.WaitToExecute;

    public bool ToDo { get; set; } = SettingsService.GetSettings().Telegram.NeedToInstall;
    public string Name { get; set; } = SettingsService.GetSettings().Telegram.Description;
    public SoftwareType SoftwareType { get; set; } = SettingsService.GetSettings().Telegram.SoftwareType;

    public bool Install()
    {
        log.Information($"Install {typeof(Telegram)}");

        // The bool from InstallApp is dropped. With no fallback name given, the choco id comes
        // from AppName. The registry check in IsInstalled alone decides what Install returns.
        SoftwareService.InstallApp(SettingsService.GetSettings().Telegram.AppName, true, true, SettingsService.GetSettings().Telegram.AppSource);

        return IsInstalled();
    }

    public bool IsInstalled()
    {
        log.Information($"Is installed {typeof(Telegram)}");

        var result = SoftwareService.IsInstalled(SettingsService.GetSettings().Telegram.AppInstalledName);

        log.Information($"Is installed {result} {typeof(Telegram)}");
        return result;
    }

    public bool Uninstall()
    {
        log.Information($"Uninstall {typeof(Telegram)}");

        // Winget-only removal. It is true only if the output says the app was successfully
        // uninstalled.
        var result = SoftwareService.UnInstallApp(SettingsService.GetSettings().Telegram.AppName);

        log.Information($"Uninstall app: {result} {typeof(Telegram)}");
        return result;
    }
}
