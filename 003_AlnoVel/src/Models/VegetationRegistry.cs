using AlnoVel.Models;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;

namespace AlnoVel.Models
{
	/// <summary>
	/// The plant catalogue. It holds display models for the client and definitions for the server,
	/// both keyed by id.
	/// </summary>
	public class VegetationRegistry : DataModelBase, IRegistry
	{
		protected const int VersionOrder = -100;

		/// <summary>
		/// Gets the version of the <see cref="VegetationRegistry"/>. Used to ensure that
		/// the model registry has the required components for display and analysis, even
		/// if some parts are optional..
		/// </summary>
		[JsonProperty( "version", Order = VersionOrder )]
		public Version Version { get; private set; }

		/// <summary>
		/// Gets a collection of the 3D representations of plants, as used by the
		/// client-side software.
		/// </summary>
		[JsonProperty( "clientModels", ObjectCreationHandling = ObjectCreationHandling.Replace )]
		public Dictionary<Guid, PlantRegistryModel> Plants { get; private set; }

		/// <summary>
		/// Gets a collection of the plant definitions, as used by the server-side software.
		/// </summary>
		[JsonProperty( "serverModels", ObjectCreationHandling = ObjectCreationHandling.Replace )]
		public Dictionary<Guid, SeverPlantDefinition> ServerPlants { get; private set; }

		#region API

		/// <summary>
		/// The names come back in dictionary order, without sorting.
		/// </summary>
		public IEnumerable<string> GetDisplayNames()
		{
			return Plants.Values.Select( d => d.DisplayName );
		}

		/// <summary>
		/// Returns the plant model identified by a specified Guid.
		/// </summary>
		/// <param name="id">The UUID of the plant to return.</param>
		/// <returns>A <see cref="PlantModel"/></returns>
		public PlantModel GetPlant( Guid id )
		{
			return new PlantModel( Plants[id] );
		}

		public dotbim.Mesh GetGeometry( Guid id )
		{
			return Plants[id].Mesh;
		}

		#endregion
	}
}
