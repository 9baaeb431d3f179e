using System.Diagnostics;

namespace EvviRio;

/// <summary>
/// Runs a program to its end, the way WingetService and ChocoService call winget and choco.
/// </summary>
public static class ProcessRunner
{
    private static readonly Serilog.ILogger log = Serilog.Log.ForContext(typeof(ProcessRunner));

    /// <summary>
    /// Returns the exit code; output holds what the program wrote to standard output and error.
    /// </summary>
    public static int Run(string file, string args, out string output)
    {
        log.Information("Run " + file + " " + args);
        using (Process proc = new Process())
        {
            proc.StartInfo.FileName = file;
            proc.StartInfo.Arguments = args;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.RedirectStandardError = true;
            proc.StartInfo.CreateNoWindow = true;

            proc.Start();
            var error = proc.StandardError.ReadToEndAsync();
            output = proc.StandardOutput.ReadToEnd() + error.Result;
            proc.WaitForExit();

            return proc.ExitCode;
        }
    }
}
