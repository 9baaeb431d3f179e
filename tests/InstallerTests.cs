/*
 * Runs the installers end to end against winget and choco scripts found on PATH. Their package
 * lists are text files in a per-test temporary folder: <tool>.available holds what can be
 * installed, and <tool>.installed holds what is installed. A local TestServer serves installer
 * files, and the test checks the requests it logs. Tests that change the working folder, HOME or
 * the shared settings object put them back afterwards.
 */
using System.Text;
using EvviRio;

namespace Tests;

/// <summary>
/// The installers with the winget and choco stand-ins (stubs/ on PATH) keeping their state in a
/// temporary folder, and a local HTTP server as the installers' server.
/// </summary>
public class InstallerTests : IDisposable
{
    /// <summary>
    /// Captured at construction so that Dispose can restore the process-wide working folder and
    /// HOME that two tests change.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("evvirio").FullName;
    private readonly string _previousDirectory = Environment.CurrentDirectory;
    private readonly string _previousHome = Environment.GetEnvironmentVariable("HOME");
    /// <summary>
    /// An id and a display name separated by a tab, the form in which the package lists hold an
    /// entry.
    /// </summary>
    private const string SteamEntry = "Valve.Steam\tSteam";

    public InstallerTests()
    {
        // xUnit builds a new instance for every test, so each test gets its own folder, and the
        // scripts find it through this variable.
        Environment.SetEnvironmentVariable("STUB_PACKAGES_DIR", _dir);
        File.WriteAllLines(Path.Combine(_dir, "winget.available"), new[] { SteamEntry, "Mikrotik.Winbox\tWinbox" });
        File.WriteAllLines(Path.Combine(_dir, "choco.available"), new[] { "sidequest", "discord", "vcredist140", "some-app-x64", "tool" });
    }

    public void Dispose()
    {
        Environment.CurrentDirectory = _previousDirectory;
        Environment.SetEnvironmentVariable("HOME", _previousHome);
    }

    private string[] Installed(string tool)
    {
        var path = Path.Combine(_dir, tool + ".installed");
        return File.Exists(path) ? File.ReadAllLines(path) : Array.Empty<string>();
    }

    /// <summary>
    /// Resolves files copied next to the test assembly.
    /// </summary>
    private static string Stubs(string path) => Path.Combine(AppContext.BaseDirectory, path);

    /// <summary>
    /// Installers here are shell scripts, and the shebang lets the system run them directly.
    /// </summary>
    private static byte[] Script(string body) => Encoding.ASCII.GetBytes("#!/bin/sh\n" + body + "\n");

