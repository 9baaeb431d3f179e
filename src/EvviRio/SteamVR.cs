/*
 * Installs SteamVR by driving SteamCMD inside the Steam folder, then checks for the VR monitor
 * executable to decide success. Install runs a fixed sequence: make sure Steam is installed, kill
 * running Steam processes, fetch SteamCMD if it is missing, run it to update the SteamVR app,
 * place a desktop shortcut, wait, then launch and kill the monitor once. When SteamCMD is not
 * already present, SetOptions must provide the download server before Install. InstallSteamCMD
 * must run before LaunchAndInstall, because it sets the SteamCMD path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using EvviRio.Interfaces;
using EvviRio.Models;
using Installer;

namespace EvviRio;

public class SteamVR : ISoftware
{
    public static int StaticAppId = 18;
    private static readonly Serilog.ILogger log = Serilog.Log.ForContext(typeof(SteamVR));

    public int AppId { get { return StaticAppId; } }
    public string Status { get; set; } = ExecutionResult.WaitToExecute;
    /// <summary>
    /// The app id handed to SteamCMD's app_update command.
    /// </summary>
    private const int _steamVRId = 250820;
    /// <summary>
    /// Used when the registry gives no Steam path or reading it fails.
    /// </summary>
    private string _defaultSteamPath { get; set; } = @"C:\Program Files (x86)\Steam";
    private string _serverUri;
    private string _steamCMDPath;
    private readonly string _steamProcName = "steam";

    public bool ToDo { get; set; } = SettingsService.GetSettings().SteamVR.NeedToInstall;
    public string Name { get; set; } = SettingsService.GetSettings().SteamVR.Description;
    public SoftwareType SoftwareType { get; set; } = SettingsService.GetSettings().SteamVR.SoftwareType;

    /// <summary>
    /// Only two failures end Install early: a missing Steam that cannot be installed, or a failed
    /// SteamCMD fetch. Errors in the launch, shortcut and monitor steps are only logged, and the
    /// final answer comes from IsInstalled.
    /// </summary>
    public bool Install()
    {
        try
        {
            var steam = new Steam();
            if (!steam.IsInstalled())
            {
                log.Information("SteamVR prerequisite missing: installing Steam first");
                if (!steam.Install())
                {
                    log.Error("Steam installation failed, SteamVR install aborted");
                    return false;
                }
            }

            log.Information("Close Steam");
            CloseSteamProcess();

            log.Information("Install SteamCMD");
            if (!InstallSteamCMD())
                return false;

            log.Information("Launch SteamCMD");
            LaunchAndInstall();

            log.Information("Create Shortcut");
            CreateShortcut();

            // The same configured delay is used here, before launching the monitor, and again
            // while the monitor runs.
            Task.Delay(SettingsService.GetSettings().SteamVRDelayInstallCheck).Wait();
            LaunchAndCloseSteamVR();

            return IsInstalled();
        }
        catch (Exception e)
        {
            log.Error(e.ToString());
            return false;
        }
    }

    private bool InstallSteamCMD()
    {
        try
        {
            var appName = SettingsService.GetSettings().Steamcmd.AppName;
            var steamPath = GetSteamPath();
            log.Information("Steam path " + steamPath);
            // Stored for LaunchAndInstall, which starts this file.
            _steamCMDPath = Path.Combine(steamPath, appName);

            // An existing SteamCMD is reused and nothing is downloaded, so the server is not
            // needed in that case.
            if (File.Exists(_steamCMDPath))
            {
                return true;
            }

            if (!Downloader.Download(appName, _serverUri, steamPath))
                return false;
            return true;
        }
        catch (Exception e)
        {
            log.Error(e.ToString());
            return false;
        }
    }

    private string GetSteamPath()
    {
        try
        {
            var regKey = SettingsService.GetSettings().SteamRegistryKey;
            var regValue = SettingsService.GetSettings().SteamRegistryValue;
            var defSteamPath = RegEditor.GetRegValue(regKey, regValue);
            if (defSteamPath == string.Empty || defSteamPath == null)
                defSteamPath = _defaultSteamPath;
            return defSteamPath;
        }
        catch (Exception e)
        {
            log.Error(e.ToString());
            return _defaultSteamPath;
        }
    }

    private void CloseSteamProcess()
    {
        // Kills every process named steam. Any exception ends the loop and is ignored, so Install
        // carries on either way.
        var steamProcs = Process.GetProcessesByName(_steamProcName);

        try
        {
            foreach (var proc in steamProcs)
            {
                using (proc)
                    proc.Kill();
            }
        }
        catch { }
    }

    private void LaunchAndInstall()
    {
        try
        {
            // Logs in anonymously, updates the app held in _steamVRId and quits, so the process
            // exits when done and WaitForExit returns.
            string args = $" +login anonymous +app_update {_steamVRId} +quit";

            using Process proc = new()
            {
                StartInfo =
                {
                    FileName = _steamCMDPath,
                    Arguments = args,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };
            proc.Start();
            proc.WaitForExit();

        }
        catch (Exception e)
        {
            log.Error(e.ToString());
        }
    }

    private void CreateShortcut()
    {
        try
        {
            // The shortcut takes the monitor executable's file name plus .lnk and is placed on the
            // current user's desktop.
            var path = Path.Combine(GetSteamPath(), SettingsService.GetSettings().VRmonitorPath);
            var name = Path.GetFileName(path);

            var pathToShortcut =
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), name + ".lnk");

            SoftwareService.CreateShortcut(path, pathToShortcut);
        }
        catch (Exception e)
        {
            log.Error(e.ToString());
        }
    }

    public void SetOptions(string server)
    {
        _serverUri = server;
    }

    public bool IsInstalled()
    {
        try
        {
            var steamPath = GetSteamPath();
            log.Information(steamPath);

            // Installed means the monitor file exists under the resolved Steam folder. A missing
            // file or any error gives false.
            if (File.Exists(Path.Combine(steamPath, SettingsService.GetSettings().VRmonitorPath)))
            {
                return true;
            }

            return false;
        }
        catch (Exception e)
        {
            log.Error(e.ToString());
            return false;
        }
    }

    private void LaunchAndCloseSteamVR()
    {
        var steamvrPath = Path.Combine(GetSteamPath(), SettingsService.GetSettings().VRmonitorPath);
        try
        {
            // Starts the monitor, lets it run for the configured delay, then kills it. Failures
            // are logged and do not change Install's result.
            using var steamVrProc = Process.Start(steamvrPath);
            Task.Delay(SettingsService.GetSettings().SteamVRDelayInstallCheck).Wait();
            steamVrProc.Kill();
        }
        catch (Exception e)
        {
            log.Error(e.ToString());
        }
    }

    public bool Uninstall()
    {
        // Removal goes through winget only, not SteamCMD.
        return SoftwareService.UnInstallApp(SettingsService.GetSettings().SteamVR.AppName);
    }
}
