/*
 * Maps the DeviceClass enum to the lowercase strings "controller", "generic_tracker" and "hmd" and
 * back. Both directions use the same three pairs, and a null value passes through as JSON null.
 */
using System;

namespace Valve.VR.Model.Converters
{
    using Newtonsoft.Json;

    internal class DeviceClassConverter : JsonConverter
    {
        public static readonly DeviceClassConverter Singleton = new DeviceClassConverter();

        public override bool CanConvert(Type t) => t == typeof(DeviceClass) || t == typeof(DeviceClass?);

        public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;

            var typedValue = serializer.Deserialize<string>(reader);
            // Matching is exact and case-sensitive, so "Controller" or "HMD" will not match.
            switch (typedValue)
            {
                case "controller":
                    return DeviceClass.Controller;
                case "generic_tracker":
                    return DeviceClass.GenericTracker;
                case "hmd":
                    return DeviceClass.Hmd;
            }

            // An unknown class string throws instead of mapping to a default member.
            throw new Exception("Cannot unmarshal type DeviceClass");
        }

        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            if (untypedValue == null)
            {
                serializer.Serialize(writer, null);
                return;
            }

            switch ((DeviceClass) untypedValue)
            {
                case DeviceClass.Controller:
                    serializer.Serialize(writer, "controller");
                    return;
                case DeviceClass.GenericTracker:
                    serializer.Serialize(writer, "generic_tracker");
                    return;
                case DeviceClass.Hmd:
                    serializer.Serialize(writer, "hmd");
                    return;
            }

            // Any enum value outside the three mapped members, for example one produced by a
            // numeric cast, throws during serialization.
            throw new Exception("Cannot marshal type DeviceClass");
        }
    }
}
