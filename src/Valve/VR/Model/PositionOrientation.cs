namespace Valve.VR.Model
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// Represents the position and orientation of the floor after chaperone setup.
    /// </summary>
    [Serializable]
    public class PositionOrientation
    {
        /// <summary>
        /// Floor is where the origin is. Coordinates are in
        /// x, y, z, present throughout "chaperone_info.vrchap"
        /// </summary>
        [JsonProperty("translation")] public float[] Translation { get; set; }

        /// <summary>
        /// Number of degrees rotated counter-clockwise in x-z plane
        /// </summary>
        [JsonProperty("yaw")] public float Yaw { get; set; }
    }
}
