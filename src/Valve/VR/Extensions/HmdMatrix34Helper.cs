namespace Valve.VR.Extensions
{
    using System;
    using System.Numerics;

    /// <summary>
    /// HmdMatrix34_t is treated as 3 rows by 4 columns: rotation in the left 3x3, translation in
    /// m3, m7 and m11.
    /// </summary>
    public static class HmdMatrix34Helper
    {
        /// <summary>
        /// Row-major: each inner array is one row, e.g. identity gives
        /// [[1,0,0,0],[0,1,0,0],[0,0,1,0]].
        /// </summary>
        public static float[][] ToArray(this HmdMatrix34_t matrix) => new[]
        {
            new[] {matrix.m0, matrix.m1, matrix.m2, matrix.m3},
            new[] {matrix.m4, matrix.m5, matrix.m6, matrix.m7},
            new[] {matrix.m8, matrix.m9, matrix.m10, matrix.m11}
        };

        /// <summary>
        /// Needs at least 3 rows of 4 values. Shorter arrays throw IndexOutOfRangeException, a null
        /// throws, and extra entries are ignored.
        /// </summary>
        public static HmdMatrix34_t ToMatrix(this float[][] array)
        {
            HmdMatrix34_t hmdMatrix34 = new HmdMatrix34_t();
            hmdMatrix34.m0 = array[0][0];
            hmdMatrix34.m1 = array[0][1];
            hmdMatrix34.m2 = array[0][2];
            hmdMatrix34.m3 = array[0][3];
            hmdMatrix34.m4 = array[1][0];
            hmdMatrix34.m5 = array[1][1];
            hmdMatrix34.m6 = array[1][2];
            hmdMatrix34.m7 = array[1][3];
            hmdMatrix34.m8 = array[2][0];
            hmdMatrix34.m9 = array[2][1];
            hmdMatrix34.m10 = array[2][2];
            hmdMatrix34.m11 = array[2][3];

            return hmdMatrix34;
        }

        /// <summary>
        /// Rotate to zero pose, in place of an older function which did the exact same operation:
        /// https://github.com/ValveSoftware/openvr/blob/1.5.17/samples/bin/lighthousedb_helpers.py#L14
        /// </summary>
        /// <param name="tm"></param>
        /// <returns></returns>
        public static HmdMatrix34_t RotateZeroPose(HmdMatrix34_t tm)
        {
            Quaternion qhmd = HmdMatrixToQuat(tm);

            // Arguments are in radians, in the order yaw about Y, pitch about X, roll about Z:
            // here -90° yaw and -180° pitch.
            Quaternion rot_pi_2 = Quaternion.CreateFromYawPitchRoll(
                ToRadians(-90f),
                ToRadians(-180f),
                ToRadians(0f)
            );

            // Operand order matters for quaternion products; swapping them gives a different
            // rotation.
            HmdMatrix34_t rot_mat = QuatToHmdMatrix(qhmd * rot_pi_2);
            // QuatToHmdMatrix zeroes the translation, so the original position is copied back and
            // only the rotation changes.
            rot_mat.m3 = tm.m3;
            rot_mat.m7 = tm.m7;
            rot_mat.m11 = tm.m11;
            return rot_mat;
        }

        /// <summary>
        /// Using the SteamVR sample project named "helper_functions.py":
        /// https://github.com/ValveSoftware/openvr/blob/1.5.17/samples/bin/lighthousedb_helpers.py#L45
        /// </summary>
        /// <param name="q"></param>
        /// <returns></returns>
        public static HmdMatrix34_t QuatToHmdMatrix(Quaternion q)
        {
            // Undoes the component remap in HmdMatrixToQuat, e.g. (-3,1,2,-4) becomes (1,2,3,4)
            // again, so the two methods must change together.
            Quaternion qNormalized = Quaternion.Normalize(new Quaternion(q.Y, q.Z, -q.X, -q.W));
            Matrix4x4 rotationMatrix = Matrix4x4.CreateFromQuaternion(qNormalized); 

            // m1 reads M21 and so on, transposing back to match how HmdMatrixToQuat loads the
            // matrix.
            HmdMatrix34_t hmdMatrix34;
            hmdMatrix34.m0 = rotationMatrix.M11;
            hmdMatrix34.m1 = rotationMatrix.M21;
            hmdMatrix34.m2 = rotationMatrix.M31;
            hmdMatrix34.m3 = 0;
            hmdMatrix34.m4 = rotationMatrix.M12;
            hmdMatrix34.m5 = rotationMatrix.M22;
            hmdMatrix34.m6 = rotationMatrix.M32;
            hmdMatrix34.m7 = 0;
            hmdMatrix34.m8 = rotationMatrix.M13;
            hmdMatrix34.m9 = rotationMatrix.M23;
            hmdMatrix34.m10 = rotationMatrix.M33;
            hmdMatrix34.m11 = 0;

            return hmdMatrix34;
        }

        /// <summary>
        /// Using the SteamVR sample project named "helper_functions.py":
        /// https://github.com/ValveSoftware/openvr/blob/1.5.17/samples/bin/lighthousedb_helpers.py#L45
        ///
        /// Note: Conversion from represents flipping axes and not a space transformation.
        ///  Confusing:
        /// https://stackoverflow.com/a/39474285
        ///
        /// maybe: https://answers.unity.com/questions/1217297/how-does-unity-convert-between-left-and-right-hand.html
        /// ^ "the projection matrix handles the LH/RH conversion. Remember, one is a converting from world space to Clip space and the other is a space-change in 3D space"
        ///
        /// https://answers.unity.com/questions/541140/how-to-convert-quaternion-value-into-euler-angles.html
        ///  In order to handle the switch between Unity's coordinate system and the coord system the JSON was written in,
        ///  we have to switch around some values, make some negative, reverse some (eg. x to z) ect.
        /// </summary>
        public static Quaternion HmdMatrixToQuat(HmdMatrix34_t tm)
        {
            // Starts from Identity so M14, M24 and M34 stay 0 and M44 stays 1. Rows of tm become
            // columns here, and only the upper 3x3 part decides the quaternion, so the translation
            // in M41..M43 has no effect on it.
            var matrix4X4 = Matrix4x4.Identity;
            matrix4X4.M11 = tm.m0; // Column 1
            matrix4X4.M12 = tm.m4;
            matrix4X4.M13 = tm.m8;
            matrix4X4.M41 = tm.m3; // Column 4

            matrix4X4.M21 = tm.m1; // Column 2
            matrix4X4.M22 = tm.m5;
            matrix4X4.M23 = tm.m9;
            matrix4X4.M42 = tm.m7;

            matrix4X4.M31 = tm.m2; // Column 3
            matrix4X4.M32 = tm.m6;
            matrix4X4.M33 = tm.m10;
            matrix4X4.M43 = tm.m11; 

            // Assumes an orthonormal 3x3; a scaled matrix gives a wrong rotation, which the
            // Normalize below fixes only in length.
            Quaternion q = Quaternion.CreateFromRotationMatrix(matrix4X4);

            // Remaps (x,y,z,w) to (-z,x,y,-w), e.g. (1,2,3,4) becomes (-3,1,2,-4). QuatToHmdMatrix
            // applies the exact inverse.
            return Quaternion.Normalize(new Quaternion(-q.Z, q.X, q.Y, -q.W));
        }

        /// <summary>
        /// Using the SteamVR sample project named "helper_functions.py":
        /// https://github.com/ValveSoftware/openvr/blob/1.5.17/samples/bin/lighthousedb_helpers.py#L130
        /// </summary>
        public static Vector3 Rotator(Quaternion q)
        {
            // Returns degrees: X is pitch, Y is yaw, Z is roll. SingularityTest is half the sine
            // of pitch, so ±0.4999995 means about ±89.92°, where yaw and roll can no longer be
            // separated.
            float SingularityTest = q.Z * q.X - q.W * q.Y;
            float YawY = 2f * (q.W * q.Z + q.X * q.Y);
            float YawX = (1f - 2f * (q.Y * q.Y + q.Z * q.Z));

            Vector3 rotator;

            // reference 
            // http://en.wikipedia.org/wiki/Conversion_between_quaternions_and_Euler_angles
            // http://www.euclideanspace.com/maths/geometry/rotations/conversions/quaternionToEuler/

            // this value was found from experience, the above websites recommend different values
            // but that isn't the case for us, so I went through different testing, and finally found the case 
            // where both of world lives happily. 
            if (SingularityTest < -0.4999995f)
            {
                // singularity at north pole
                rotator.X = -90; // pitch
                // Pitch is pinned, and roll is derived from yaw and atan2(X, W), then folded into
                // (-180,180]. 57.295776 is 180/π, so atan2 = π/2 gives 90.
                rotator.Y = (float) Math.Atan2(YawY, YawX) * 57.295776f; // yaw
                rotator.Z = NormalizeAxis(-rotator.Y - 2f * (float) Math.Atan2(q.X, q.W) * 57.295776f); // roll
            }
            else if (SingularityTest > 0.4999995f)
            {
                // singularity at south pole
                rotator.X = 90; // pitch
                rotator.Y = (float) Math.Atan2(YawY, YawX) * 57.295776f; // yaw
                rotator.Z = NormalizeAxis(rotator.Y - 2f * (float) Math.Atan2(q.X, q.W) * 57.295776f); // roll
            }
            else
            {
                // In this branch |SingularityTest| ≤ 0.4999995, so the Asin argument stays within
                // ±0.999999 and never yields NaN.
                rotator.X = (float) Math.Asin(2f * SingularityTest) * 57.295776f; // pitch
                rotator.Y = (float) Math.Atan2(YawY, YawX) * 57.295776f; // yaw
                rotator.Z =
                    (float) Math.Atan2(-2f * (q.W * q.X + q.Y * q.Z), (1f - 2f * (q.X * q.X + q.Y * q.Y))) *
                    57.295776f; // roll
            }

            return rotator;
        }

        /// <summary>
        /// Using the SteamVR sample project named "helper_functions.py":
        /// https://github.com/ValveSoftware/openvr/blob/1.5.17/samples/bin/lighthousedb_helpers.py#L130
        /// </summary>
        public static float ClampAxis(float Angle)
        {
            // returns Angle in the range (-360,360)
            Angle = Angle % 360f;

            // C# % keeps the dividend's sign, e.g. -30 % 360 = -30, then adding 360 gives 330.
            if (Angle < 0f)
            {
                // shift to [0,360) range
                Angle += 360f;
            }

            return Angle;
        }

        /// <summary>
        /// Using the SteamVR sample project named "helper_functions.py":
        /// https://github.com/ValveSoftware/openvr/blob/1.5.17/samples/bin/lighthousedb_helpers.py#L130
        /// </summary>
        public static float NormalizeAxis(float Angle)
        {
            // returns Angle in the range [0,360)
            Angle = ClampAxis(Angle);

            // e.g. 190 becomes -170, while 180 stays 180, so the result lies in (-180,180].
            if (Angle > 180f)
            {
                // shift to (-180,180]
                Angle -= 360f;
            }

            return Angle;
        }

        /// <summary>
        /// Using the SteamVR sample project named "helper_functions.py":
        /// https://github.com/ValveSoftware/openvr/blob/1.5.17/samples/bin/lighthousedb_helpers.py#L130
        /// </summary>
        public static Vector3 ToDegrees(Vector3 v)
        {
            // 57.29578 ≈ 180/π, e.g. 1 rad becomes 57.29578°.
            v.X = 57.29578f * v.X;
            v.Y = 57.29578f * v.Y;
            v.Z = 57.29578f * v.Z;
            return v;
        }

        /// <summary>
        /// Using the SteamVR sample project named "helper_functions.py":
        /// https://github.com/ValveSoftware/openvr/blob/1.5.17/samples/bin/lighthousedb_helpers.py#L130
        /// </summary>
        public static Vector3 ToRadians(Vector3 v)
        {
            // 0.017453292 ≈ π/180, e.g. 90° becomes 1.5707963 rad.
            v.X = 0.017453292f * v.X;
            v.Y = 0.017453292f * v.Y;
            v.Z = 0.017453292f * v.Z;
            return v;
        }

        /// <summary>
        /// Using the SteamVR sample project named "helper_functions.py":
        /// https://github.com/ValveSoftware/openvr/blob/1.5.17/samples/bin/lighthousedb_helpers.py#L130
        /// </summary>
        public static float ToDegrees(float v) => 57.29578f * v;

        /// <summary>
        /// Using the SteamVR sample project named "helper_functions.py":
        /// https://github.com/ValveSoftware/openvr/blob/1.5.17/samples/bin/lighthousedb_helpers.py#L130
        /// </summary>
        public static float ToRadians(float v) => 0.017453292f * v;

        /// <summary>
        /// Using the SteamVR sample project named "helper_functions.py":
        /// https://github.com/ValveSoftware/openvr/blob/1.5.17/samples/bin/lighthousedb_helpers.py#L130
        /// </summary>
        public static string RotatorStr(Vector3 v) =>
            string.Format("<Pitch:{0} Yaw:{1} Roll:{2}>", v.X, v.Y, v.Z);
    }
}
