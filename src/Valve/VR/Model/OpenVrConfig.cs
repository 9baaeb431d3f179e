/*
 * Builds the path-registry JSON document: one config folder and one log folder under the given
 * Steam path, with the SteamVR install location as the single runtime entry.
 */
namespace Valve.VR.Model
{
    using System.IO;
    using Extensions;
    using Newtonsoft.Json;

    internal class OpenVrConfig
    {
        public OpenVrConfig(string steamPath)
        {
            // The runtime path comes from OpenVrPathHelper rather than from steamPath, so runtime
            // and config entries can point to different roots.
            var steamVrPath = OpenVrPathHelper.GetSteamVrInstallLocation();
            var configFolder = Path.Combine(steamPath, "config");
            var logFolder = Path.Combine(steamPath, "logs");
            
            Config = new []{configFolder};
            // With NullValueHandling.Include the key is still written, as an explicit null.
            ExternalDrivers = null;
            JsonId = "vrpathreg";
            Log = new []{logFolder};
            Runtime = new []{steamVrPath};
            Version = 1;
        }

        [JsonProperty("config")]
        public string[] Config { get; set; }

        /// <summary>
        /// <para>This value appears not to be used. Not sure what choosing a driver for this will do.</para>
        /// </summary>
        [JsonProperty("external_drivers", NullValueHandling = NullValueHandling.Include)]
        public string[] ExternalDrivers { get; set; }
        
        [JsonProperty("jsonid")]
        public string JsonId { get; set; }

        [JsonProperty("log")]
        public string[] Log { get; set; }

        [JsonProperty("runtime")]
        public string[] Runtime { get; set; }

        [JsonProperty("version")]
        public int Version { get; set; }
    }
}
