/*
 * Maps ulong and ulong? values to JSON strings and back, so 64-bit numbers travel as quoted text;
 * a JSON null reads as null and a null value writes as JSON null.
 */
using System;

namespace Valve.VR.Model.Converters
{
    using Newtonsoft.Json;

    public class UInt64StringConverter : JsonConverter
    {
        /// <summary>
        /// Holds no state, so this one instance can be shared by any serializer.
        /// </summary>
        public static readonly UInt64StringConverter Singleton = new UInt64StringConverter();

        public override bool CanConvert(Type t) => t == typeof(ulong) || t == typeof(ulong?);

        public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
        {
            // Null is only meaningful for a ulong? target.
            if (reader.TokenType == JsonToken.Null) return null;

            // Negative, empty or non-integer text, or a value above ulong.MaxValue, fails TryParse
            // and reaches the exception below.
            if (ulong.TryParse(serializer.Deserialize<string>(reader), out var value))
            {
                return value;
            }
            throw new Exception("Cannot unmarshal type long");
        }

        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            if (untypedValue == null)
            {
                serializer.Serialize(writer, null);
                return;
            }

            // Unboxing needs a boxed ulong exactly; any other boxed numeric type throws
            // InvalidCastException here.
            var value = (ulong) untypedValue;
            // Default formatting gives plain digits, e.g. 42 becomes "42".
            serializer.Serialize(writer, value.ToString());
        }
    }
}
