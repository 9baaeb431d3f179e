/*
 * Runs an installer executable with the given arguments in a hidden window and blocks until it
 * exits. The exit code is not examined, so callers judge success by checking afterwards.
 */
using System.Diagnostics;

namespace EvviRio;

public class SoftwareMsiInstaller
{
    private static readonly Serilog.ILogger log = Serilog.Log.ForContext(typeof(SoftwareMsiInstaller));

    public static void InstallProgram(string file, string args = "")
    {
        log.Information("Install " + file + " with args " + args);
        using (Process proc = new Process())
        {
            proc.StartInfo.FileName = file;
            proc.StartInfo.Arguments = args;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.CreateNoWindow = true;

            proc.Start();
            // Reading the redirected output asynchronously keeps the pipe drained while
            // WaitForExit blocks.
            proc.BeginOutputReadLine();
            proc.WaitForExit();
        }
    }
}
