/*
 * Builds OpenVR file paths from two roots, the config folder and the SteamVR folder. Each root is
 * taken from its environment variable when that is set and non-empty, and otherwise from a folder
 * under the Steam path that SteamPathHelper reads from the registry.
 */
namespace Valve.VR.Extensions
{
    using System;
    using System.IO;
    using Properties;

    public static class OpenVrPathHelper
    {
        /// <summary>
        /// The OpenVR config folder: VR_CONFIG_PATH when set, else Steam's config folder.
        /// </summary>
        private static string GetConfigPath()
        {
            var configPath = Environment.GetEnvironmentVariable(Const.Default.VrConfigPathVariable);

            return string.IsNullOrEmpty(configPath)
                ? Path.Combine(SteamPathHelper.GetSteamInstallLocation(), "config")
                : configPath;
        }

        public static string GetChaperoneInfoPath() =>
            Path.Combine(GetConfigPath(), Const.Default.ChaperoneInfoFileName);

        /// <summary>
        /// Sits one folder below the config root, so VR_CONFIG_PATH moves the lighthouse file along
        /// with the chaperone file.
        /// </summary>
        public static string GetLighthouseDbPath() =>
            Path.Combine(GetConfigPath(), "lighthouse", Const.Default.LighthouseDbFileName);

        /// <summary>
        /// VR_OVERRIDE when set, else steamapps/common/SteamVR under Steam.
        /// </summary>
        public static string GetSteamVrInstallLocation()
        {
            var overridePath = Environment.GetEnvironmentVariable(Const.Default.VrOverrideVariable);

            return string.IsNullOrEmpty(overridePath)
                ? Path.Combine(SteamPathHelper.GetSteamInstallLocation(), Const.Default.SteamAppsFolderName, "common", "SteamVR")
                : overridePath;
        }

        /// <summary>
        /// Built from the SteamVR root, so setting VR_OVERRIDE also relocates this DLL to its
        /// bin/win64.
        /// </summary>
        public static string GetOpenVrApiPath() =>
            Path.Combine(GetSteamVrInstallLocation(), "bin", "win64", Const.Default.OpenVrApiFileName);
    }
}
