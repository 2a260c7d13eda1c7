using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Speckle.DoubleNumerics;

using System;

namespace AlnoVel.Models
{
	/// <summary>
	/// Provides JSON conversion to Speckle.DoubleNumberics.Quaternion with lowercase "x", "y", "z", and "w" properties.
	/// </summary>
	public class QuaternionLowercaseConverter : JsonConverter<Quaternion>
	{
		/// <summary>
		/// Serializes a Quaternion with lowercase component key names.
		/// </summary>
		public override void WriteJson( JsonWriter writer, Quaternion value, JsonSerializer serializer )
		{
			JObject jQuaternion = new JObject {
				["x"] = value.X,
				["y"] = value.Y,
				["z"] = value.Z,
				["w"] = value.W
			};

			jQuaternion.WriteTo( writer );
		}

		/// <summary>
		/// Deserializes a Quaternion with lowercase component key names.
		/// </summary>
		public override Quaternion ReadJson( JsonReader reader, Type objectType, Quaternion existingValue, bool hasExistingValue, JsonSerializer serializer )
		{
			JObject jQuaternion = JObject.Load( reader );
			// A missing component falls back to an empty JObject, and casting that to double
			// throws. So all four keys must be present.
			double x = ( double )( jQuaternion["x"] ?? new JObject() );
			double y = ( double )( jQuaternion["y"] ?? new JObject() );
			double z = ( double )( jQuaternion["z"] ?? new JObject() );
			double w = ( double )( jQuaternion["w"] ?? new JObject() );

			return new Quaternion( x, y, z, w );
		}
	}
}
