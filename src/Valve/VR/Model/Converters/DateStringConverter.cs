/*
 * Translates DateTime values to and from JSON strings in one fixed English pattern: abbreviated
 * weekday, abbreviated month, two-digit day, 24-hour time and four-digit year. ReadJson and
 * WriteJson use the same format and culture, so text this converter writes parses back.
 */
using System;
using System.Globalization;

namespace Valve.VR.Model.Converters
{
    using Newtonsoft.Json;

    internal class DateStringConverter : JsonConverter
    {
        private const string DateTimeFormat = "ddd MMM dd HH:mm:ss yyyy";
        private static readonly CultureInfo Culture = new CultureInfo("en-US");
        public static readonly DateStringConverter Singleton = new DateStringConverter();
        
        public override bool CanConvert(Type t) => t == typeof(DateTime) || t == typeof(DateTime?);

        public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
        {
            // A JSON null becomes null, which leaves a nullable DateTime empty.
            if (reader.TokenType == JsonToken.Null) return null;

            if (DateTime.TryParseExact(
                serializer.Deserialize<string>(reader),
                DateTimeFormat,
                Culture,
                DateTimeStyles.None,
                out var parsedTime))
            {
                return parsedTime;
            }

            // Any string that does not match the pattern exactly, including an empty one, throws
            // instead of falling back to a default date.
            throw new Exception("Cannot unmarshal type DateTime");
        }

        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            if (untypedValue == null)
            {
                serializer.Serialize(writer, null);
                return;
            }

            var value = (DateTime) untypedValue;
            serializer.Serialize(writer, value.ToString(DateTimeFormat, Culture));
        }
    }
}
