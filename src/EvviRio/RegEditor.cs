using System;
using System.Linq;
using Microsoft.Win32;

namespace EvviRio;

/// <summary>
/// Reads the Windows registry (local machine).
/// </summary>
public static class RegEditor
{
    private static readonly string[] UninstallPaths =
    {
        @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
        @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
    };

    /// <summary>
    /// True when an uninstall entry's DisplayName holds the name.
    /// </summary>
    public static bool IsInstalled(string appName)
    {
        return UninstallPaths.Any(path => SearchInregistryWithPath(path, appName));
    }

    /// <summary>
    /// True when a subkey of path has a DisplayName holding the value name.
    /// </summary>
    public static bool SearchInregistryWithPath(string path, string valueName)
    {
        using var key = Registry.LocalMachine.OpenSubKey(path);
        if (key == null)
            return false;

        return key.GetSubKeyNames().Any(name =>
        {
            using var subKey = key.OpenSubKey(name);
            return (subKey?.GetValue("DisplayName") as string)?.Contains(valueName, StringComparison.OrdinalIgnoreCase) == true;
        });
    }

    public static string GetRegValue(string key, string value)
    {
        using var regKey = Registry.LocalMachine.OpenSubKey(key);
        return regKey?.GetValue(value)?.ToString();
    }
}
