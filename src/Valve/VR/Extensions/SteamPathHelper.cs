namespace Valve.VR.Extensions
{
    using EvviRio;
    using Properties;

    public static class SteamPathHelper
    {
        /// <summary>
        /// Steam's InstallPath from the registry, the 64-bit key first; null when neither holds it.
        /// </summary>
        public static string GetSteamInstallLocation()
        {
            return RegEditor.GetRegValue(Const.Default.Steam64RegKey, Const.Default.InstallPathRegKey)
                ?? RegEditor.GetRegValue(Const.Default.SteamRegKey, Const.Default.InstallPathRegKey);
        }
    }
}
