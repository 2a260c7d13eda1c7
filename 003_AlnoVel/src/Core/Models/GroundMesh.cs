/*
 * Extends a dotbim mesh with a material type serialized as material_type; the constructor takes
 * the id, coordinates and indices from an existing mesh.
 */
using Newtonsoft.Json;

namespace AlnoVel.Core.Models
{
    public class GroundMesh : dotbim.Mesh
    {
        [JsonProperty("material_type")]
        public string MaterialType { get; set; }

        public GroundMesh(dotbim.Mesh mesh, string materialType)
        {
            MeshId = mesh.MeshId;
            Coordinates = mesh.Coordinates;
            Indices = mesh.Indices;
            MaterialType = materialType;
        }
    }
}
