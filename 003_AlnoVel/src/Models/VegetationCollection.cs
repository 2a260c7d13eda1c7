using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace AlnoVel.Models
{
	/// <summary>
	/// Represents a collection of plants in a model.
	/// </summary>
	public class VegetationCollection : DataModelBase
	{
		#region Constructors
		/// <summary>
		/// Runs after loading. Plants are stored without a uuid, so each one gets its dictionary
		/// key written back as its id.
		/// </summary>
		[OnDeserialized]
		void InjectPlandModelUUIDs( StreamingContext context )
		{
			// Ensure we have the correct UUID assigned to each object 
			//  (because the JSON serializer gave them an empty UUID).
			foreach( var item in this._elements )
			{
				// Add the ID to the value
				item.Value.SetUUID( item.Key );
			}
		}

		#endregion

		/// <summary>
		/// Change tracking. An id can be in both sets after an add followed by a remove, or the
		/// other way round. ClearChanges resets both.
		/// </summary>
		internal readonly HashSet<Guid> Updated = new HashSet<Guid>();
		internal readonly HashSet<Guid> Removed = new HashSet<Guid>();

		#region Properties

		/// <summary>
		/// Gets a collection of ids and corresponding information about each plant in the model.
		/// </summary>
		[JsonProperty( "elements" )]
		readonly Dictionary<Guid, PlantModel> _elements = new Dictionary<Guid, PlantModel>();

		[JsonIgnore]
		public IReadOnlyDictionary<Guid, PlantModel> Elements => _elements;

		/// <summary>
		/// Gets a value indicating if any plants have been specified for the model
		/// </summary>
		[JsonIgnore]
		public bool IsEmpty => _elements.Count == 0;


		#endregion

		#region API

		/// <summary>
		/// Finds the first plant of the same kind as the given one, using PlantModel.Equals. The
		/// result depends on dictionary order when there are several matches. A null plant never
		/// matches.
		/// </summary>
		public bool TryGetIdentical( PlantModel plant, out Guid guid )
		{
			guid = Guid.Empty;

			// Is an equal member of this collection
			foreach( KeyValuePair<Guid, PlantModel> kvp in _elements )
			{
				if( kvp.Value.Equals( plant ) )
				{
					guid = kvp.Key;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Adds a plant to the collection.
		/// </summary>
		/// <param name="plant">The plant to add.</param>
		/// <param name="overwrite">If true, will overwrite any plant with the same UUID 
		/// that is already in the collection, otherwise will throw an <see cref="ArgumentException"/>.</param>
		/// <exception cref="ArgumentException">Thrown if the plant already exists in the
		/// collection and <paramref name="overwrite"/> is false</exception>
		public void Add( PlantModel plant, bool overwrite = true )
		{
			if( plant is null )
			{
				throw new ArgumentNullException( nameof( plant ), "Plant cannot be null" );
			}
			// By default an existing plant with the same id is replaced.
			if( Elements.ContainsKey( plant.UUID.Value ) && !overwrite )
			{
				throw new ArgumentException( $"Plant with UUID {plant.UUID} already exists in the collection.", nameof( plant ) );
			}

			// The plant's own id becomes the key, so changing its id after adding breaks the link
			// between key and value.
			_elements[plant.UUID.Value] = plant;
			Updated.Add( plant.UUID.Value );
		}

		
		/// <summary>
		/// Adds multiple PlantModel objects to the collection.
		/// </summary>
		/// <param name="plants">The PlantModel objects to add.</param>
		/// <param name="overwrite">Whether to overwrite existing PlantModel objects with the 
		/// same UUIDs in the collection.</param>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="plants"/> is 
		/// null.</exception>
		public void AddRange( IEnumerable<PlantModel> plants, bool overwrite = true )
		{
			if( plants is null )
			{
				throw new ArgumentNullException( nameof( plants ), "Plants collection cannot be null" );
			}

			// If a duplicate throws partway through, the plants before it stay added.
			foreach( PlantModel plant in plants )
			{
				Add( plant, overwrite );
			}
		}

		public void Remove( Guid plantId )
		{
			// The id is recorded as removed even when it was not present.
			_elements.Remove( plantId );
			Removed.Add( plantId );
		}

		public void Clear()
		{
			// The keys are copied first because Remove changes the dictionary while it is being
			// iterated.
			foreach( Guid id in _elements.Keys.ToList() )
			{
				Remove( id );
			}
		}

		internal void ClearChanges()
		{
			Updated.Clear();
			Removed.Clear();
		}

		#endregion
	}
}
