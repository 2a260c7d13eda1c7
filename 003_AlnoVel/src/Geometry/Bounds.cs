/*
 * An axis-aligned 3D box stored as two corner points. It derives center, size and extents from
 * them, tests points and other boxes against it, grows in place, and gives per-axis size ratios
 * between two boxes. The constructor sorts its inputs per axis so Min is never above Max, but the
 * public fields and the JSON reader can still set the corners directly. BoundsLowercaseConverter
 * writes and reads the box as nested min and max objects with lowercase x, y and z keys.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Speckle.DoubleNumerics;
using System;

namespace AlnoVel.Geometry
{
    public struct Bounds
    {
        /// <summary>
        /// A zero-size box at the origin. Growing it with Encapsulate keeps the origin inside,
        /// because its corners only move outward.
        /// </summary>
        public static readonly Bounds Empty = new Bounds(Vector3.Zero, Vector3.Zero);

        /// <summary>
        /// The minimum point of the bounding box.
        /// </summary>        
        public Vector3 Min;

        /// <summary>
        /// The maximum point of the bounding box.
        /// </summary>                
        public Vector3 Max;

        /// <summary>
        /// The center of the bounding box in world space.
        /// </summary>
        [JsonIgnore]
        public readonly Vector3 Center => (Min + Max) * 0.5;

        /// <summary>
        /// The size of the bounding box.
        /// </summary>
        [JsonIgnore]
        public readonly Vector3 Size => Max - Min;

        /// <summary>
        /// The extents of the bounding box. This is always half of the size.
        /// </summary>
        [JsonIgnore]
        public readonly Vector3 Extents => (Max - Min) * 0.5;

        /// <summary>
        /// The size of the bounding box in X-dimension.
        /// </summary>
        [JsonIgnore]
        public readonly double Width => Max.X - Min.X;

        /// <summary>
        /// The size of the bounding box in Y-dimension.
        /// </summary>
        [JsonIgnore]
        public readonly double Height => Max.Y - Min.Y;

        /// <summary>
        /// The size of the bounding box in Z-dimension.
        /// </summary>
        [JsonIgnore]
        public readonly double Depth => Max.Z - Min.Z;

        public Bounds(Vector3 min, Vector3 max)
        {
            // Sorting per axis accepts corners in any order: (3,0,5) and (1,2,4) give Min (1,0,4)
            // and Max (3,2,5).
            Min = Vector3.Min(min, max);
            Max = Vector3.Max(min, max);
        }

        public static Bounds Create(Vector3 center, Vector3 size)
        {
            // A negative size component still yields a valid box because the constructor reorders
            // the corners. Center (0,0,0) with size (2,4,6) gives Min (-1,-2,-3) and Max (1,2,3).
            Vector3 halfSize = size * 0.5;
            return new Bounds(center - halfSize, center + halfSize);
        }

        public bool Contains(Vector3 point)
        {
            // The test is inclusive on every face, so a point lying exactly on the boundary counts
            // as inside.
            return point.X >= Min.X && point.X <= Max.X &&
                   point.Y >= Min.Y && point.Y <= Max.Y &&
                   point.Z >= Min.Z && point.Z <= Max.Z;
        }

        public bool Intersects(Bounds other)
        {
            // Boxes that only touch at a face, edge or corner count as intersecting, because every
            // comparison is inclusive.
            return Min.X <= other.Max.X && Max.X >= other.Min.X &&
                   Min.Y <= other.Max.Y && Max.Y >= other.Min.Y &&
                   Min.Z <= other.Max.Z && Max.Z >= other.Min.Z;
        }

        /// <summary>
        /// This mutates the struct itself. If it is called on a copy, such as a value returned by a
        /// property getter, the change is lost.
        /// </summary>
        public void Encapsulate(Vector3 point)
        {
            Min = Vector3.Min(Min, point);
            Max = Vector3.Max(Max, point);
        }

        public void Encapsulate(Bounds other)
        {
            Min = Vector3.Min(Min, other.Min);
            Max = Vector3.Max(Max, other.Max);
        }

        /// <summary>
        /// Gives the ratio of the other box's size to this one on each axis. An axis where this box
        /// is flat gives 1 instead of dividing by zero. Sizes (2,4,0) and (4,2,5) give (2, 0.5, 1).
        /// </summary>
        public Vector3 CalculateScaleFactor(Bounds other)
        {
            var thisSize = Size;
            var otherSize = other.Size;

            double scaleX = thisSize.X != 0 ? otherSize.X / thisSize.X : 1;
            double scaleY = thisSize.Y != 0 ? otherSize.Y / thisSize.Y : 1;
            double scaleZ = thisSize.Z != 0 ? otherSize.Z / thisSize.Z : 1;

            return new Vector3(scaleX, scaleY, scaleZ);
        }

        public override string ToString()
        {
            return $"Bounds(Min: {Min}, Max: {Max})";
        }
    }

    public class BoundsLowercaseConverter : JsonConverter<Bounds>
    {
        public override void WriteJson(JsonWriter writer, Bounds value, JsonSerializer serializer)
        {
            // Each corner becomes its own object, giving
            // {"min":{"x":..,"y":..,"z":..},"max":{...}}.
            JToken jtoken = new JObject()
            {
                { "min", new JObject()
                         {
                            { "x", value.Min.X },
                            { "y", value.Min.Y },
                            { "z", value.Min.Z }
                         }
                },
                { "max", new JObject()
                         {
                            { "x", value.Max.X },
                            { "y", value.Max.Y },
                            { "z", value.Max.Z }
                         }
                }
            };
            jtoken.WriteTo(writer);
        }

        public override Bounds ReadJson(JsonReader reader, Type objectType, Bounds existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            JObject data = JObject.Load(reader);
            // A missing min or max object, or a missing axis key, reads as 0.
            var min = data["min"] ?? new JObject();
            var max = data["max"] ?? new JObject();
            // The object initializer bypasses the constructor, so the corners are kept as written
            // and not reordered.
            return new Bounds()
            {
                Min = new Vector3((double)(min["x"] ?? 0), (double)(min["y"] ?? 0), (double)(min["z"] ?? 0)),
                Max = new Vector3((double)(max["x"] ?? 0), (double)(max["y"] ?? 0), (double)(max["z"] ?? 0))
            };
        }
    }
}
