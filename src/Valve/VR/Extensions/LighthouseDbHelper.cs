/*
 * Loads and saves lighthousedb.json at the path OpenVrPathHelper builds, and both directions share
 * one Newtonsoft.Json settings object so DeviceClass passes through DeviceClassConverter.
 */
namespace Valve.VR.Extensions
{
    using System;
    using System.IO;
    using Model;
    using Model.Converters;
    using Newtonsoft.Json;

    public static class LighthouseDbHelper
    {
        public static LighthouseDb FromConfigFile()
        {
            try
            {
                return JsonConvert.DeserializeObject<LighthouseDb>(File.ReadAllText(OpenVrPathHelper.GetLighthouseDbPath()), Settings);
            }
            catch (Exception)
            {
                // A missing file, bad JSON or a class name the converter refuses all come back as
                // null rather than an exception.
                return null;
            }
        }

        public static void ToConfigFile(this LighthouseDb self)
        {
            var path = OpenVrPathHelper.GetLighthouseDbPath();
            // The lighthouse folder may not exist yet, and conversion or write errors still throw
            // from here.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(self, Settings));
        }

        /// <summary>
        /// DeviceClassConverter is registered here because DeviceObject.DeviceClass carries no
        /// converter attribute of its own.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            Converters = { DeviceClassConverter.Singleton }
        };
    }
}
