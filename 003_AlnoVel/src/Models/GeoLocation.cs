using Newtonsoft.Json;

using System;

namespace AlnoVel.Models
{
	/// <summary>
	/// Represents a geospatial location, including latitude, longitude, and elevation.
	/// </summary>
	public class GeoLocation
	{
		/// <summary>
		/// Radius of the Earth in meters.
		/// </summary>
		private const double EarthRadiusMeters = 6371000;

		#region Properties

		/// <summary>
		/// Gets the default GeoLocation, which is centered at lat/lon zero and at z=zero.
		/// </summary>
		[JsonIgnore]
		public static readonly GeoLocation Default = new GeoLocation( 0.0, 0.0 );

		/// <summary>
		/// Gets or sets the latitude of the geographic location.
		/// </summary>
		[JsonProperty( "latitude" )]
		public double Latitude { get; set; }
		
		/// <summary>
		/// Gets or sets the longitude of the geographic location.
		/// </summary>
		[JsonProperty( "longitude" )]
		public double Longitude { get; set; }

		/// <summary>
		/// Gets or sets the elevation above sea level of the geographic location.
		/// </summary>
		[JsonProperty( "elevation" )]
		public double Elevation { get; set; }

		/// <summary>
		/// Gets or sets the compass heading of the geographic location.
		/// </summary>
		[JsonProperty( "heading" )]
		public double Heading { get; set; }

		#endregion

		/// <summary>
		/// Initializes a new instance of the GeoLocation class.
		/// </summary>
		/// <param name="lat">The latitude of the geographic location.</param>
		/// <param name="lon">The longitude of the geographic location.</param>
		public GeoLocation( double lat, double lon )
		{
			Latitude = lat;
			Longitude = lon;
		}

		/// <summary>
		/// Returns the distance, in meters, to another geospatial location.
		/// </summary>
		/// <param name="other">The other geospatial location.</param>
		/// <param name="ignoreAltitude">True will ignore the altitude component, 
		/// false will include the Euclidean distance.</param>
		/// <returns>The distance, in meters, between the two locations.</returns>
		public double DistanceTo( GeoLocation other, bool ignoreAltitude=true)
		{
			// Haversine great-circle distance on a sphere with radius 6,371 km. One degree of
			// latitude comes to about 111,195 m.
			double lat1 = Math.PI / 180.0 * Latitude;
			double lat2 = Math.PI / 180.0 * other.Latitude;
			double latDelta = Math.PI / 180.0 * (other.Latitude - Latitude);
			double lonDelta = Math.PI / 180.0 * (other.Longitude - Longitude);


			double a =  Math.Sin( latDelta / 2.0 ) * Math.Sin( latDelta / 2.0 ) +
						Math.Cos( lat1 ) * Math.Cos( lat2 ) * 
						Math.Sin( lonDelta / 2.0 ) * Math.Sin( lonDelta / 2.0 );

			// Atan2 stays accurate for nearly equal points, where acos would lose precision. It
			// gives 0 for identical positions.
			double c = 2.0 * Math.Atan2( Math.Sqrt( a ), Math.Sqrt( 1.0 - a ) );

			double d = EarthRadiusMeters * c;

			if( ignoreAltitude )
			{
				return d;
			}
			else
			{
				// When altitude is included it is combined with the surface distance by
				// Pythagoras. For example, 300 m along the ground and 400 m up gives 500 m.
				double hd = other.Elevation - Elevation;

				return Math.Sqrt( d * d + hd * hd );
			}
		}

		/// <summary>
		/// Determines whether another GeoLocation is within a specified distance of this one.
		/// </summary>
		/// <param name="other">The other GeoLocation.</param>
		/// <param name="toleranceMeters">The required proximity in meters.</param>
		/// <returns>True if the GeoLocation instances are within the tolerance distance,
		/// false otherwise.</returns>
		public bool AlmostEqual( GeoLocation other, double toleranceMeters = 0.01 )
		{
			if( other is null )
			{
				return false;
			}

			// Elevation counts here, so two points at the same latitude and longitude but 1 m
			// apart in height are not equal at the default 1 cm tolerance.
			return DistanceTo( other, false ) <= toleranceMeters;
		}
	}
}
