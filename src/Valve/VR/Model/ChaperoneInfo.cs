namespace Valve.VR.Model
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// Model based on file from directory %appdata%\Valve\openvr\config ("openvr" is the default config, but can be changed via
    /// <see cref="OpenVR.GetRuntimePath()"/>).
    /// If the file doesn't exist, a chaperone was never set up. 
    /// </summary>
    [Serializable]
    public class ChaperoneInfo
    {
        /// <summary>
        /// Getter-only constant, so it is always written (even where defaults would be dropped) and
        /// whatever the file holds for it is never read back.
        /// </summary>
        [JsonProperty("jsonid", DefaultValueHandling = DefaultValueHandling.Include)]
        public string JsonId => @"chaperone_info";

        [JsonProperty("universes")]
        public List<ChaperoneUniverse> Universes { get; set; }

        [JsonProperty("version", DefaultValueHandling = DefaultValueHandling.Include)]
        public ulong Version => 5;
    }
}
