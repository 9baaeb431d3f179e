namespace EvviRio;

public static class WingetService
{
    /// <summary>
    /// Installs the package with this exact id and returns winget's output.
    /// </summary>
    public static string InstallApp(string appName, bool isSilent, bool acceptAll, string source)
    {
        var args = $"install --id \"{appName}\" --exact --source {source}"
            + (isSilent ? " --silent" : string.Empty)
            + (acceptAll ? " --accept-package-agreements --accept-source-agreements" : string.Empty);

        ProcessRunner.Run("winget", args, out var output);
        return output;
    }

    public static string UninstallApp(string appName)
    {
        ProcessRunner.Run("winget", $"uninstall --id \"{appName}\" --exact --silent", out var output);
        return output;
    }

    /// <summary>
    /// True when winget lists an installed package whose name or id holds the given name.
    /// </summary>
    public static bool IsAppInstalled(string app)
    {
        var exitCode = ProcessRunner.Run("winget", $"list --query \"{app}\" --accept-source-agreements", out var output);
        return exitCode == 0 && output.Contains(app, System.StringComparison.OrdinalIgnoreCase);
    }
}
