using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;

namespace AlnoVel.Core
{
    /// <summary>
    /// Defines a range between two values with the mechanism to test if a value falls into that range.
    /// </summary>
    [JsonConverter(typeof(RangeJsonConverter))]
    public struct Range<T>
        where T : IComparable
    {
        /// <summary>
        /// First value
        /// </summary>
        public T T0 { get; set; }

        /// <summary>
        /// Second value
        /// </summary>
        public T T1 { get; set; }

        /// <summary>
        /// No ordering is enforced; if T0 &gt; T1, Contains is always false.
        /// </summary>
        public Range(
            T t0,
            T t1
        )
        {
            T0 = t0;
            T1 = t1;
        }

        /// <summary>
        /// Checks if <c>value</c> falls into the range provided by <c>T0</c> and <c>T1</c>
        /// </summary>
        /// <param name="value">The value to check for.</param>
        /// <param name="lowerInclusive">Include a match if the value is equal to T0</param>
        /// <param name="upperInclusive">Include a match if the value is equal to T1</param>
        /// <returns>Returns <c>True</c> if <c>value</c> falls between <c>T0</c> and <c>T1</c>, otherwise <c>False</c>.</returns>
        public bool Contains(
            T value,
            bool lowerInclusive = true,
            bool upperInclusive = true
        )
        {
            // Both bounds are inclusive by default: Range(1, 5) contains 1 and 5.
            bool lowerCheck = lowerInclusive
                ? value.CompareTo(T0) >= 0
                : value.CompareTo(T0) > 0;

            bool upperCheck = upperInclusive
                ? value.CompareTo(T1) <= 0
                : value.CompareTo(T1) < 0;

            return lowerCheck && upperCheck;
        }
    }

    /// <summary>
    /// Custom JsonConverter for Range
    /// </summary>
    public class RangeJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
            => objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(Range<>);

        public override object ReadJson(
            JsonReader reader,
            Type objectType,
            object existingValue,
            JsonSerializer serializer)
        {
            // The JSON form is a two-element array [t0, t1]; extra elements are ignored and a
            // shorter array throws.
            JArray jArray = JArray.Load(reader);

            Type itemType = objectType.GetGenericArguments()[0];
            // ChangeType makes each boxed value match the constructor parameter type, so Activator
            // can find the (T, T) constructor.
            object item0 = Convert.ChangeType(jArray[0].ToObject(itemType), itemType);
            object item1 = Convert.ChangeType(jArray[1].ToObject(itemType), itemType);

            return Activator.CreateInstance(objectType, item0, item1);
        }

        public override void WriteJson(
            JsonWriter writer,
            object value,
            JsonSerializer serializer)
        {
            // Properties are read by reflection because the closed generic type is only known at
            // runtime.
            PropertyInfo t0 = value.GetType().GetProperty("T0");
            PropertyInfo t1 = value.GetType().GetProperty("T1");

            writer.WriteStartArray();
            serializer.Serialize(writer, t0.GetValue(value));
            serializer.Serialize(writer, t1.GetValue(value));
            writer.WriteEndArray();
        }
    }
}
