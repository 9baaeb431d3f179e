/*
 * Converts chaperone data between the ChaperoneInfo model and JSON text, and moves it to and from
 * the file whose path OpenVrPathHelper supplies. FromConfigFile reads the file and parses it
 * through FromJson, and ToConfigFile serializes through ToJson and writes it, so both directions
 * share the one Settings instance.
 */
namespace Valve.VR.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using Model;
    using Newtonsoft.Json;

    public static class ChaperoneInfoHelper
    {
        /// <summary>
        /// Each access builds a new instance with an empty universe list, so callers can change it
        /// without affecting other callers.
        /// </summary>
        public static ChaperoneInfo Empty =>
            new ChaperoneInfo {Universes = new List<ChaperoneUniverse>()};

        public static ChaperoneInfo FromJson(string json) =>
            JsonConvert.DeserializeObject<ChaperoneInfo>(json, Settings);

        public static string ToJson(this ChaperoneInfo self) => JsonConvert.SerializeObject(self, Settings);

        public static ChaperoneInfo FromConfigFile()
        {
            try
            {
                return FromJson(File.ReadAllText(OpenVrPathHelper.GetChaperoneInfoPath()));
            }
            catch (Exception)
            {
                // Any failure, such as a missing file or malformed JSON, yields null instead of an
                // exception, so callers must check for null.
                return null;
            }
        }

        public static void ToConfigFile(this ChaperoneInfo self)
        {
            var path = OpenVrPathHelper.GetChaperoneInfoPath();
            // Creating the parent folder first lets the write succeed when the config directory
            // does not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, ToJson(self));
        }

        /// <summary>
        /// DateParseHandling.None keeps date-like strings as raw text, so the property-level
        /// DateStringConverter on ChaperoneUniverse.Time receives the original string.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                new Newtonsoft.Json.Converters.IsoDateTimeConverter
                {
                    DateTimeStyles = DateTimeStyles.AssumeUniversal
                }
            },
        };
    }
}
