using System;
using System.Threading;
using EvviRio.Interfaces;
using Installer;
using Serilog;
using Valve.VR;

namespace EvviRio;

public static class Program
{
    public static int Main(string[] args)
    {
        Log.Logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();

        // The verb must match exactly and the count must be exact, so 'Install' or an extra
        // argument falls through to usage.
        if (args.Length == 3 && args[0] == "install")
        {
            Install(args[1], args[2]);
            // The exit code does not depend on the per-software results, which appear only in the
            // printed summary.
            return 0;
        }

        if (args.Length == 1 && args[0] == "vr")
        {
            Vr();
            return 0;
        }

        Console.WriteLine("Usage: EvviRio install <server-url> <download-folder> | EvviRio vr");
        return 1;
    }

    private static void Install(string server, string downloadFolder)
    {
        var steamVr = new SteamVR();
        var streamingAssistant = new StreamingAssistant();
        var virtualDesktop = new VirtualDesktop();
        var viveStreamingHub = new ViveStreamingHub();
        steamVr.SetOptions(server);
        streamingAssistant.SetOptions(server, downloadFolder);
        virtualDesktop.SetOptions(server, downloadFolder);
        viveStreamingHub.SetOptions(server, downloadFolder);

        ISoftware[] softwares =
        {
            new Sidequest(), new Steam(), new SteamLink(), steamVr, streamingAssistant, new SublimeText(),
            new Telegram(), new TightVnc(), virtualDesktop, viveStreamingHub, new VncViewer(), new Winbox()
        };

        // An exception from one install is logged and marks only that software as Error, and the
        // loop goes on with the next one.
        foreach (var software in softwares)
        {
            if (!software.ToDo)
                continue;

            software.Status = ExecutionResult.Started;
            try
            {
                software.Status = software.Install() ? ExecutionResult.Done : ExecutionResult.Error;
            }
            catch (Exception e)
            {
                Log.Error(e, "Install of {Name} failed", software.Name);
                software.Status = ExecutionResult.Error;
            }
        }

        // Software that was skipped is listed too, with the Status it held before the loop.
        foreach (var software in softwares)
            Console.WriteLine($"{software.AppId} {software.Name} {software.Status}");
    }

    private static void Vr()
    {
        var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) =>
        {
            // Setting Cancel keeps Ctrl+C from ending the process, so the loop can exit and
            // Shutdown runs.
            e.Cancel = true;
            stop.Set();
        };

        var api = new OpenVrApi();
        api.Init();

        // Wait returns false after 1000 ms until stop is set, which gives a one-second poll that
        // ends on the next wake-up after Ctrl+C.
        while (!stop.Wait(1000))
        {
            // A null device list prints no device lines, only the universe line.
            foreach (var device in api.TrackedDevices ?? new())
                Console.WriteLine($"{device} battery {device.BatteryValue} tracked {device.IsTracked}");
            Console.WriteLine($"Universe {api.CurrentUniverseId}");
        }

        api.Shutdown();
    }
}
