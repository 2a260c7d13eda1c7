/*
 * Converts a ground material collection into dotbim meshes tagged with their registry material
 * name and serialized under ground-materials. Every feature collection is meshed relative to one
 * south-west corner computed over all of them, so meshes of different materials share an origin.
 */
using AlnoVel.Geometry.Extensions;
using AlnoVel.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlnoVel.Core.Models
{
    public class GroundMeshCollection
    {
        [JsonProperty("ground-materials")]
        public List<GroundMesh> GroundMaterials { get; set; } = new List<GroundMesh>();

        public GroundMeshCollection(GroundMaterialCollection collection)
        {
            var client = BaseClient.ActiveClient;
            if (client == null)
            {
                throw new ArgumentNullException("Load BaseClient first, and try again.");
            }

            var startingPoint = collection.Elements.Values.GetSouthWestCorner();
            foreach (var kvp in collection.Elements)
            {
                var featureCollection = kvp.Value;
                // Null entries are skipped, and every other key must resolve in the active
                // client's ground material registry.
                if (featureCollection != null)
                {
                    var materialType = client.GroundMaterialRegistry.Get(kvp.Key).Name;

                    var groundMeshes = featureCollection.ToDotbimMeshes(startingPoint).Select(m => new GroundMesh(m, materialType));
                    GroundMaterials.AddRange(groundMeshes);
                }
            }
        }
    }
}
