using GeoJSON.Net.Feature;

using AlnoVel.Core;
using AlnoVel.Geometry.Extensions;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;

namespace AlnoVel.Models
{
	/// <summary>
	/// Contains zero or more elements where each element contains zero or more surfaces 
	/// where each surface is defined by its geographic coordinates.
	/// </summary>
	public class GroundMaterialCollection : DataModelBase
	{
		#region Properties

		[JsonIgnore]
		public IReadOnlyDictionary<Guid, FeatureCollection> Elements => _elements;

		/// <summary>
		/// Gets a flag indicating whether this collection has any elements in it.
		/// </summary>
		[JsonIgnore]
		public bool IsEmpty => _elements.Count == 0;

		/// <summary>
		/// Contains the GIS data for the ground surface.
		/// </summary>
		[JsonProperty( "elements" )]
		readonly Dictionary<Guid, FeatureCollection> _elements = new Dictionary<Guid, FeatureCollection>();

		#endregion

		#region API

		/// <summary>
		/// Initializes a new instance of the <see cref="GroundMaterialCollection"/> class.
		/// </summary>
		public GroundMaterialCollection()
		{
			// A new collection always gets a random id, so two collections never share one.
			SetUUID( Guid.NewGuid() );
		}

		/// <summary>
		/// Returns the polygons that correspond to a particular element.
		/// </summary>
		/// <param name="id">The id of the element whose polygons are returned.</param>
		/// <param name="origin">An optional origin for the returned polygons. If not
		/// specified, the southwest corner of all elements' features is used.</param>
		public List<List<Geometry.Polygon2D>> GetPolygons( Guid id, GeoJSON.Net.Geometry.IPosition origin = null )
		{
			var result = new List<List<Geometry.Polygon2D>>();

			if( origin is null )
			{
				// Without an origin, the southwest corner of every element's features is used.
				// That way all elements' polygons share one frame, not just those of this element.
				origin = Elements.Values.GetSouthWestCorner();
			}

			// Iterate over the surfaces of this element.
			foreach( Feature feature in Elements[id].Features )
			{
				result.Add( feature.ToPolygons2D( origin, true ) );
			}
			return result;
		}

		/// <summary>
		/// Calls with the same id add to its features rather than replacing them.
		/// </summary>
		public void Add( Guid id, IEnumerable<Feature> features )
		{
			if( !_elements.ContainsKey( id ) )
			{
				_elements.Add( id, new FeatureCollection() );
			}
			_elements[id].Features.AddRange( features );
		}

		public void Add( string key, IEnumerable<Feature> features )
		{
			// Names are lowercased before lookup. If the name is unknown, Get returns null and
			// this line throws NullReferenceException.
			Guid id = Core.BaseClient.ActiveClient.GroundMaterialRegistry.Get( key.ToLower() ).UUID.Value;
			Add( id, features );
		}

		public void Clear( Guid id )
		{
			if( _elements.ContainsKey( id ) )
			{
				// The key is kept with an empty feature list, so the element still counts toward
				// IsEmpty being false.
				_elements[id].Features.Clear();
			}
		}

		#endregion

		public override string ToString()
		{
			return "Ground Materials Collection";
		}
	}
}
