using Newtonsoft.Json;
using System;

namespace Alvevo.SharedLibrary.JsonConverters
{
    /// <summary>
    /// Whole decimal, float and double values within the range of long are written as integers, so 5.0 becomes 5 while 5.25
    /// is unchanged; reading is left to the default handling.
    /// </summary>
    public class DecimalJsonConverter : JsonConverter
    {
        public DecimalJsonConverter()
        {
        }

        public override bool CanRead
            => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            => throw new NotImplementedException("Unnecessary because CanRead is false. The type will skip the converter.");

        public override bool CanConvert(Type objectType)
            => objectType == typeof(Decimal) || objectType == typeof(float) || objectType == typeof(double);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (IsWholeValue(value))
            {
                // Whole values outside the range of long, such as 1e20 or infinity, are not
                // treated as whole, so Convert.ToInt64 does not overflow here.
                writer.WriteRawValue(JsonConvert.ToString(Convert.ToInt64(value)));
            }
            else
            {
                writer.WriteRawValue(JsonConvert.ToString(value));
            }
        }

        static bool IsWholeValue(object value)
        {
            switch (value)
            {
                case Decimal d:
                    // Bits 16 to 23 of the fourth element hold the decimal scale; 5.00m has scale
                    // 2 and so is not treated as whole.
                    return (Decimal.GetBits(d)[3] >> 16 & 0x000000FF) == 0 && d >= long.MinValue && d <= long.MaxValue;
                case float f:
                    return f == Math.Truncate(f) && f >= long.MinValue && f < long.MaxValue;
                case double d:
                    return d == Math.Truncate(d) && d >= long.MinValue && d < long.MaxValue;
                default:
                    return false;
            }
        }
    }
}
