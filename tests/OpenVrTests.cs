/*
 * Exercises OpenVrApi against a simulated runtime. The constructor points OpenVR's config and
 * override paths at a fresh temporary folder and points the simulated device list at devices.json
 * beside the test binaries. Tests either write lighthouse and chaperone files there or call Start,
 * which runs Init and then polls until TrackedDevices appears. Many tests change SimulatedRuntime
 * state, such as Devices or queued events, and poll again until the API reflects the change.
 * Dispose shuts the API down after each test.
 */
using System.Numerics;
using Valve.VR;
using Valve.VR.Extensions;
using Valve.VR.Model;

namespace Tests;

/// <summary>
/// OpenVrApi with the OpenVR stand-in reading stubs/devices.json, and OpenVR's
/// config folder pointed at a temporary folder.
/// </summary>
public class OpenVrTests : IDisposable
{
    /// <summary>
    /// Lighthouse database that WriteFiles saves. It holds one base station, a controller and a
    /// generic tracker as known objects, and two universes. Revision 7 is checked after a write to
    /// show that it is kept.
    /// </summary>
    private const string LighthouseJson = """
        {"base_stations":[{"config":{"baseCalibration":[0.5],"modelId":1,"ootxVersion":6,"serialNumber":3000},
          "dynamic_states":[{"first_id":1,"last_id":2,"time_last_seen":"1700000000"}]}],
         "known_objects":[{"deviceClass":"controller","serialNumber":"LHR-CTRL0001"},{"deviceClass":"generic_tracker","serialNumber":"LHR-TRK00001"}],
         "known_universes":[{"id":"1546471392","tilt_to_pose_method":1,"lastChaperoneCommit":"1700000001"},{"id":"42","tilt_to_pose_method":1}],
         "revision":7}
        """;

    /// <summary>
    /// Chaperone file with a single universe whose id matches the first lighthouse universe, so
    /// universe 42 has no chaperone entry.
    /// MultiverseNeedsTheLighthouseFileAndOneChaperonePerUniverse splices duplicate 42 entries into
    /// this text.
    /// </summary>
    private const string ChaperoneJson = """
        {"jsonid":"chaperone_info","universes":[{"play_area":[2,3],"standing":{"translation":[0,0,0],"yaw":90},
          "time":"Mon Dec 14 17:00:00 2026","universeID":"1546471392"}],"version":5}
        """;

    /// <summary>
    /// Each test instance gets its own temporary folder, so files written by one test are not seen
    /// by the next.
    /// </summary>
    private readonly string _config = Directory.CreateTempSubdirectory("openvr").FullName;
    private readonly OpenVrApi _api;

    public OpenVrTests()
    {
        // Both variables name the same folder, so the config files the API reads and writes land
        // in _config. Environment variables are process-wide, which is one reason test
        // parallelization is disabled.
        Environment.SetEnvironmentVariable("VR_CONFIG_PATH", _config);
        Environment.SetEnvironmentVariable("VR_OVERRIDE", _config);
        // The simulated runtime loads its device list from the file named by this variable.
        // WaitsWithoutDevicesUntilAnHmdIsFound points it elsewhere before calling Init.
        Environment.SetEnvironmentVariable(SimulatedRuntime.DevicesFileVariable, Path.Combine(AppContext.BaseDirectory, "devices.json"));
        _api = new OpenVrApi();
    }

    /// <summary>
    /// Shutdown after every test, so the next test's Init starts from a stopped API.
    /// </summary>
    public void Dispose() => _api.Shutdown();

    private string LighthousePath => Path.Combine(_config, "lighthouse", "lighthousedb.json");
    private string ChaperonePath => Path.Combine(_config, "chaperone_info.vrchap");

    private void WriteFiles(string chaperoneJson = ChaperoneJson)
    {
        // The lighthouse file sits in a subfolder that the new temporary folder does not have yet.
        Directory.CreateDirectory(Path.GetDirectoryName(LighthousePath));
        File.WriteAllText(LighthousePath, LighthouseJson);
        File.WriteAllText(ChaperonePath, chaperoneJson);
    }

    private void Start()
    {
        _api.Init();
        // Init returns before any devices are known, so a non-null TrackedDevices is the sign that
        // the runtime has been connected and read.
        Until(() => _api.TrackedDevices != null);
    }