    /// <summary>
    /// This machine runs a file only with its exec bit, which a download keeps from the file it
    /// replaces.
    /// </summary>
    private static void CreateExecutable(string path, string body = "")
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, Script(body));
        // Owner read/write/execute, group and others read/execute.
        File.SetUnixFileMode(path, (UnixFileMode)0b111_101_101);
    }

    [Fact]
    public void InstallsAPackageThroughWinget()
    {
        Assert.True(new Steam().Install());
        // The winget entry is copied whole into the installed list.
        Assert.Equal(new[] { SteamEntry }, Installed("winget"));
    }

    [Fact]
    public void FallsBackToChocolateyWhenWingetFailsOrTheSourceIsChoco()
    {
        // SideQuest is not in winget's list, so it ends up installed through choco and nothing is
        // recorded for winget.
        Assert.True(new Sidequest().Install());
        Assert.Empty(Installed("winget"));

        // The expected list shows the choco names derived from the input: the part after the dot,
        // lower-cased (Discord.Discord to discord); a display name with spaces and brackets turned
        // into hyphens (Some App (x64) to some-app-x64); and the C++ redistributable mapped to
        // vcredist140. The source is compared trimmed and case-insensitively.
        Assert.True(SoftwareService.InstallApp("Discord.Discord", true, true, "choco"));
        Assert.True(SoftwareService.InstallApp("Microsoft Visual C++ 2015-2022 Redistributable (x64)", true, true, "choco"));
        Assert.True(SoftwareService.InstallApp("Some App (x64)", true, true, "winget"));
        Assert.True(SoftwareService.InstallApp("Vendor.Tool", true, true, " CHOCO "));
        Assert.Equal(new[] { "sidequest", "discord", "vcredist140", "some-app-x64", "tool" }, Installed("choco"));

        // Fails when neither tool has the package, and also when an explicit fallback name is
        // given that choco lacks, even though the derived name 'tool' exists.
        Assert.False(SoftwareService.InstallApp("Vendor.Missing", true, true, "winget"));
        Assert.False(SoftwareService.InstallApp("Vendor.Tool", true, true, "winget", "missing"));
        Assert.False(SoftwareService.InstallThroughChoco(" "));
    }

    [Fact]
    public void InstallsADownloadedInstallerQuietly()
    {
        var downloads = Path.Combine(_dir, "downloads");
        var argsFile = Path.Combine(_dir, "args");
        var installer = SettingsService.GetSettings().StreamingAssistant;
        using var server = new TestServer(new()
        {
            [installer.AppName] = Script($"echo \"$@\" > {argsFile}\necho '{installer.AppInstalledName}' >> $STUB_PACKAGES_DIR/winget.installed")
        });
        // The download overwrites this file's content but keeps its exec bit.
        CreateExecutable(Path.Combine(downloads, installer.AppName));

        var software = new StreamingAssistant();
        software.SetOptions(server.Url, downloads);

        Assert.True(software.Install());
        // Pins the exact argument text that StreamingAssistant passes to its installer.
        Assert.Equal("/quiet /SILENT, /VERYSILENT", File.ReadAllText(argsFile).Trim());
    }

    [Fact]
    public void InstallsSteamVrThroughSteamCmd()
    {
        var settings = SettingsService.GetSettings();
        var delay = settings.SteamVRDelayInstallCheck;
        // Shortens the wait after install, and is restored in finally because SettingsService
        // hands every test the same settings object.
        settings.SteamVRDelayInstallCheck = 100;
        // Telling that Steam is missing takes the registry, which this machine lacks.
        File.WriteAllLines(Path.Combine(_dir, "winget.installed"), new[] { SteamEntry });
        Environment.CurrentDirectory = _dir;
        Environment.SetEnvironmentVariable("HOME", _dir);
        Directory.CreateDirectory(Path.Combine(_dir, "Desktop"));
        // Without a registry the Steam folder is the default path, relative to the working folder here.
        var steam = Path.Combine(_dir, @"C:\Program Files (x86)\Steam");
        var vrmonitor = Path.Combine(steam, settings.VRmonitorPath);
        // The steamcmd script records its arguments and leaves vrmonitor as an executable that
        // keeps running for 30 seconds.
        CreateExecutable(Path.Combine(steam, settings.Steamcmd.AppName),
            $"echo \"$@\" > '{_dir}/steamcmd.args'\nmkdir -p '{Path.GetDirectoryName(vrmonitor)}'\n" +
            $"printf '#!/bin/sh\\nexec sleep 30\\n' > '{vrmonitor}'\nchmod +x '{vrmonitor}'");
        try
        {
            Assert.True(new SteamVR().Install());
        }
        finally
        {
            settings.SteamVRDelayInstallCheck = delay;
        }

        Assert.Equal("+login anonymous +app_update 250820 +quit", File.ReadAllText(Path.Combine(_dir, "steamcmd.args")).Trim());
        // The target joins Steam's default folder and VRmonitorPath with '/', and the shortcut
        // lands on the Desktop under HOME.
        Assert.Contains("TargetPath=" + @"C:\Program Files (x86)\Steam/" + settings.VRmonitorPath,
            File.ReadAllLines(Path.Combine(_dir, "Desktop", "vrmonitor.exe.lnk")));
    }

    [Fact]
    public void TellsWhetherASoftwareIsInstalled()
    {
        File.WriteAllLines(Path.Combine(_dir, "winget.installed"), new[] { SteamEntry });
        File.WriteAllLines(Path.Combine(_dir, "choco.installed"), new[] { "sidequest" });

        Assert.True(new Steam().IsInstalled());
        Assert.True(new Sidequest().IsInstalled());
        Assert.False(new Winbox().IsInstalled());
    }

    [Fact]
    public void Uninstalls()
    {
        File.WriteAllLines(Path.Combine(_dir, "winget.installed"), new[] { SteamEntry });
        File.WriteAllLines(Path.Combine(_dir, "choco.installed"), new[] { "sidequest" });

        Assert.True(new Steam().Uninstall());
        // A second uninstall fails because winget no longer lists Steam.
        Assert.False(new Steam().Uninstall());
        Assert.True(SoftwareService.UnInstallAppThroughChoco("sidequest"));
        Assert.Empty(Installed("winget"));
        Assert.Empty(Installed("choco"));
    }

    [Fact]
    public void DownloadsIntoTheFolderOnly()
    {
        var downloads = Path.Combine(_dir, "downloads");
        using var server = new TestServer(new() { ["setup.exe"] = new byte[] { 1, 2, 3 } });

        Assert.True(Downloader.Download("setup.exe", server.Url, downloads));
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(downloads, "setup.exe")));

        // A name that leaves the folder is refused before any request is made, so the server logs
        // only setup.exe and missing.exe, and nothing is written one level up.
        Assert.False(Downloader.Download("../setup.exe", server.Url, downloads));
        Assert.False(Downloader.Download("missing.exe", server.Url, downloads));
        Assert.Equal(new[] { "setup.exe", "missing.exe" }, server.Requests);
        Assert.False(File.Exists(Path.Combine(_dir, "setup.exe")));
    }

    [Fact]
    public void CreatesADesktopShortcut()
    {
        var shortcut = Path.Combine(_dir, "tool.lnk");

        SoftwareService.CreateShortcut("/opt/tool/tool.exe", shortcut, "--fast");

        // The working folder is taken from the target's own folder.
        Assert.Equal(new[] { "TargetPath=/opt/tool/tool.exe", "WorkingDirectory=/opt/tool", "Arguments=--fast" }, File.ReadAllLines(shortcut));
    }

    [Fact]
    public void InstallCommandInstallsWhatSettingsMark()
    {
        var settings = SettingsService.GetSettings();
        var delay = settings.SteamVRDelayInstallCheck;
        settings.SteamVRDelayInstallCheck = 0;
        // As the README's command: the stand-ins' packages, the installers in the download folder
        // and steamcmd.exe in Steam's default folder, relative to the working folder here.
        Environment.CurrentDirectory = _dir;
        Environment.SetEnvironmentVariable("HOME", _dir);
        // Copies the package lists into the state folder, puts the *Setup.exe installers in the
        // download folder ahead of time, and places steamcmd in Steam's default folder, while the
        // server offers every installer.
        foreach (var file in Directory.GetFiles(Stubs("packages")))
            File.Copy(file, Path.Combine(_dir, Path.GetFileName(file)), true);
        var downloads = Directory.CreateDirectory(Path.Combine(_dir, "downloads")).FullName;
        foreach (var file in Directory.GetFiles(Stubs("installers"), "*Setup.exe"))
            File.Copy(file, Path.Combine(downloads, Path.GetFileName(file)));
        var steam = Directory.CreateDirectory(Path.Combine(_dir, @"C:\Program Files (x86)\Steam")).FullName;
        File.Copy(Stubs("installers/steamcmd.exe"), Path.Combine(steam, settings.Steamcmd.AppName));
        using var server = new TestServer(Directory.GetFiles(Stubs("installers")).ToDictionary(Path.GetFileName, File.ReadAllBytes));
        var output = new StringWriter();
        var console = Console.Out;
        // Console output is captured so that the summary lines Install prints can be matched.
        Console.SetOut(output);
        try
        {
            Assert.Equal(0, Program.Main(new[] { "install", server.Url, downloads }));
        }
        finally
        {
            Console.SetOut(console);
            settings.SteamVRDelayInstallCheck = delay;
        }

        // Each expected summary line must appear whole among the captured lines.
        var lines = output.ToString().Split('\n');
        // The five that end in Error check the registry, which this machine lacks.
        foreach (var line in new[]
        {
            "16 SideQuest Done", "17 Steam Done", "32 Steam Link Done", "18 SteamVR Done", "19 Streaming Assistant Done",
            "20 Sublime Text Error", "21 Telegram Error", "27 TightVNC Error", "23 Virtual Desktop Streamer Error",
            "24 VIVE Streaming Hub Done", "25 VNC Viewer Error", "26 WinBox Done"
        })
            Assert.Contains(line, lines);
    }
}
