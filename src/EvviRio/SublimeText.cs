/*
 * Installs, detects and removes Sublime Text from the Sublime section of the settings. It installs
 * through winget with a choco fallback and detects through the registry.
 */
using EvviRio.Interfaces;
using EvviRio.Models;
using Installer;

namespace EvviRio;

public class SublimeText : ISoftware
{
    public static int StaticAppId = 20;
    private static readonly Serilog.ILogger log = Serilog.Log.ForContext(typeof(SublimeText));
    public int AppId { get { return StaticAppId; } }
    public string Status { get; set; } = ExecutionResult.WaitToExecute;

    public bool ToDo { get; set; } = SettingsService.GetSettings().Sublime.NeedToInstall;
    public string Name { get; set; } = SettingsService.GetSettings().Sublime.Description;
    public SoftwareType SoftwareType { get; set; } = SettingsService.GetSettings().Sublime.SoftwareType;

    public bool Install()
    {
        log.Information($"Install {typeof(SublimeText)}");

        // The install result is ignored, and no choco fallback name is passed, so any fallback
        // package is derived from AppName. Success is judged only by the registry check.
        SoftwareService.InstallApp(SettingsService.GetSettings().Sublime.AppName, true, true, SettingsService.GetSettings().Sublime.AppSource);

        return IsInstalled();
    }

    public bool IsInstalled()
    {
        log.Information($"Is installed {typeof(SublimeText)}");

        var result = SoftwareService.IsInstalled(SettingsService.GetSettings().Sublime.AppInstalledName);

        log.Information($"Is installed {result} {typeof(SublimeText)}");
        return result;
    }

    public bool Uninstall()
    {
        log.Information($"Uninstall {typeof(SublimeText)}");

        // True only when winget's output reports a successful uninstall.
        var result = SoftwareService.UnInstallApp(SettingsService.GetSettings().Sublime.AppName);

        log.Information($"Uninstall app: {result} {typeof(SublimeText)}");
        return result;
    }
}
