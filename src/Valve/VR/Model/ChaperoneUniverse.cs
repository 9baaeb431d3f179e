namespace Valve.VR.Model
{
    using System;
    using Converters;
    using Newtonsoft.Json;

    [Serializable]
    public class ChaperoneUniverse
    {
        /// <summary>
        /// Parameterless constructor lets Json.NET create the object before it fills the properties
        /// from the file.
        /// </summary>
        public ChaperoneUniverse()
        {
        }

        /// <summary>
        /// Stamps the current UTC time, but DateStringConverter writes it with no zone marker, so
        /// the file text alone does not show it is UTC.
        /// </summary>
        public ChaperoneUniverse(ulong universeId)
        {
            UniverseId = universeId;
            Time = DateTime.UtcNow;
        }

        /**
         * Coordinates are for HMD hovering in the center of play area in the same
         * orientation as the HMD when the play area was being calibrated.
         */
        [JsonProperty("collision_bounds")]
        public float[][][] CollisionBounds { get; set; }

        /**
         * Coordinates in x and z for the size of the play area.
         */
        [JsonProperty("play_area")]
        public float[] PlayArea { get; set; }

        /**
         * Location of the floor height for the standing position and orientation.
         */
        [JsonProperty("standing", NullValueHandling = NullValueHandling.Ignore)]
        public PositionOrientation Standing { get; set; }

        /**
         * Location of the floor height for the seated / center position and orientation.  
         * Also recorded is the amount the user has turned to the right of their starting pose in seated mode.
         */
        [JsonProperty("seated", NullValueHandling = NullValueHandling.Ignore)]
        public PositionOrientation Seated { get; set; }

        /**
         * Time when the universe's chaperone data were originally recorded.  Or for a migrated universe,
         * the data that was copied from lighthousedb.
         */
        [JsonProperty("time")]
        [JsonConverter(typeof(DateStringConverter))]
        public DateTime Time { get; set; }

        /// <summary>
        /// Read and written as a quoted decimal string through UInt64StringConverter, so the full
        /// 64-bit range round-trips as text.
        /// </summary>
        [JsonProperty("universeID")]
        [JsonConverter(typeof(UInt64StringConverter))]
        public ulong UniverseId { get; set; }
    }
}
