/*
 * Round-trip tests for the Valve.VR helpers. Chaperone JSON is read and written through
 * ChaperoneInfoHelper, and lighthousedb.json goes through LighthouseDbHelper under a temporary
 * VR_CONFIG_PATH. HmdMatrix34Helper's conversions are checked against System.Numerics quaternions,
 * and Utils.ToUtf8's native buffer is checked byte by byte.
 */
using System.Numerics;
using System.Runtime.InteropServices;
using Valve.VR;
using Valve.VR.Extensions;
using Valve.VR.Model;

namespace Tests;

/// <summary>
/// The chaperone file's JSON with its converters, pose maths and Utils.ToUtf8.
/// </summary>
public class FormatTests
{
    /// <summary>
    /// One universe whose universeID is ulong.MaxValue written as a decimal string, the largest
    /// value the converter must accept.
    /// </summary>
    private const string Chaperone =
        """{"jsonid":"chaperone_info","universes":[{"time":"Mon Dec 14 17:00:00 2026","universeID":"18446744073709551615"}],"version":5}""";

    [Fact]
    public void ReadsAndWritesTheChaperoneFile()
    {
        var info = ChaperoneInfoHelper.FromJson(Chaperone);

        var universe = info.Universes.Single();
        Assert.Equal(new DateTime(2026, 12, 14, 17, 0, 0), universe.Time);
        Assert.Equal(ulong.MaxValue, universe.UniverseId);
        // Writing adds null collision_bounds and play_area keys that reading left unset, so the
        // output differs from the input text.
        Assert.Equal(
            """{"jsonid":"chaperone_info","universes":[{"collision_bounds":null,"play_area":null,"time":"Mon Dec 14 17:00:00 2026","universeID":"18446744073709551615"}],"version":5}""",
            info.ToJson());
    }

    /// <summary>
    /// Each pair swaps a valid value for one that must be refused: an ISO timestamp, a weekday that
    /// does not fit the date, a negative id, and one past ulong.MaxValue.
    /// </summary>
    [Theory]
    [InlineData("\"time\":\"Mon Dec 14 17:00:00 2026\"", "\"time\":\"2026-12-14T17:00:00Z\"")]
    [InlineData("\"time\":\"Mon Dec 14 17:00:00 2026\"", "\"time\":\"Tue Dec 14 17:00:00 2026\"")]
    [InlineData("\"universeID\":\"18446744073709551615\"", "\"universeID\":\"-1\"")]
    [InlineData("\"universeID\":\"18446744073709551615\"", "\"universeID\":\"18446744073709551616\"")]
    public void ConvertersRefuseWhatTheFileCannotHold(string value, string refused)
    {
        Assert.ThrowsAny<Exception>(() => ChaperoneInfoHelper.FromJson(Chaperone.Replace(value, refused)));
    }

    [Fact]
    public void DeviceClassConverterTakesOnlyTheFilesNames()
    {
        // The variable points OpenVrPathHelper's config folder at a fresh temporary folder, so the
        // path below is known without Steam.
        var config = Directory.CreateTempSubdirectory("openvr").FullName;
        Environment.SetEnvironmentVariable("VR_CONFIG_PATH", config);
        var path = Path.Combine(config, "lighthouse", "lighthousedb.json");

        new LighthouseDb { Objects = new() { new DeviceObject { DeviceClass = DeviceClass.Hmd, SerialNumber = "LHR-1" } } }.ToConfigFile();
        // The converter writes class names in lower case.
        Assert.Contains("{\"deviceClass\":\"hmd\",\"serialNumber\":\"LHR-1\"}", File.ReadAllText(path));
        Assert.Equal(DeviceClass.Hmd, LighthouseDbHelper.FromConfigFile().Objects.Single().DeviceClass);

        // Case matters: 'HMD' makes the read fail, which FromConfigFile reports as null, while a
        // value outside the enum throws on write.
        File.WriteAllText(path, File.ReadAllText(path).Replace("\"hmd\"", "\"HMD\""));
        Assert.Null(LighthouseDbHelper.FromConfigFile());
        Assert.ThrowsAny<Exception>(() => new LighthouseDb { Objects = new() { new DeviceObject { DeviceClass = (DeviceClass)7 } } }.ToConfigFile());
    }

