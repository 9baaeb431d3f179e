/*
 * Extension methods on a device index (uint), each asking OpenVR.System for one property or for
 * the pose on every call. Property reads pass an error variable by ref and turn any result other
 * than TrackedProp_Success into null, while GetType and IsCharging return OpenVR's value as is.
 * Every method except GetUniverseId dereferences OpenVR.System without a check, so OpenVR must be
 * initialized before they are called.
 */
namespace Valve.VR.Extensions
{
    using System.Text;

    /// <summary>
    /// Reads a tracked device's properties and pose from OpenVR.System by device index.
    /// </summary>
    public static class TrackedDeviceExtension
    {
        /// <summary>
        /// Null while OpenVR is not initialized or when the device reports no universe.
        /// </summary>
        public static ulong? GetUniverseId(this uint index)
        {
            if (OpenVR.System == null)
                return null;

            // Seeded with Success and overwritten by the call, so only the value left after the
            // call decides the result.
            var error = ETrackedPropertyError.TrackedProp_Success;
            var universeId = OpenVR.System.GetUint64TrackedDeviceProperty(index, ETrackedDeviceProperty.Prop_CurrentUniverseId_Uint64, ref error);

            return error == ETrackedPropertyError.TrackedProp_Success ? universeId : null;
        }

        public static ETrackedDeviceClass GetType(this uint index) => OpenVR.System.GetTrackedDeviceClass(index);

        public static string GetDeviceSerialNumber(this uint index) =>
            GetStringProperty(index, ETrackedDeviceProperty.Prop_SerialNumber_String);

        public static string GetDongleSerialNumber(this uint index) =>
            GetStringProperty(index, ETrackedDeviceProperty.Prop_ConnectedWirelessDongle_String);

        /// <summary>
        /// Null when the device has no battery reading.
        /// </summary>
        public static float? GetBatteryValue(this uint index)
        {
            var error = ETrackedPropertyError.TrackedProp_Success;
            var value = OpenVR.System.GetFloatTrackedDeviceProperty(index, ETrackedDeviceProperty.Prop_DeviceBatteryPercentage_Float, ref error);

            return error == ETrackedPropertyError.TrackedProp_Success ? value : null;
        }

        public static bool IsCharging(this uint index)
        {
            var error = ETrackedPropertyError.TrackedProp_Success;

            return OpenVR.System.GetBoolTrackedDeviceProperty(index, ETrackedDeviceProperty.Prop_DeviceIsCharging_Bool, ref error);
        }

        public static bool IsTracked(this uint index) => GetPose(index).bPoseIsValid;

        public static HmdMatrix34_t GetDeviceAbsoluteTrackingPose(this uint index) => GetPose(index).mDeviceToAbsoluteTracking;

        /// <summary>
        /// Fetches the poses of all devices in one call and returns the requested one, so IsTracked
        /// and GetDeviceAbsoluteTrackingPose each make their own call. The origin is raw and
        /// uncalibrated, and the 0 asks for no prediction. The index must be below
        /// k_unMaxTrackedDeviceCount, or the array access throws IndexOutOfRangeException.
        /// </summary>
        private static TrackedDevicePose_t GetPose(uint index)
        {
            var poses = new TrackedDevicePose_t[OpenVR.k_unMaxTrackedDeviceCount];
            OpenVR.System.GetDeviceToAbsoluteTrackingPose(ETrackingUniverseOrigin.TrackingUniverseRawAndUncalibrated, 0, poses);

            return poses[index];
        }

        private static string GetStringProperty(uint index, ETrackedDeviceProperty property)
        {
            var error = ETrackedPropertyError.TrackedProp_Success;
            // The buffer's capacity and the size handed to OpenVR are the same constant. A failed
            // read yields null instead of whatever text the buffer holds.
            var value = new StringBuilder((int)OpenVR.k_unMaxPropertyStringSize);
            OpenVR.System.GetStringTrackedDeviceProperty(index, property, value, OpenVR.k_unMaxPropertyStringSize, ref error);

            return error == ETrackedPropertyError.TrackedProp_Success ? value.ToString() : null;
        }
    }
}
