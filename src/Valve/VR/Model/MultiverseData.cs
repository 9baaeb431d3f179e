/*
 * Groups one base station list with a list of paired universes under an integer Id. It has no
 * JsonProperty names, so it serializes under its C# property names.
 */
using System;
using System.Collections.Generic;

namespace Valve.VR.Model
{
    [Serializable]
    public class MultiverseData
    {
        public int Id { get; set; }

        /// <summary>
        /// Based on what's in lighthousedb.json.
        /// </summary>
        public List<LighthouseDbBaseStation> BaseStationCollection { get; set; }

        public List<UniverseData> UniverseCollection { get; set; }
    }
}
