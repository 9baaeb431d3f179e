/*
 * Static helpers that install, detect and remove software through winget, Chocolatey, the registry
 * and WSH shortcuts. InstallApp is the main path. It tries winget, or goes straight to choco when
 * the source says so, and reads winget's text output for success phrases. If winget fails, it
 * derives a choco package name and installs that instead. The detection and uninstall methods pass
 * straight through to WingetService, ChocoService and RegEditor.
 */
using System;
using System.Collections.Generic;

namespace EvviRio;

using IWshRuntimeLibrary;
using System.Linq;
using static System.Net.Mime.MediaTypeNames;
using File = System.IO.File;

public class SoftwareService
{
    private static readonly Serilog.ILogger log = Serilog.Log.ForContext(typeof(SoftwareService));

    /// <summary>
    /// Maps known winget ids or display names to choco package ids. Lookups ignore case, so
    /// "discord.discord" still finds "discord".
    /// </summary>
    private static readonly Dictionary<string, string> _wingetToChocoMap = new(StringComparer.OrdinalIgnoreCase)
    {
        { "Discord.Discord", "discord" },
        { "SideQuestVR.SideQuest", "sidequest" },
        { "Microsoft Visual C++ 2013 Redistributable (x64)", "vcredist2013" },
        { "Microsoft Visual C++ 2015-2022 Redistributable (x64)", "vcredist140" },
        { "ar51an.iperf3", "iperf3" },
        { "steam", "steam" },
        { "steamvr", "steamvr" },
        { "Nvidia.GeForceExperience", "geforce-game-ready-driver" },
    };

    /// <summary>
    /// Returns true when the app ends up installed by either manager. For example, a source of
    /// "Choco " trims and lowercases to "choco", so winget is skipped and a choco failure gets no
    /// further fallback.
    /// </summary>
    public static bool InstallApp(string appName, bool isSilent, bool acceptAll, string source, string chocoFallbackName = "")
    {
        if ((source?.Trim().ToLowerInvariant() ?? string.Empty) == "choco")
        {
            var chocoPackage = ResolveChocoPackageName(appName, chocoFallbackName);
            var chocoResult = InstallThroughChoco(chocoPackage);
            if (!chocoResult)
            {
                log.Error("Choco install failed for {AppName} using package {PackageName}", appName, chocoPackage);
            }

            return chocoResult;
        }

        // An empty or blank source becomes "winget". Any other value that is not choco is passed
        // to winget unchanged.
        var effectiveSource = string.IsNullOrWhiteSpace(source) ? "winget" : source;
        var result = WingetService.InstallApp(appName, isSilent, acceptAll, effectiveSource);
        log.Information("Winget install result for {AppName}: {Result}", appName, result);

        // Winget success is read from its text output, not from an exit code.
        if (IsSuccessfulWingetInstall(result))
        {
            return true;
        }

        var package = ResolveChocoPackageName(appName, chocoFallbackName);
        // The name is blank only when no fallback was given and the app name normalizes to
        // nothing, for example null, blank or ".".
        if (string.IsNullOrWhiteSpace(package))
        {
            log.Error("Winget install failed for {AppName} and no choco fallback package is available. Winget output: {Output}", appName, result);
            return false;
        }

        log.Warning("Winget install failed for {AppName}. Trying fallback through choco package {Package}", appName, package);
        var fallbackResult = InstallThroughChoco(package);
        if (!fallbackResult)
        {
            log.Error("Fallback install failed for {AppName}. Winget output: {Output}", appName, result);
        }

        return fallbackResult;
    }

    public static bool UnInstallApp(string appName)
    {
        var result = WingetService.UninstallApp(appName);
        log.Information(result);

        // Success is only a case-insensitive match on this phrase in winget's output. Any other
        // text counts as failure.
        if (result.ToLower().Contains("successfully uninstalled"))
            return true;

        return false;
    }

    public static bool UnInstallAppThroughChoco(string appName)
    {
        return ChocoService.Uninstall(appName);
    }

    /// <summary>
    /// Builds a .lnk file at shortcutPath through the WSH COM object, with the working directory
    /// set to the target's folder. Save writes the file.
    /// </summary>
    public static void CreateShortcut(string targetFile, string shortcutPath, string args = "")
    {
        log.Information("Creae shortcut " + targetFile + " to " + shortcutPath);
        WshShell wsh = new WshShell();

        IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(shortcutPath);
        shortcut.TargetPath = targetFile;
        shortcut.WorkingDirectory = System.IO.Path.GetDirectoryName(targetFile);
        shortcut.Arguments = args;

        shortcut.Save();
    }

    public static bool InstallThroughChoco(string appName)
    {
        // Rejects an empty package name here instead of passing it on to choco.
        if (string.IsNullOrWhiteSpace(appName))
        {
            log.Error("InstallThroughChoco called with empty package name");
            return false;
        }

        return ChocoService.InstallApp(appName);
    }

    public static bool IsInstalledWithChoco(string appName)
    {
        return ChocoService.IsAppInstalled(appName);
    }

    public static bool IsInstalled(string appName)
    {
        return RegEditor.IsInstalled(appName);
    }

    public static bool IsInstalled(string valueName, string path)
    {
        return RegEditor.SearchInregistryWithPath(path, valueName);
    }

    public static bool IsInstalledWithWinget(string app)
    {
        return WingetService.IsAppInstalled(app);
    }

    /// <summary>
    /// Picks a choco id. An explicit fallback wins; it is trimmed of spaces and quotes but keeps
    /// its case. Otherwise the map is tried, then the rules for display names and dotted winget
    /// ids, and last the name lowercased.
    /// </summary>
    private static string ResolveChocoPackageName(string appName, string explicitFallbackName)
    {
        if (!string.IsNullOrWhiteSpace(explicitFallbackName))
        {
            return explicitFallbackName.Trim().Trim('"');
        }

        var normalized = (appName ?? string.Empty).Trim().Trim('"');
        if (_wingetToChocoMap.TryGetValue(normalized, out var mapped))
        {
            return mapped;
        }

        // If a free-form display name is passed, normalize it to a choco-safe package id.
        if (normalized.Contains(' ') || normalized.Contains('\t'))
        {
            // Example: "Foo Bar (x64)" loses its parentheses and becomes "foo-bar-x64". "My Tool++
            // Pro" becomes "my-tool-pro".
            return normalized
                .Replace("(", string.Empty)
                .Replace(")", string.Empty)
                .Replace("+", string.Empty)
                .Replace(" ", "-")
                .ToLowerInvariant();
        }

        if (normalized.Contains('.'))
        {
            // A dotted id keeps its last segment, so "Vendor.Tool" gives "tool". Empty segments
            // are dropped, so a trailing dot does not leave an empty id.
            return normalized.Split('.', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).LastOrDefault()?.ToLowerInvariant() ?? string.Empty;
        }

        return normalized.ToLowerInvariant();
    }

    /// <summary>
    /// Blank output is failure. Otherwise any of these phrases, matched case-insensitively, counts
    /// as success, so an app that is already present or has no newer version is treated as
    /// installed.
    /// </summary>
    private static bool IsSuccessfulWingetInstall(string output)
    {
        if (string.IsNullOrWhiteSpace(output))
        {
            return false;
        }

        var normalized = output.ToLowerInvariant();
        return normalized.Contains("successfully installed")
            || normalized.Contains("already installed")
            || normalized.Contains("found an existing package")
            || normalized.Contains("no available upgrade found")
            || normalized.Contains("no applicable update found");
    }
}
