// Stand-in for Valve's OpenVR C# binding together with the SteamVR runtime and its devices: only the
// types and members that src/Valve/VR calls. Init reads the simulated devices from the JSON file named
// by the OPENVR_DEVICES environment variable (see devices.json); every answer comes from that state,
// and what the program tells the runtime is kept in SimulatedRuntime for a run or a test to read.
namespace Valve.VR
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.Json;
    using System.Text.Json.Serialization;

    public enum EVRInitError { None = 0, Init_HmdNotFound = 108 }

    public enum EVRApplicationType { VRApplication_Other = 0, VRApplication_Scene = 1, VRApplication_Overlay = 2, VRApplication_Background = 3 }

    public enum ETrackedDeviceClass { Invalid = 0, HMD = 1, Controller = 2, GenericTracker = 3, TrackingReference = 4 }

    public enum ETrackedDeviceProperty
    {
        Prop_SerialNumber_String,
        Prop_DeviceIsCharging_Bool,
        Prop_DeviceBatteryPercentage_Float,
        Prop_ConnectedWirelessDongle_String,
        Prop_CurrentUniverseId_Uint64
    }

    public enum ETrackedPropertyError { TrackedProp_Success = 0, TrackedProp_InvalidDevice = 2, TrackedProp_UnknownProperty = 4, TrackedProp_BufferTooSmall = 6 }

    public enum EVRSettingsError { None = 0 }

    public enum EChaperoneConfigFile { Live = 1, Temp = 2 }

    public enum ETrackingUniverseOrigin { TrackingUniverseSeated = 0, TrackingUniverseStanding = 1, TrackingUniverseRawAndUncalibrated = 2 }

    public enum EVREventType { VREvent_None = 0, VREvent_Quit = 700, VREvent_ChaperoneUniverseHasChanged = 801 }

    [StructLayout(LayoutKind.Sequential)]
    public struct HmdMatrix34_t
    {
        public float m0, m1, m2, m3, m4, m5, m6, m7, m8, m9, m10, m11;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct HmdVector2_t
    {
        public float v0, v1;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TrackedDevicePose_t
    {
        public HmdMatrix34_t mDeviceToAbsoluteTracking;
        public bool bPoseIsValid;
        public bool bDeviceIsConnected;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VREvent_t
    {
        public uint eventType;
        public uint trackedDeviceIndex;
        public float eventAgeSeconds;
    }

    public static class OpenVR
    {
        public const uint k_unTrackedDeviceIndex_Hmd = 0;
        public const uint k_unMaxTrackedDeviceCount = 64;
        public const uint k_unMaxPropertyStringSize = 32 * 1024;

        public static CVRSystem System { get; private set; }
        public static CVRSettings Settings { get; private set; }
        public static CVRChaperoneSetup ChaperoneSetup { get; private set; }
        public static CVRCompositor Compositor { get; private set; }

        /// <summary>
        /// The application type is ignored in this stub, unlike OpenVR, which passes it to the
        /// runtime. Init fails only when the device file lists no HMD.
        /// </summary>
        public static CVRSystem Init(ref EVRInitError peError, EVRApplicationType eApplicationType)
        {
            SimulatedRuntime.Load();
            if (!SimulatedRuntime.Devices.Any(d => d.Class == ETrackedDeviceClass.HMD))
            {
                peError = EVRInitError.Init_HmdNotFound;
                return null;
            }

            peError = EVRInitError.None;
            Settings = new CVRSettings();
            ChaperoneSetup = new CVRChaperoneSetup();
            Compositor = new CVRCompositor();
            return System = new CVRSystem();
        }

        public static void Shutdown()
        {
            System = null;
            Settings = null;
            ChaperoneSetup = null;
            Compositor = null;
        }
    }

    public class CVRSystem
    {
        private static SimulatedDevice Device(uint index) =>
            index < SimulatedRuntime.Devices.Count ? SimulatedRuntime.Devices[(int)index] : null;

        /// <summary>
        /// Every device listed in the file counts as connected here, unlike OpenVR, which reports
        /// whether the device is actually present. Only an index past the end of the list gives
        /// false.
        /// </summary>
        public bool IsTrackedDeviceConnected(uint unDeviceIndex) => Device(unDeviceIndex) != null;

        public ETrackedDeviceClass GetTrackedDeviceClass(uint unDeviceIndex) =>
            Device(unDeviceIndex)?.Class ?? ETrackedDeviceClass.Invalid;

        public uint GetStringTrackedDeviceProperty(uint unDeviceIndex, ETrackedDeviceProperty prop, StringBuilder pchValue, uint unBufferSize, ref ETrackedPropertyError pError)
        {
            var value = (string)Property(unDeviceIndex, prop, ref pError);
            if (value == null)
                return 0;
            if (value.Length + 1 > unBufferSize)
            {
                pError = ETrackedPropertyError.TrackedProp_BufferTooSmall;
                return (uint)value.Length + 1;
            }

            pchValue.Clear().Append(value);
            return (uint)value.Length + 1;
        }

        public float GetFloatTrackedDeviceProperty(uint unDeviceIndex, ETrackedDeviceProperty prop, ref ETrackedPropertyError pError) =>
            (float?)Property(unDeviceIndex, prop, ref pError) ?? 0;

        public bool GetBoolTrackedDeviceProperty(uint unDeviceIndex, ETrackedDeviceProperty prop, ref ETrackedPropertyError pError) =>
            (bool?)Property(unDeviceIndex, prop, ref pError) ?? false;

        public ulong GetUint64TrackedDeviceProperty(uint unDeviceIndex, ETrackedDeviceProperty prop, ref ETrackedPropertyError pError) =>
            (ulong?)Property(unDeviceIndex, prop, ref pError) ?? 0;

        private static object Property(uint index, ETrackedDeviceProperty prop, ref ETrackedPropertyError error)
        {
            var device = Device(index);
            object value = prop switch
            {
                ETrackedDeviceProperty.Prop_SerialNumber_String => device?.Serial,
                ETrackedDeviceProperty.Prop_ConnectedWirelessDongle_String => device?.DongleSerial,
                ETrackedDeviceProperty.Prop_DeviceBatteryPercentage_Float => device?.Battery,
                ETrackedDeviceProperty.Prop_DeviceIsCharging_Bool => device?.Charging,
                ETrackedDeviceProperty.Prop_CurrentUniverseId_Uint64 => device?.UniverseId,
                _ => null
            };
            error = device == null ? ETrackedPropertyError.TrackedProp_InvalidDevice
                : value == null ? ETrackedPropertyError.TrackedProp_UnknownProperty
                : ETrackedPropertyError.TrackedProp_Success;
            return value;
        }

        /// <summary>
        /// The origin and the prediction time are ignored in this stub, unlike OpenVR, which uses
        /// them to choose the tracking universe and to predict each pose. Each listed device gets
        /// its fixed pose from the file.
        /// </summary>
        public void GetDeviceToAbsoluteTrackingPose(ETrackingUniverseOrigin eOrigin, float fPredictedSecondsToPhotonsFromNow, TrackedDevicePose_t[] pTrackedDevicePoseArray)
        {
            for (uint i = 0; i < pTrackedDevicePoseArray.Length; i++)
            {
                var device = Device(i);
                var m = device?.Pose;
                pTrackedDevicePoseArray[i] = device == null ? default : new TrackedDevicePose_t
                {
                    mDeviceToAbsoluteTracking = new HmdMatrix34_t
                    {
                        m0 = m[0][0], m1 = m[0][1], m2 = m[0][2], m3 = m[0][3],
                        m4 = m[1][0], m5 = m[1][1], m6 = m[1][2], m7 = m[1][3],
                        m8 = m[2][0], m9 = m[2][1], m10 = m[2][2], m11 = m[2][3]
                    },
                    bPoseIsValid = device.Tracked,
                    bDeviceIsConnected = true
                };
            }
        }

        /// <summary>
        /// The pulse is only queued in SimulatedRuntime.HapticPulses here, while OpenVR sends it to
        /// the controller.
        /// </summary>
        public void TriggerHapticPulse(uint unControllerDeviceIndex, uint unAxisId, ushort usDurationMicroSec) =>
            SimulatedRuntime.HapticPulses.Enqueue(new HapticPulse(unControllerDeviceIndex, unAxisId, usDurationMicroSec));

        public bool PollNextEvent(ref VREvent_t pEvent, uint uncbVREvent)
        {
            if (!SimulatedRuntime.Events.TryDequeue(out var next))
                return false;
            pEvent = next;
            return true;
        }

        public void AcknowledgeQuit_Exiting() => SimulatedRuntime.QuitAcknowledged = true;
    }

    public class CVRSettings
    {
        public void SetString(string pchSection, string pchSettingsKey, string pchValue, ref EVRSettingsError peError)
        {
            SimulatedRuntime.Settings[pchSection + "/" + pchSettingsKey] = pchValue;
            peError = EVRSettingsError.None;
        }
    }

    public class CVRChaperoneSetup
    {
        private static ChaperoneState Working => SimulatedRuntime.WorkingChaperone;

        public void SetWorkingSeatedZeroPoseToRawTrackingPose(ref HmdMatrix34_t pMatSeatedZeroPoseToRawTrackingPose) =>
            Working.SeatedZeroPose = pMatSeatedZeroPoseToRawTrackingPose;

        public void SetWorkingStandingZeroPoseToRawTrackingPose(ref HmdMatrix34_t pMatStandingZeroPoseToRawTrackingPose) =>
            Working.StandingZeroPose = pMatStandingZeroPoseToRawTrackingPose;

        public void SetWorkingPlayAreaSize(float sizeX, float sizeZ) => Working.PlayAreaSize = new HmdVector2_t { v0 = sizeX, v1 = sizeZ };

        public void SetWorkingPerimeter(HmdVector2_t[] pPointArray) => Working.Perimeter = pPointArray.ToArray();

        /// <summary>
        /// The config file argument is ignored and the commit always returns true in this stub,
        /// unlike OpenVR, which writes the working copy to the chosen file and can fail.
        /// </summary>
        public bool CommitWorkingCopy(EChaperoneConfigFile configFile)
        {
            SimulatedRuntime.LiveChaperone = Working.Copy();
            return true;
        }

        /// <summary>
        /// This stub only counts the call and reloads nothing, unlike OpenVR, which reads the
        /// chaperone data back from disk.
        /// </summary>
        public void ReloadFromDisk(EChaperoneConfigFile configFile) => SimulatedRuntime.LiveReloads++;
    }

    public class CVRCompositor
    {
        public void SetTrackingSpace(ETrackingUniverseOrigin eOrigin) => SimulatedRuntime.TrackingSpace = eOrigin;
    }

    public class SimulatedDevice
    {
        public ETrackedDeviceClass Class { get; set; }
        public string Serial { get; set; }
        public string DongleSerial { get; set; }
        public float? Battery { get; set; }
        public bool Charging { get; set; }
        public bool Tracked { get; set; }
        public float[][] Pose { get; set; }
        public ulong UniverseId { get; set; }
    }

    public record HapticPulse(uint DeviceIndex, uint AxisId, ushort DurationMicroSec);

    public class ChaperoneState
    {
        public HmdMatrix34_t SeatedZeroPose { get; set; }
        public HmdMatrix34_t StandingZeroPose { get; set; }
        public HmdVector2_t PlayAreaSize { get; set; }
        public HmdVector2_t[] Perimeter { get; set; }

        public ChaperoneState Copy() => (ChaperoneState)MemberwiseClone();
    }

    /// <summary>
    /// The simulated runtime's state: the devices read at Init, the events waiting to be polled, and
    /// everything the program has told the runtime since.
    /// </summary>
    public static class SimulatedRuntime
    {
        public const string DevicesFileVariable = "OPENVR_DEVICES";

        public static List<SimulatedDevice> Devices { get; private set; } = new List<SimulatedDevice>();
        public static ConcurrentQueue<VREvent_t> Events { get; } = new ConcurrentQueue<VREvent_t>();
        public static ConcurrentQueue<HapticPulse> HapticPulses { get; } = new ConcurrentQueue<HapticPulse>();
        public static ConcurrentDictionary<string, string> Settings { get; } = new ConcurrentDictionary<string, string>();
        public static ChaperoneState WorkingChaperone { get; private set; } = new ChaperoneState();
        public static ChaperoneState LiveChaperone { get; internal set; }
        public static int LiveReloads { get; internal set; }
        public static ETrackingUniverseOrigin TrackingSpace { get; internal set; }
        public static bool QuitAcknowledged { get; internal set; }

        public static void QueueEvent(EVREventType type, uint deviceIndex) =>
            Events.Enqueue(new VREvent_t { eventType = (uint)type, trackedDeviceIndex = deviceIndex });

        internal static void Load()
        {
            var path = Environment.GetEnvironmentVariable(DevicesFileVariable);
            Devices = string.IsNullOrEmpty(path) || !File.Exists(path)
                ? new List<SimulatedDevice>()
                : JsonSerializer.Deserialize<List<SimulatedDevice>>(File.ReadAllText(path), new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true,
                    Converters = { new JsonStringEnumConverter() }
                });
            Events.Clear();
            HapticPulses.Clear();
            Settings.Clear();
            WorkingChaperone = new ChaperoneState();
            LiveChaperone = null;
            LiveReloads = 0;
            QuitAcknowledged = false;
        }
    }
}
