using GeoJSON.Net.Geometry;

using Newtonsoft.Json;

using System.Collections.Generic;

namespace AlnoVel.Models
{
	/// <summary>
	/// Describes the outline of a site together with its area and perimeter.
	/// </summary>
	public class Site
	{
		#region Properties	

		/// <summary>
		/// Gets or sets the coordinates that describe the geometry of the site.
		/// </summary>
		[JsonProperty( "coordinates" )]
		public List<List<double>> Coordinates { get; set; }

		/// <summary>
		/// Gets or sets the area of the site in square meters.
		/// </summary>
		[JsonProperty( "area" )]
		public double Area { get; set; }

		/// <summary>
		/// Gets or set the perimeter of the site in meters.
		/// </summary>
		[JsonProperty( "perimeter" )]
		public double Perimeter { get; set; }

		#endregion
	}
}
