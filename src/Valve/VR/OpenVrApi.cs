/*
 * Wraps the OpenVR runtime for a background tool that reads and writes the lighthouse database and
 * chaperone files, tracks connected devices and sets the zero pose and play area. Init starts a
 * retrying runtime connection; once it connects, two loops share one cancellation token, one
 * refreshing TrackedDevices and one handling runtime events, and Shutdown cancels both. The static
 * Lock serializes device scans, pose lookups, universe reads and shutdown across all instances.
 * Multiverse methods read both config files, pair universes by id and write them back, then ask
 * the runtime to reload. Utils.ToUtf8 builds NUL-terminated UTF-8 strings in unmanaged memory.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Valve.VR.Extensions;
using Valve.VR.Model;
using Valve.VR.Properties;

namespace Valve.VR
{
    public class OpenVrApi
    {
        /// <summary>
        /// Static, so instances share it: a device scan, a pose lookup, a universe read and a
        /// shutdown never run at the same time.
        /// </summary>
        private static readonly object Lock = new object();
        /// <summary>
        /// Uses the constant below, so both pollers wait 20 ms between passes.
        /// </summary>
        private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(PollIntervalMilis);
        /// <summary>
        /// Paired with the 20 ms interval: 50 × 20 ms = 1 s. TriggerHaptic halves it to get 25
        /// pulses.
        /// </summary>
        private const int PollsPerSecond = 50;
        private const int PollIntervalMilis = 20;
        /// <summary>
        /// In meters, per the comment on the play area default.
        /// </summary>
        private const float DefaultRoomSize = 1.0f;
        /// <summary>
        /// Made by each Init and cancelled, disposed and cleared by Shutdown; its token stops the
        /// retry loop and both pollers.
        /// </summary>
        private CancellationTokenSource _cts;

        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
        private static extern IntPtr LoadLibrary(string dllToLoad);

        public OpenVrApi()
        {
            // Loads the native API library from the path the helper returns before any OpenVR call
            // is made; the returned handle is not kept.
            LoadLibrary(OpenVrPathHelper.GetOpenVrApiPath());
        }

        /// <summary>
        /// Set when Init connects and updated by universe-change events; it stays null until the
        /// runtime is up.
        /// </summary>
        public ulong? CurrentUniverseId { get; private set; }

        /// <summary>
        /// Returns the later of the two config file write times, whichever is present if only one
        /// is, or null if neither could be read. For example, 10:00 and 10:05 give 10:05.
        /// </summary>
        public DateTime? GetMultiverseLastUpdate()
        {
            try
            {
                DateTime? lastboot = GetLighthouseDbLastModified();
                DateTime? lastzero = GetChaperoneLastModified();

                return lastboot.HasValue && lastzero.HasValue
                    ? Max(lastboot, lastzero)
                    : lastboot ?? lastzero;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Replaced with a fresh snapshot every poll interval, so readers always see one whole
        /// list; it is null before the first scan, after Shutdown, or when the runtime is down.
        /// </summary>
        public List<TrackedDevice> TrackedDevices { get; private set; }

        /// <summary>
        /// Takes the midpoint of exactly two controllers as the new zero pose and commits it with
        /// the play area. Any other controller count, a failed commit or an exception gives null.
        /// </summary>
        public HmdMatrix34_t? SetZeroPoseAndPlayAreaWithControllers(Vector2? playArea = null, IEnumerable<Vector2> bounds = null)
        {
            try
            {
                //get the two controllers midpoint
                TrackedDevice[] controllers = TrackedDevices?.Where(r => r.Type == ETrackedDeviceClass.Controller).ToArray();

                // One, three or more controllers are refused, because the midpoint is only defined
                // for a pair.
                if (controllers == null || controllers.Length != 2)
                    return null;

                var a = controllers[0].Index.GetDeviceAbsoluteTrackingPose();
                var b = controllers[1].Index.GetDeviceAbsoluteTrackingPose();

                var pose = GetMidpoint(a, b);
                if (!SetZeroPoseAndPlayArea(pose, playArea, bounds))
                    return null;

                return pose;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public HmdMatrix34_t? GetDevicePose(string deviceSerial)
        {
            // An empty or null serial selects the HMD, as handled in GetDeviceTrackingPose.
            return GetDeviceTrackingPose(deviceSerial);
        }

        /// <summary>
        /// Returns null when the lighthouse database can't be read. Each lighthouse universe is
        /// paired with the chaperone universe of the same id, or with null if the chaperone file
        /// lacks it.
        /// </summary>
        public MultiverseData GetMultiverseData()
        {
            LighthouseDb lh_db = LighthouseDbHelper.FromConfigFile();
            ChaperoneInfo chaperoneInfo = ChaperoneInfoHelper.FromConfigFile();

            if (lh_db == null)
                return null;

            IEnumerable<UniverseData> universeCollection = lh_db.Universes?.Select(r =>
            {
                // SingleOrDefault throws if the chaperone file has two universes with one id;
                // nothing here catches it.
                var cUniv = chaperoneInfo?.Universes?.SingleOrDefault(o => o?.UniverseId == r.Id);
                return new UniverseData(r, cUniv);
            });

            // The Select above is lazy and runs only in ToList, so the chaperone lookups happen
            // here.
            return new MultiverseData
            {
                BaseStationCollection = lh_db.BaseStations,
                UniverseCollection = universeCollection?.ToList()
            };
        }

        /// <summary>
        /// Looks up the HMD's universe in both config files. It returns null if the runtime is
        /// down, the id is null or 0, or anything throws, including duplicate ids in either file.
        /// </summary>
        public UniverseData GetCurrentUniverse()
        {
            if (!IsInitialized)
                return null;

            lock (Lock)
            {
                try
                {
                    LighthouseDb lh_db = LighthouseDbHelper.FromConfigFile();
                    ChaperoneInfo chaperoneInfo = ChaperoneInfoHelper.FromConfigFile();

                    ulong? universeId = TrackedDeviceExtension.GetUniverseId(OpenVR.k_unTrackedDeviceIndex_Hmd);

                    if (universeId == null || universeId == 0)
                        return null;

                    return new UniverseData
                    {
                        LighthouseUniverse = lh_db?.Universes?.SingleOrDefault(r => r.Id == universeId),
                        ChaperoneUniverse = chaperoneInfo?.Universes?.SingleOrDefault(r => r.UniverseId == universeId)
                    };
                }
                catch { return null; }
            }
        }

        public List<LighthouseDbBaseStation> GetBaseStations()
        {
            LighthouseDb lh_db = LighthouseDbHelper.FromConfigFile();

            return lh_db?.BaseStations;
        }

        /// <summary>
        /// Rebuilds both config files from the given data and returns false on any failure,
        /// including a null argument or a null universe list.
        /// </summary>
        public bool SetMultiverseData(MultiverseData multiverse)
        {
            try
            {
                // Read before writing so the existing Objects and Revision carry into the new
                // database; with no file, Revision starts at 1.
                LighthouseDb lh_db = LighthouseDbHelper.FromConfigFile();

                if (multiverse == null)
                    throw new ArgumentNullException(nameof(multiverse));

                var newLighthouseDb = new LighthouseDb
                {
                    Universes = multiverse.UniverseCollection.Select(r => r.LighthouseUniverse).ToList(),
                    Objects = lh_db?.Objects,
                    Revision = lh_db?.Revision ?? 1,
                    BaseStations = multiverse.BaseStationCollection
                };

                var cInfo = new ChaperoneInfo
                {
                    Universes = multiverse.UniverseCollection.Select(r => r.ChaperoneUniverse).ToList()
                };

                // The lighthouse file is written first; if the chaperone write then fails, the
                // method returns false with only the first file changed.
                LighthouseDbHelper.ToConfigFile(newLighthouseDb);
                ChaperoneInfoHelper.ToConfigFile(cInfo);

                // A running runtime reloads the live chaperone setup from the files just written;
                // without a runtime the files are picked up whenever it next starts.
                if (IsInitialized)
                    OpenVR.ChaperoneSetup.ReloadFromDisk(EChaperoneConfigFile.Live);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends 25 pulses of 3000 µs on axis 0, one every 20 ms, so the buzz lasts about half a
        /// second. It returns at once and does nothing for an unknown serial or when the runtime is
        /// down.
        /// </summary>
        public void TriggerHaptic(string serialNumber)
        {
            if (!IsInitialized)
                return;

            // SingleOrDefault throws if two devices report the same serial.
            var device = TrackedDevices?.SingleOrDefault(r => r.SerialNumber == serialNumber);

            if (device == null)
                return;

            Task.Factory.StartNew(async () =>
            {
                for (int i = 0; i < PollsPerSecond / 2; i++)
                {
                    OpenVR.System?.TriggerHapticPulse(device.Index, 0, 3000);

                    await Task.Delay(PollIntervalMilis);
                }
            });
        }

        /// <summary>
        /// This and DisableGrid write one string to the steamvr section; the two values differ only
        /// in their first two hex digits. True means the runtime reported no settings error.
        /// </summary>
        public bool EnableGrid()
        {
            var result = EVRSettingsError.None;

            OpenVR.Settings.SetString("steamvr", "gridColor", "#FF000000", ref result);

            return result == EVRSettingsError.None;
        }

        public bool DisableGrid()
        {
            var result = EVRSettingsError.None;

            OpenVR.Settings.SetString("steamvr", "gridColor", "#00000000", ref result);

            return result == EVRSettingsError.None;
        }

        /// <summary>
        /// Deletes both config files so the runtime starts with no stored universes; a missing file
        /// is skipped, and any I/O error gives false.
        /// </summary>
        public bool ResetMultiverse()
        {
            try
            {
                string lighthouseDbPath = OpenVrPathHelper.GetLighthouseDbPath();

                if (File.Exists(lighthouseDbPath))
                    File.Delete(lighthouseDbPath);

                string chaperoneInfoPath = OpenVrPathHelper.GetChaperoneInfoPath();

                if (File.Exists(chaperoneInfoPath))
                    File.Delete(chaperoneInfoPath);

                return true;
            }
            catch { return false; }
        }

        [Obsolete] //  No longer used
        public void RestoreLighthouseDb(string sourceFileName)
        {
            try
            {
                if (string.IsNullOrEmpty(sourceFileName))
                    return;

                if (!File.Exists(sourceFileName))
                    return;

                string lighthousePath = OpenVrPathHelper.GetLighthouseDbPath();

                File.Copy(sourceFileName, lighthousePath, true);
            }
            catch { }
        }

        [Obsolete] //  No longer used
        public void BackupLighthouseDb(string destFileName)
        {
            try
            {
                if (string.IsNullOrEmpty(destFileName))
                    return;

                string lighthouseDbPath = OpenVrPathHelper.GetLighthouseDbPath();

                if (string.IsNullOrEmpty(lighthouseDbPath) || !File.Exists(lighthouseDbPath))
                    return;

                Directory.CreateDirectory(Path.GetDirectoryName(destFileName));

                File.Copy(lighthouseDbPath, destFileName, true);
            }
            catch { }
        }

        [Obsolete] //  No longer used
        public void SetEnvironmentVariables()
        {
            string steamPath = SteamPathHelper.GetSteamInstallLocation();

            if (string.IsNullOrEmpty(steamPath))
                return;

            string steamVrPath = Path.Combine(steamPath, "steamapps", "common", "SteamVR");

            if (File.Exists(Path.Combine(steamVrPath, "bin", "vrclient.dll")))
            {
                string configPath = Path.Combine(steamPath, "config");
                string logPath = Path.Combine(steamPath, "logs");

                Environment.SetEnvironmentVariable(Const.Default.VrOverrideVariable, steamVrPath, EnvironmentVariableTarget.Machine);
                Environment.SetEnvironmentVariable(Const.Default.VrConfigPathVariable, configPath, EnvironmentVariableTarget.Machine);
                Environment.SetEnvironmentVariable(Const.Default.VrLogPathVariable, logPath, EnvironmentVariableTarget.Machine);

                return;
            }

            Environment.SetEnvironmentVariable(Const.Default.VrConfigPathVariable, null, EnvironmentVariableTarget.Machine);
            Environment.SetEnvironmentVariable(Const.Default.VrLogPathVariable, null, EnvironmentVariableTarget.Machine);
            Environment.SetEnvironmentVariable(Const.Default.VrOverrideVariable, null, EnvironmentVariableTarget.Machine);
        }

        [Obsolete] //  No longer used
        public void SetOpenVrPaths()
        {
            try
            {
                string steamPath = SteamPathHelper.GetSteamInstallLocation();

                if (string.IsNullOrEmpty(steamPath))
                    return;

                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "openvr", "openvrpaths.vrpath");

                if (File.Exists(path))
                    return;

                Directory.CreateDirectory(Path.GetDirectoryName(path));

                File.WriteAllText(path, JsonConvert.SerializeObject(new OpenVrConfig(steamPath)), Encoding.ASCII);
            }
            catch { }
        }

        /// <summary>
        /// Cancelling first lets both pollers end at their next check; the runtime is shut down
        /// under the lock so no scan is mid-call, and TrackedDevices is cleared.
        /// </summary>
        public void Shutdown()
        {
            if (IsInitialized)
                Console.WriteLine();

            lock (Lock)
            {
                _cts?.Cancel();
                _cts?.Dispose();
                _cts = null;

                if (IsInitialized)
                    OpenVR.Shutdown();

                TrackedDevices = null;
            }
        }

        /// <summary>
        /// Returns at once; connecting, and the polling that follows, run on a background task.
        /// </summary>
        public void Init()
        {
            _cts = new CancellationTokenSource();

            Task.Factory.StartNew(() => InitInternal(_cts.Token), _cts.Token);
        }

        /// <summary>
        /// Retries the background connection every second until it succeeds or Shutdown cancels.
        /// Then it reads the HMD's universe and starts the device and event pollers on the same
        /// token.
        /// </summary>
        private async Task InitInternal(CancellationToken token)
        {
            EVRInitError e = EVRInitError.None;

            OpenVR.Init(ref e, EVRApplicationType.VRApplication_Background);

            while (!token.IsCancellationRequested)
            {
                if (e == EVRInitError.None)
                    break;

                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine($"[OpenVR] initialized with error {e}");

                //  Init_HmdNotFound is tried again too, as a link compatible HMD may be connected later
                OpenVR.Init(ref e, EVRApplicationType.VRApplication_Background);

                // Cancellation cuts the wait short; the exception is swallowed so the loop
                // condition ends the loop.
                try { await Task.Delay(1000, token); }
                catch (OperationCanceledException) { }
            }

            CurrentUniverseId = TrackedDeviceExtension.GetUniverseId(OpenVR.k_unTrackedDeviceIndex_Hmd);

            Task.Factory.StartNew(() => TrackedDeviceStateUpdate(PollInterval, token), token);
            Task.Factory.StartNew(() => PollEvents(PollInterval, token), token).Dispose();
        }

        /// <summary>
        /// Probes every index up to the runtime maximum and keeps only connected devices of a valid
        /// class. It returns null, not an empty list, when the runtime is down.
        /// </summary>
        private static List<TrackedDevice> GetTrackedDevices()
        {
            if (!IsInitialized)
                return null;

            var devices = new List<TrackedDevice>();

            lock (Lock)
            {
                for (uint i = 0; i < OpenVR.k_unMaxTrackedDeviceCount; i++)
                {
                    TrackedDevice res = GetTrackedDevice(i);

                    if (res != null)
                        devices.Add(res);
                }
            }

            return devices;
        }

        /// <summary>
        /// Reads class, serials, battery, charging and tracking state for one index; a disconnected
        /// device, an Invalid class, or any property read that throws gives null.
        /// </summary>
        private static TrackedDevice GetTrackedDevice(uint index)
        {
            if (!IsInitialized)
                return null;

            try
            {
                if (!OpenVR.System.IsTrackedDeviceConnected(index))
                    return null;

                ETrackedDeviceClass deviceClass = TrackedDeviceExtension.GetType(index);

                if (deviceClass == ETrackedDeviceClass.Invalid)
                    return null;
                
                return new TrackedDevice()
                {
                    Index = index,
                    Type = deviceClass,
                    SerialNumber = TrackedDeviceExtension.GetDeviceSerialNumber(index),
                    DongleSerialNumber = TrackedDeviceExtension.GetDongleSerialNumber(index),

                    BatteryValue = TrackedDeviceExtension.GetBatteryValue(index),
                    IsCharging = TrackedDeviceExtension.IsCharging(index),

                    IsTracked = TrackedDeviceExtension.IsTracked(index)
                };
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the raw absolute pose of the first connected HMD when no serial is given,
        /// otherwise of the first device with that serial. Devices that throw are skipped, and the
        /// result is null if nothing matches.
        /// </summary>
        private HmdMatrix34_t? GetDeviceTrackingPose(string serialNumber = null)
        {
            if (!IsInitialized)
                return null;

            lock (Lock)
            {
                for (uint i = 0; i < OpenVR.k_unMaxTrackedDeviceCount; i++)
                {
                    try
                    {
                        if (!OpenVR.System.IsTrackedDeviceConnected(i))
                            continue;

                        //  Get HMD pose
                        if (string.IsNullOrEmpty(serialNumber))
                        {
                            if (OpenVR.System.GetTrackedDeviceClass(i) != ETrackedDeviceClass.HMD)
                                continue;
                        }
                        else
                        {
                            if (TrackedDeviceExtension.GetDeviceSerialNumber(i) != serialNumber)
                                continue;
                        }

                        return TrackedDeviceExtension.GetDeviceAbsoluteTrackingPose(i);
                    }
                    catch { }
                }
            }

            return null;
        }

        /// <summary>
        /// Sets the raw tracking pose as both seated and standing zero, sets the play area size and
        /// perimeter, and commits them to the live config. It returns the runtime's commit result,
        /// or false on any exception.
        /// </summary>
        public static bool SetZeroPoseAndPlayArea(HmdMatrix34_t pose, Vector2? playArea = null, // x = width, y = length
            IEnumerable<Vector2> bounds = null)
        {
            try
            {
                OpenVR.Compositor.SetTrackingSpace(ETrackingUniverseOrigin.TrackingUniverseRawAndUncalibrated);

                OpenVR.ChaperoneSetup.SetWorkingSeatedZeroPoseToRawTrackingPose(ref pose);
                OpenVR.ChaperoneSetup.SetWorkingStandingZeroPoseToRawTrackingPose(ref pose);

                // The size is always set, even when explicit bounds replace the rectangle below.
                playArea = playArea ?? new Vector2(DefaultRoomSize, DefaultRoomSize);  // set 1mx1m default

                HmdVector2_t[] array;

                // With no bounds, a rectangle centered on the zero pose is built. A 2 × 3 area
                // gives half sizes 1 and 1.5, so the corners are (-1,-1.5), (-1,1.5), (1,1.5) and
                // (1,-1.5).
                if (bounds == null)
                {
                    float xHalf = playArea.Value.X / 2;
                    float yHalf = playArea.Value.Y / 2;

                    array = new[]
                    {
                        new HmdVector2_t { v0 = -xHalf, v1 = -yHalf },
                        new HmdVector2_t { v0 = -xHalf, v1 = yHalf },
                        new HmdVector2_t { v0 = xHalf, v1 = yHalf },
                        new HmdVector2_t { v0 = xHalf, v1 = -yHalf }
                    };
                }
                else
                {
                    // Given bounds are passed in order, with X into v0 and Y into v1.
                    array = bounds.Select(r => new HmdVector2_t { v0 = r.X, v1 = r.Y }).ToArray();
                }

                OpenVR.ChaperoneSetup.SetWorkingPlayAreaSize(playArea.Value.X, playArea.Value.Y);
                OpenVR.ChaperoneSetup.SetWorkingPerimeter(array);

                return OpenVR.ChaperoneSetup.CommitWorkingCopy(EChaperoneConfigFile.Live);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Averages all twelve elements of two 3×4 poses. The translation column (m3, m7, m11)
        /// becomes the point halfway between them; for example, m3 of 1.0 and 3.0 gives 2.0. The
        /// rotation part is averaged element by element and not re-normalized.
        /// </summary>
        private static HmdMatrix34_t GetMidpoint(HmdMatrix34_t p1, HmdMatrix34_t p2)
        {
            return new HmdMatrix34_t
            {
                m0 = (p1.m0 + p2.m0) / 2,
                m1 = (p1.m1 + p2.m1) / 2,
                m2 = (p1.m2 + p2.m2) / 2,
                m3 = (p1.m3 + p2.m3) / 2,

                m4 = (p1.m4 + p2.m4) / 2,
                m5 = (p1.m5 + p2.m5) / 2,
                m6 = (p1.m6 + p2.m6) / 2,
                m7 = (p1.m7 + p2.m7) / 2,

                m8 = (p1.m8 + p2.m8) / 2,
                m9 = (p1.m9 + p2.m9) / 2,
                m10 = (p1.m10 + p2.m10) / 2,
                m11 = (p1.m11 + p2.m11) / 2
            };
        }

        /// <summary>
        /// Waits first, then rescans, so the list first appears one interval after the connection;
        /// a scan that throws leaves the previous list in place.
        /// </summary>
        private async Task TrackedDeviceStateUpdate(TimeSpan period, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(period, cancellationToken);
                }
                catch (OperationCanceledException) { }

                if (cancellationToken.IsCancellationRequested)
                    continue;

                try
                {
                    TrackedDevices = GetTrackedDevices();
                }
                catch
                {
                    //  ignored
                }
            }
        }

        /// <summary>
        /// Handles at most one event per 20 ms pass, so events queue in the runtime if they arrive
        /// faster. The struct is reused and its size is passed so the runtime knows which layout
        /// the caller has.
        /// </summary>
        private async Task PollEvents(TimeSpan period, CancellationToken token)
        {
            var vrEvent = new VREvent_t();
            var size = (uint)Marshal.SizeOf<VREvent_t>();

            while (!token.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(period, token);
                }
                catch (OperationCanceledException) { }

                if (token.IsCancellationRequested)
                    continue;

                try
                {
                    //  check for events (do not throw exceptions if VREvent struct is new)
                    if (!OpenVR.System.PollNextEvent(ref vrEvent, size))
                        continue;

                    ProcessEvent(vrEvent);
                }
                catch
                {
                    //  ignored
                }
            }
        }

        /// <summary>
        /// A quit request is acknowledged before Shutdown so the runtime sees the exit. A universe
        /// change re-reads the id from the reporting device unless the index is the invalid value.
        /// </summary>
        private void ProcessEvent(VREvent_t vrEvent)
        {
            switch ((EVREventType)vrEvent.eventType)
            {
                case EVREventType.VREvent_Quit:

                    OpenVR.System?.AcknowledgeQuit_Exiting();
                    Shutdown();
                    break;

                case EVREventType.VREvent_ChaperoneUniverseHasChanged:

                    if (vrEvent.trackedDeviceIndex != uint.MaxValue)
                        CurrentUniverseId = TrackedDeviceExtension.GetUniverseId(vrEvent.trackedDeviceIndex);

                    break;
            }
        }

        /// <summary>
        /// The runtime counts as up whenever OpenVR.System is set; every runtime call in this class
        /// checks it first.
        /// </summary>
        private static bool IsInitialized => !(OpenVR.System is null);

        /// <summary>
        /// Null only when resolving the path or reading the time throws.
        /// </summary>
        private static DateTime? GetLighthouseDbLastModified()
        {
            try { return File.GetLastWriteTimeUtc(OpenVrPathHelper.GetLighthouseDbPath()); }
            catch { return null; }
        }

        private static DateTime? GetChaperoneLastModified()
        {
            try { return File.GetLastWriteTimeUtc(OpenVrPathHelper.GetChaperoneInfoPath()); }
            catch { return null; }
        }

        /// <summary>
        /// Uses the type's default comparer and returns the second value on a tie.
        /// </summary>
        private static T Max<T>(T first, T second)
        {
            return Comparer<T>.Default.Compare(first, second) > 0 ? first : second;
        }
    }

    /// <summary>
    /// Converts managed strings for native calls that expect UTF-8 pointers.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Static and reused by every call; it only grows, to fit the longest string seen plus its
        /// terminator.
        /// </summary>
        private static byte[] buffer = new byte[1024];

        /// <summary>
        /// Returns a zero pointer for null. Otherwise the caller owns the AllocHGlobal block and
        /// must free it with Marshal.FreeHGlobal. For example, "héllo" is 6 UTF-8 bytes, so 7 are
        /// copied.
        /// </summary>
        public static IntPtr ToUtf8(string managedString)
        {
            if (managedString == null)
                return IntPtr.Zero;

            int byteCount = System.Text.Encoding.UTF8.GetByteCount(managedString) + 1;

            if (buffer.Length < byteCount)
                buffer = new Byte[byteCount];

            int count = System.Text.Encoding.UTF8.GetBytes(managedString, 0, managedString.Length, buffer, 0);
            // Adds the NUL terminator; the +1 in byteCount leaves room for it.
            buffer[count] = 0;

            IntPtr nativeUtf8 = Marshal.AllocHGlobal(count + 1);
            Marshal.Copy(buffer, 0, nativeUtf8, count + 1);

            return nativeUtf8;
        }
    }
}
