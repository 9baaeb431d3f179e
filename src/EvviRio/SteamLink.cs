/*
 * Installs, detects and removes Steam Link from its settings section, with structured log
 * messages. Install returns false at once when SoftwareService.InstallApp fails, and otherwise
 * verifies the result through IsInstalled.
 */
using System;
using EvviRio.Interfaces;
using EvviRio.Models;
using Installer;

namespace EvviRio;

public class SteamLink : ISoftware
{
    public static int StaticAppId = 32;
    private static readonly Serilog.ILogger log = Serilog.Log.ForContext(typeof(SteamLink));
    public int AppId { get { return StaticAppId; } }
    public string Status { get; set; } = ExecutionResult.WaitToExecute;

    /// <summary>
    /// These are read from the settings once, at construction. Install and the checks fetch the
    /// settings afresh on each call.
    /// </summary>
    public bool ToDo { get; set; } = SettingsService.GetSettings().SteamLink.NeedToInstall;
    public string Name { get; set; } = SettingsService.GetSettings().SteamLink.Description;
    public SoftwareType SoftwareType { get; set; } = SettingsService.GetSettings().SteamLink.SoftwareType;

    public bool Install()
    {
        log.Information("Install {Type}", nameof(SteamLink));

        var steamLink = SettingsService.GetSettings().SteamLink;
        if (!SoftwareService.InstallApp(steamLink.AppName, true, true, steamLink.AppSource, steamLink.ChocoFallbackName))
        {
            return false;
        }

        return IsInstalled();
    }

    public bool IsInstalled()
    {
        var steamLink = SettingsService.GetSettings().SteamLink;

        // Any one of the winget, choco or registry checks is enough. The later checks are skipped
        // once one returns true.
        var result = SoftwareService.IsInstalledWithWinget(steamLink.AppInstalledName)
            || SoftwareService.IsInstalledWithChoco(steamLink.ChocoFallbackName)
            || SoftwareService.IsInstalled(steamLink.AppInstalledName);

        log.Information("Is installed {Type}: {Result}", nameof(SteamLink), result);

        return result;
    }

    public bool Uninstall()
    {
        log.Information("Uninstall {Type}", nameof(SteamLink));
        // Unlike Install, this returns the uninstall result without logging it. The result is true
        // only when winget reports success.
        return SoftwareService.UnInstallApp(SettingsService.GetSettings().SteamLink.AppName);
    }
}