    /// <summary>
    /// Checks the condition every 10 ms and fails the test once five seconds pass without it
    /// holding.
    /// </summary>
    internal static void Until(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(5);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out");
            Thread.Sleep(10);
        }
    }

    [Fact]
    public void TracksDevicesAndTheUniverseUntilQuit()
    {
        Start();

        // Devices are listed in index order, each shown as its class followed by its serial.
        Assert.Equal(new[] { "HMD LHR-HMD00001", "Controller LHR-CTRL0001", "Controller LHR-CTRL0002", "GenericTracker LHR-TRK00001" },
            _api.TrackedDevices.Select(d => d.ToString()));
        var tracker = _api.TrackedDevices[3];
        // The tuple compares index, battery value 0.3, charging, tracking and dongle serial for
        // the tracker in one assertion.
        Assert.Equal((3u, 0.3f, false, false, "DNG-0003"), (tracker.Index, tracker.BatteryValue, tracker.IsCharging, tracker.IsTracked, tracker.DongleSerialNumber));
        // For the HMD, the battery value comes back null rather than zero.
        Assert.Null(_api.TrackedDevices[0].BatteryValue);
        Assert.Equal(1546471392ul, _api.CurrentUniverseId);

        // The universe is changed in the runtime and then announced by event. The test polls
        // because the API picks up the event asynchronously.
        SimulatedRuntime.Devices[0].UniverseId = 77;
        SimulatedRuntime.QueueEvent(EVREventType.VREvent_ChaperoneUniverseHasChanged, 0);
        Until(() => _api.CurrentUniverseId == 77);

        SimulatedRuntime.QueueEvent(EVREventType.VREvent_Quit, 0);
        // Quit has to clear both the global OpenVR.System and the device list, and the runtime
        // records that the quit was acknowledged.
        Until(() => OpenVR.System == null && _api.TrackedDevices == null);
        Assert.True(SimulatedRuntime.QuitAcknowledged);
    }

    [Fact]
    public void WaitsWithoutDevicesUntilAnHmdIsFound()
    {
        var devices = Path.Combine(_config, "devices.json");
        // This device list has a controller but no HMD.
        File.WriteAllText(devices, """[{"class":"Controller","serial":"C1","tracked":true,"pose":[[1,0,0,0],[0,1,0,0],[0,0,1,0]]}]""");
        Environment.SetEnvironmentVariable(SimulatedRuntime.DevicesFileVariable, devices);

        _api.Init();
        // Gives the API time to read the file; the following asserts show that it stayed
        // disconnected.
        Thread.Sleep(300);

        Assert.Null(OpenVR.System);
        Assert.Null(_api.TrackedDevices);
        Assert.Null(_api.CurrentUniverseId);
        // A null serial asks for the HMD's pose, which is null while no HMD exists.
        Assert.Null(_api.GetDevicePose(null));

        // Overwriting the file with the full device list, which includes an HMD, lets the waiting
        // API connect without another Init.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "devices.json"), devices, true);
        Until(() => _api.TrackedDevices != null);
        Assert.Equal(1546471392ul, _api.CurrentUniverseId);
    }

    [Fact]
    public void ReadsTheSavedMultiverse()
    {
        WriteFiles();
        // The two files get different write times, and GetMultiverseLastUpdate is expected to
        // return the lighthouse file's later one.
        File.SetLastWriteTimeUtc(LighthousePath, new DateTime(2026, 3, 1, 0, 0, 0, DateTimeKind.Utc));
        File.SetLastWriteTimeUtc(ChaperonePath, new DateTime(2026, 2, 1, 0, 0, 0, DateTimeKind.Utc));

        var multiverse = _api.GetMultiverseData();

        Assert.Equal(3000ul, multiverse.BaseStationCollection.Single().Config.SerialNumber);
        // Universes follow the lighthouse order. Universe 42 has no chaperone entry, so its
        // ChaperoneUniverse is null.
        Assert.Equal(new ulong[] { 1546471392, 42 }, multiverse.UniverseCollection.Select(u => u.LighthouseUniverse.Id));
        Assert.Equal(new[] { 2f, 3f }, multiverse.UniverseCollection[0].ChaperoneUniverse.PlayArea);
        Assert.Null(multiverse.UniverseCollection[1].ChaperoneUniverse);
        Assert.Equal(1700000000ul, _api.GetBaseStations().Single().DynamicStates.Single().TimeLastSeen);
        // DateTime equality ignores Kind, so this unspecified-kind value matches the UTC write
        // time.
        Assert.Equal(new DateTime(2026, 3, 1), _api.GetMultiverseLastUpdate());
    }

    [Fact]
    public void MultiverseNeedsTheLighthouseFileAndOneChaperonePerUniverse()
    {
        // Two chaperone entries for universe 42 make the per-universe match ambiguous, and reading
        // throws.
        WriteFiles(ChaperoneJson.Replace("\"universes\":[{", "\"universes\":[{\"universeID\":\"42\"},{\"universeID\":\"42\"},{"));
        Assert.Throws<InvalidOperationException>(() => _api.GetMultiverseData());

        // Without the lighthouse file, both readers return null rather than throwing, even though
        // the chaperone file is still there.
        File.Delete(LighthousePath);
        Assert.Null(_api.GetMultiverseData());
        Assert.Null(_api.GetBaseStations());
    }

    [Fact]
    public void GetsTheCurrentUniverse()
    {
        WriteFiles();
        // Before Start there is no current universe id, so nothing is returned even though both
        // files exist.
        Assert.Null(_api.GetCurrentUniverse());
        Start();

        var universe = _api.GetCurrentUniverse();

        Assert.Equal(1546471392ul, universe.LighthouseUniverse.Id);
        Assert.Equal(90f, universe.ChaperoneUniverse.Standing.Yaw);
    }

    [Fact]
    public void WritesTheMultiverseKeepingObjectsAndRevision()
    {
        WriteFiles();
        Start();
        var multiverse = _api.GetMultiverseData();
        // Drops the first universe and gives universe 42 a new chaperone entry, so the write has
        // to replace the universe lists in both files.
        multiverse.UniverseCollection.RemoveAt(0);
        multiverse.UniverseCollection[0].ChaperoneUniverse = new ChaperoneUniverse(42) { PlayArea = new[] { 4f, 5f } };

        Assert.True(_api.SetMultiverseData(multiverse));

        // The file is read back through the helpers: known objects and the revision must survive
        // the write, and device classes must still be stored as "generic_tracker"-style strings.
        var lighthouse = LighthouseDbHelper.FromConfigFile();
        Assert.Equal(42ul, lighthouse.Universes.Single().Id);
        Assert.Equal(7ul, lighthouse.Revision);
        Assert.Equal(new[] { DeviceClass.Controller, DeviceClass.GenericTracker }, lighthouse.Objects.Select(o => o.DeviceClass));
        Assert.Contains("\"deviceClass\":\"generic_tracker\"", File.ReadAllText(LighthousePath));
        Assert.Equal(new[] { 4f, 5f }, ChaperoneInfoHelper.FromConfigFile().Universes.Single().PlayArea);
        // The successful write triggers one live reload in the runtime.
        Assert.Equal(1, SimulatedRuntime.LiveReloads);

        // A null multiverse is refused with false.
        Assert.False(_api.SetMultiverseData(null));
    }

    [Fact]
    public void ResetsTheMultiverse()
    {
        WriteFiles();

        Assert.True(_api.ResetMultiverse());

        Assert.False(File.Exists(LighthousePath));
        Assert.False(File.Exists(ChaperonePath));
        Assert.Null(_api.GetMultiverseData());
    }

    [Fact]
    public void GetsADevicePoseBySerialOrTheHmds()
    {
        Start();

        // m3, m7 and m11 are the translation column of the 3x4 pose matrix. A null serial selects
        // the HMD, and an unknown serial gives null.
        Assert.Equal(-0.4f, _api.GetDevicePose("LHR-CTRL0002").Value.m3);
        Assert.Equal(1.7f, _api.GetDevicePose(null).Value.m7);
        Assert.Null(_api.GetDevicePose("LHR-NONE"));
    }

    [Fact]
    public void ZeroesThePoseBetweenTheControllers()
    {
        Start();

        // Besides the returned translation, the test checks that the runtime received the same
        // pose as both zero poses, switched to raw tracking space, and got a unit-square perimeter
        // centred on the origin.
        var pose = _api.SetZeroPoseAndPlayAreaWithControllers().Value;

        Assert.Equal((-0.1f, 1f, -0.3f), (pose.m3, pose.m7, pose.m11));
        var live = SimulatedRuntime.LiveChaperone;
        Assert.Equal(pose, live.StandingZeroPose);
        Assert.Equal(pose, live.SeatedZeroPose);
        Assert.Equal(ETrackingUniverseOrigin.TrackingUniverseRawAndUncalibrated, SimulatedRuntime.TrackingSpace);
        Assert.Equal(new[] { (-0.5f, -0.5f), (-0.5f, 0.5f), (0.5f, 0.5f), (0.5f, -0.5f) }, live.Perimeter.Select(p => (p.v0, p.v1)));
    }

    [Fact]
    public void PlayAreaRulesAndExactlyTwoControllers()
    {
        Start();

        // A 2 by 3 size gives a rectangle with half-extents 1 and 1.5 around the origin, with the
        // corners in the order listed.
        Assert.True(OpenVrApi.SetZeroPoseAndPlayArea(new HmdMatrix34_t(), new Vector2(2, 3)));
        Assert.Equal(new[] { (-1f, -1.5f), (-1f, 1.5f), (1f, 1.5f), (1f, -1.5f) }, SimulatedRuntime.LiveChaperone.Perimeter.Select(p => (p.v0, p.v1)));

        // With a null size and explicit points, the points become the perimeter unchanged, and the
        // reported play area size is 1 by 1.
        Assert.True(OpenVrApi.SetZeroPoseAndPlayArea(new HmdMatrix34_t(), null, new[] { new Vector2(0, 0), new Vector2(1, 2) }));
        Assert.Equal(new[] { (0f, 0f), (1f, 2f) }, SimulatedRuntime.LiveChaperone.Perimeter.Select(p => (p.v0, p.v1)));
        Assert.Equal((1f, 1f), (SimulatedRuntime.LiveChaperone.PlayAreaSize.v0, SimulatedRuntime.LiveChaperone.PlayAreaSize.v1));

        // Turning the second controller into a tracker leaves only one controller, and zeroing
        // with controllers then returns null.
        SimulatedRuntime.Devices[2].Class = ETrackedDeviceClass.GenericTracker;
        Until(() => _api.TrackedDevices.Count(d => d.Type == ETrackedDeviceClass.Controller) == 1);
        Assert.Null(_api.SetZeroPoseAndPlayAreaWithControllers());
    }

    [Fact]
    public void VibratesADeviceForHalfASecond()
    {
        Start();

        // The unknown serial produces no pulses; the known controller should produce exactly 25
        // equal pulses.
        _api.TriggerHaptic("LHR-NONE");
        _api.TriggerHaptic("LHR-CTRL0001");
        Until(() => SimulatedRuntime.HapticPulses.Count >= 25);
        // The extra wait would catch any pulse beyond the 25th, so the count has to stay exact.
        Thread.Sleep(100);

        Assert.Equal(Enumerable.Repeat(new HapticPulse(1, 0, 3000), 25), SimulatedRuntime.HapticPulses);
    }

    [Fact]
    public void ShowsAndHidesTheGrid()
    {
        Start();

        // Enabling and disabling write gridColor values that differ only in their first byte pair.
        Assert.True(_api.EnableGrid());
        Assert.Equal("#FF000000", SimulatedRuntime.Settings["steamvr/gridColor"]);
        Assert.True(_api.DisableGrid());
        Assert.Equal("#00000000", SimulatedRuntime.Settings["steamvr/gridColor"]);
    }

    [Fact]
    public void BacksUpAndRestoresTheLighthouseFile()
    {
        WriteFiles();
        // The backup goes into a subfolder that does not exist yet.
        var backup = Path.Combine(_config, "backup", "lighthousedb.json");

        _api.BackupLighthouseDb(backup);
        File.Delete(LighthousePath);
        _api.RestoreLighthouseDb(backup);

        // The restored file must match the original text exactly.
        Assert.Equal(LighthouseJson, File.ReadAllText(LighthousePath));
    }
}
