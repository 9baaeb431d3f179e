/*
 * Holds a snapshot of one tracked device for JSON output, with the device class written as its
 * enum member name through StringEnumConverter.
 */
namespace Valve.VR.Model
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public class TrackedDevice
    {
        [JsonProperty("index")]
        public uint Index { get; set; }
       
        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ETrackedDeviceClass Type { get; set; }

        [JsonProperty("is_tracked")]
        public bool IsTracked { get; set; }

        [JsonProperty("serial_number")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Nullable, so a missing battery reading stays distinct from a reading of zero.
        /// </summary>
        [JsonProperty("battery_value")]
        public float? BatteryValue { get; set; }

        [JsonProperty("is_charging")]
        public bool IsCharging { get; set; }

        /// <summary>
        /// Omitted from the output when null.
        /// </summary>
        [JsonProperty("dongle_serial_number", NullValueHandling = NullValueHandling.Ignore)]
        public string DongleSerialNumber { get; set; }

        public override string ToString()
        {
            // Gives the enum member name, then the serial number, separated by one space.
            return $"{Type} {SerialNumber}";
        }
    }
}