    [Fact]
    public void ConvertsBetweenMatricesAndQuaternions()
    {
        // The translation column is set after the conversion, so the checks below can tell
        // rotation from translation.
        var rotation = Quaternion.Normalize(new Quaternion(0.1f, 0.7f, 0.2f, 0.6f));
        var matrix = HmdMatrix34Helper.QuatToHmdMatrix(rotation);
        matrix.m3 = 1;
        matrix.m7 = 2;
        matrix.m11 = 3;

        // q and -q are the same rotation, so the test compares the absolute dot product with 1
        // instead of the components.
        Assert.Equal(1, Math.Abs(Quaternion.Dot(rotation, HmdMatrix34Helper.HmdMatrixToQuat(matrix))), 5);
        // ToArray yields rows, and row 1 is m4, m5, m6 followed by the y translation.
        Assert.Equal(new[] { matrix.m4, matrix.m5, matrix.m6, 2f }, matrix.ToArray()[1]);
        Assert.Equal(matrix, matrix.ToArray().ToMatrix());

        // RotateZeroPose is expected to keep the translation and to right-multiply the rotation by
        // yaw -π/2 and pitch -π.
        var zero = HmdMatrix34Helper.RotateZeroPose(matrix);
        Assert.Equal((1f, 2f, 3f), (zero.m3, zero.m7, zero.m11));
        var expected = HmdMatrix34Helper.HmdMatrixToQuat(matrix) * Quaternion.CreateFromYawPitchRoll(-MathF.PI / 2, -MathF.PI, 0);
        Assert.Equal(1, Math.Abs(Quaternion.Dot(Quaternion.Normalize(expected), HmdMatrix34Helper.HmdMatrixToQuat(zero))), 5);
    }

    [Fact]
    public void RotatorAndAngles()
    {
        var halfSqrt2 = MathF.Sqrt(0.5f);
        // The components follow RotatorStr's order of Pitch, Yaw, Roll. A 90° turn about z reads
        // as yaw 90, and ±90° about y reads as pitch ∓90.
        Assert.Equal(new Vector3(0, 90, 0), HmdMatrix34Helper.Rotator(new Quaternion(0, 0, halfSqrt2, halfSqrt2)), new Vector3Comparer());
        Assert.Equal(new Vector3(-90, 0, 0), HmdMatrix34Helper.Rotator(new Quaternion(0, halfSqrt2, 0, halfSqrt2)), new Vector3Comparer());
        Assert.Equal(new Vector3(90, 0, 0), HmdMatrix34Helper.Rotator(new Quaternion(0, -halfSqrt2, 0, halfSqrt2)), new Vector3Comparer());

        // ClampAxis wraps into [0, 360), so -30 becomes 330 and 725 becomes 5. NormalizeAxis wraps
        // into (-180, 180], so 190 becomes -170 and 180 stays 180.
        Assert.Equal((330f, 5f), (HmdMatrix34Helper.ClampAxis(-30), HmdMatrix34Helper.ClampAxis(725)));
        Assert.Equal((-170f, 180f), (HmdMatrix34Helper.NormalizeAxis(190), HmdMatrix34Helper.NormalizeAxis(180)));
        Assert.Equal(180f, HmdMatrix34Helper.ToDegrees(MathF.PI), 3);
        Assert.Equal(MathF.PI / 2, HmdMatrix34Helper.ToRadians(90f), 5);
        Assert.Equal(new Vector3(MathF.PI, 0, 1), HmdMatrix34Helper.ToRadians(HmdMatrix34Helper.ToDegrees(new Vector3(MathF.PI, 0, 1))), new Vector3Comparer());
        Assert.Equal("<Pitch:1 Yaw:2 Roll:3>", HmdMatrix34Helper.RotatorStr(new Vector3(1, 2, 3)));
    }

    [Fact]
    public void CopiesAStringAsZeroEndedUtf8()
    {
        // 'ë' takes two UTF-8 bytes, so five bytes cover Z, o, that pair and the ending zero. The
        // caller frees the buffer with FreeHGlobal, as here.
        var native = Utils.ToUtf8("Zoë");
        var bytes = new byte[5];
        Marshal.Copy(native, bytes, 0, 5);
        Marshal.FreeHGlobal(native);

        Assert.Equal(new byte[] { (byte)'Z', (byte)'o', 0xC3, 0xAB, 0 }, bytes);
        Assert.Equal(IntPtr.Zero, Utils.ToUtf8(null));
    }

    private class Vector3Comparer : IEqualityComparer<Vector3>
    {
        /// <summary>
        /// The 1e-3 tolerance absorbs float error from the trigonometry, and the constant hash code
        /// keeps near-equal vectors comparable.
        /// </summary>
        public bool Equals(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < 1e-3f;
        public int GetHashCode(Vector3 v) => 0;
    }
}
