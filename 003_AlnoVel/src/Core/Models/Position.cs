/*
 * A three-coordinate value type serialized with lowercase x, y and z keys. The implicit
 * conversions to and from the Speckle Vector3 copy the three components, so either type can be
 * passed where the other is expected. Omitted constructor arguments default to zero.
 */
using Newtonsoft.Json;

namespace AlnoVel.Core.Models
{
    public struct Position
    {
        public Position(double x = 0.0, double y = 0.0, double z = 0.0)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Position(Speckle.DoubleNumerics.Vector3 vector) : this(vector.X, vector.Y, vector.Z)
        {
        }

        [JsonProperty("x")]
        public double X { get; set; }

        [JsonProperty("y")]
        public double Y { get; set; }

        [JsonProperty("z")]
        public double Z { get; set; }

        public static implicit operator Speckle.DoubleNumerics.Vector3(Position position)
        {
            return new Speckle.DoubleNumerics.Vector3(position.X, position.Y, position.Z);
        }

        public static implicit operator Position(Speckle.DoubleNumerics.Vector3 vector)
        {
            return new Position(vector);
        }
    }
}
