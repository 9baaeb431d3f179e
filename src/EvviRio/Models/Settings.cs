namespace EvviRio.Models;

/// <summary>
/// The whole of settings.json.
/// </summary>
public class Settings
{
    public AppSettings SideQuest { get; set; }
    public AppSettings Steam { get; set; }
    public AppSettings SteamLink { get; set; }
    public AppSettings SteamVR { get; set; }
    public AppSettings StreamingAssistant { get; set; }
    public AppSettings Sublime { get; set; }
    public AppSettings Telegram { get; set; }
    public AppSettings TightVnc { get; set; }
    public AppSettings VirtualDesktop { get; set; }
    public AppSettings ViveStreamingHub { get; set; }
    public AppSettings VncViewer { get; set; }
    public AppSettings Winbox { get; set; }
    public AppSettings Steamcmd { get; set; }

    /// <summary>
    /// vrmonitor's path under the Steam folder.
    /// </summary>
    public string VRmonitorPath { get; set; }

    /// <summary>
    /// Milliseconds.
    /// </summary>
    public int SteamVRDelayInstallCheck { get; set; }

    public string SteamRegistryKey { get; set; }
    public string SteamRegistryValue { get; set; }
}

/// <summary>
/// One software's entry: AppName is the winget id, or the installer's file name on the server.
/// </summary>
public class AppSettings
{
    public bool NeedToInstall { get; set; }
    public string Description { get; set; }
    public SoftwareType SoftwareType { get; set; }
    public string AppName { get; set; }
    public string AppSource { get; set; }
    public string ChocoFallbackName { get; set; }
    public string AppInstalledName { get; set; }
}
