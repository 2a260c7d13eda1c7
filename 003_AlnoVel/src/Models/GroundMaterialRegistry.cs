using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;

namespace AlnoVel.Models
{
	/// <summary>
	/// Contains a collection of <see cref="GroundMaterialModel"/> objects, and provides
	/// lookup methods for them. 
	/// </summary>
	public class GroundMaterialRegistry : DataModelBase, IRegistry
	{
		protected const int VersionOrder = -100;

		/// <summary>
		/// The version of the GroundMaterialRegistry as a whole.
		/// </summary>
		[JsonProperty( "version", Order = VersionOrder )]
		public Version Version { get; private set; }

		[JsonProperty( "materials" )]
		public Dictionary<Guid, GroundMaterialModel> GroundMaterials { get; private set; }

		/// <summary>
		/// The names are sorted with the default culture-sensitive string comparison.
		/// </summary>
		public IEnumerable<string> GetDisplayNames()
		{

			List<string> result = GroundMaterials.Values.Select( x => x.DisplayName ).ToList();
			result.Sort();
			return result;
		}

		public GroundMaterialModel Get( Guid id )
		{
			// Throws KeyNotFoundException when the id is not present.
			return GroundMaterials[id];
		}

		public GroundMaterialModel Get( string name )
		{
			// The match ignores case. A material whose Name is null throws here, and a missing
			// name returns null.
			return GroundMaterials.Values.FirstOrDefault( x => x.Name.ToLower() == name.ToLower() );
		}
	}
}
