/*
 * Models the tracking database JSON as plain serializable classes. LighthouseDb holds the lists of
 * base stations, known devices and universes plus a revision number. Each base station carries its
 * configuration and a history of dynamic states, and each universe lists its base stations with
 * their target poses and a tilt. Most ulong fields are read as ordinary JSON numbers, but
 * time_last_seen, id, lastChaperoneCommit and previous_id go through UInt64StringConverter
 * instead.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Valve.VR.Model.Converters;
using Valve.VR.Properties;

namespace Valve.VR.Model
{
    [Serializable]
    public class LighthouseDb
    {
        [JsonProperty("base_stations")]
        public List<LighthouseDbBaseStation> BaseStations { get; set; }

        [JsonProperty("known_objects")]
        public List<DeviceObject> Objects { get; set; }

        [JsonProperty("known_universes")]
        public List<LighthouseUniverse> Universes { get; set; }

        [JsonProperty("revision")]
        public ulong Revision { get; set; }
    }

    [Serializable]
    public class LighthouseDbBaseStation
    {
        [JsonProperty("config")]
        public Config Config { get; set; }

        /// <summary>
        /// One base station can carry several state entries, each bounded by its own FirstId and
        /// LastId.
        /// </summary>
        [JsonProperty("dynamic_states")]
        public DynamicStateElement[] DynamicStates { get; set; }
    }

    [Serializable]
    public class Config
    {
        /// <summary>
        /// The array length is not checked here, so it takes whatever count the JSON holds.
        /// </summary>
        [JsonProperty("baseCalibration")]
        public float[] BaseCalibration { get; set; }

        [JsonProperty("modelId")]
        public ulong ModelId { get; set; }

        [JsonProperty("ootxVersion")]
        public ulong OotxVersion { get; set; }

        [JsonProperty("serialNumber")]
        public ulong SerialNumber { get; set; }
    }

    [Serializable]
    public class DynamicStateElement
    {
        [JsonProperty("dynamic_state")]
        public DynamicStateDynamicState DynamicState { get; set; }

        [JsonProperty("first_id")]
        public ulong FirstId { get; set; }

        [JsonProperty("last_id")]
        public ulong LastId { get; set; }

        [JsonProperty("tilt")]
        public Tilt Tilt { get; set; }

        /// <summary>
        /// Unlike FirstId and LastId, this value is routed through UInt64StringConverter.
        /// </summary>
        [JsonProperty("time_last_seen")]
        [JsonConverter(typeof(UInt64StringConverter))]
        public ulong TimeLastSeen { get; set; }
    }

    [Serializable]
    public class DynamicStateDynamicState
    {
        /// <summary>
        /// These three state values are signed longs, while the remaining counters in this class
        /// are unsigned.
        /// </summary>
        [JsonProperty("basestation_mode")]
        public long BasestationMode { get; set; }

        [JsonProperty("faults")]
        public long Faults { get; set; }

        [JsonProperty("firmware_version")]
        public long FirmwareVersion { get; set; }

        [JsonProperty("gravity_vector")]
        public float[] GravityVector { get; set; }

        [JsonProperty("nonce")]
        public ulong Nonce { get; set; }

        [JsonProperty("reset_count")]
        public ulong ResetCount { get; set; }

        [JsonProperty("sobChannel")]
        public ulong SobChannel { get; set; }
    }

    [Serializable]
    public class Tilt
    {
        [JsonProperty("pitch")]
        public float Pitch { get; set; }

        [JsonProperty("roll")]
        public float Roll { get; set; }

        [JsonProperty("variance")]
        public float Variance { get; set; }
    }

    /// <summary>
    /// Value can be from a <see cref="Controller"/> (vr controller) or a <see cref="GenericTracker"/> (puck).
    /// </summary>
    [Serializable]
    public class DeviceObject
    {
        /// <summary>
        /// No converter attribute is placed on this property.
        /// </summary>
        [JsonProperty("deviceClass")]
        public DeviceClass DeviceClass { get; set; }

        /// <summary>
        /// When Imu is null, the "imu" key is left out on write, so a device without IMU data
        /// produces no empty object.
        /// </summary>
        [JsonProperty("imu", NullValueHandling = NullValueHandling.Ignore)]
        public Imu Imu { get; set; }

        /// <summary>
        /// eg. LHR-1409755f
        /// </summary>
        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }
    }

    [Serializable]
    public class Imu
    {
        /// <summary>
        /// The bias and scale arrays have no fixed length enforced here.
        /// </summary>
        [JsonProperty("acc_bias")]
        public float[] AccBias { get; set; }

        [JsonProperty("acc_scale")]
        public float[] AccScale { get; set; }

        [JsonProperty("gyro_bias")]
        public float[] GyroBias { get; set; }
    }

    [Serializable]
    public class LighthouseUniverse
    {
        [JsonProperty("base_stations")]
        public List<UniverseBaseStation> BaseStations { get; set; }

        /// <summary>
        /// Id uses the same converter as ChaperoneUniverse.UniverseId, so both serialize through
        /// one path.
        /// </summary>
        [JsonProperty("id")]
        [JsonConverter(typeof(UInt64StringConverter))]
        public ulong Id { get; set; }

        [JsonProperty("tilt")]
        public Tilt Tilt { get; set; }

        [JsonProperty("tilt_to_pose_method")]
        public ulong TiltToPoseMethod { get; set; }
        
        /// <summary>
        /// Nullable because there might be newly seen universes that haven't been completed with room setup yet.
        /// </summary>
        [JsonProperty("lastChaperoneCommit", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(UInt64StringConverter))]
        public ulong? LastChaperoneCommit { get; set; }
        
        /// <summary>
        /// As with LastChaperoneCommit, a null value is omitted on write and stays null when the
        /// key is absent on read.
        /// </summary>
        [JsonProperty("previous_id", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(UInt64StringConverter))]
        public ulong? PreviousId { get; set; }
    }

    [Serializable]
    public class UniverseBaseStation
    {
        /// <summary>
        /// The serial is stored as an unsigned number, the same type as Config.SerialNumber.
        /// </summary>
        [JsonProperty("base_serial_number")]
        public ulong BaseSerialNumber { get; set; }

        [JsonProperty("target_pose")]
        public TargetPose TargetPose { get; set; }
    }

    [Serializable]
    public class TargetPose
    {
        /// <summary>
        /// Pose is a flat float array whose length is not validated.
        /// </summary>
        [JsonProperty("pose")]
        public float[] Pose { get; set; }

        [JsonProperty("target_serial_number")]
        public ulong TargetSerialNumber { get; set; }

        [JsonProperty("variance")]
        public float Variance { get; set; }
    }
}
