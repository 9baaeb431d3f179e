/*
 * Runs choco through ProcessRunner with the package name quoted. Install and uninstall succeed on
 * exit code 0, while the installed check reads choco's list output and ignores the exit code.
 */
using System;
using System.Linq;

namespace EvviRio;

public static class ChocoService
{
    public static bool InstallApp(string appName)
    {
        return ProcessRunner.Run("choco", $"install \"{appName}\" -y", out _) == 0;
    }

    public static bool Uninstall(string appName)
    {
        return ProcessRunner.Run("choco", $"uninstall \"{appName}\" -y", out _) == 0;
    }

    /// <summary>
    /// True when Chocolatey lists the package as installed ("name|version" lines).
    /// </summary>
    public static bool IsAppInstalled(string appName)
    {
        if (string.IsNullOrWhiteSpace(appName))
            return false;

        ProcessRunner.Run("choco", $"list --exact \"{appName}\" --limit-output", out var output);
        // Each --limit-output line reads 'name|version'. Matching the name plus '|' at the start
        // of a line means 'git' fits 'git|x' but not 'git-lfs|x'.
        return output.Split('\n').Any(line => line.StartsWith(appName + "|", StringComparison.OrdinalIgnoreCase));
    }
}
