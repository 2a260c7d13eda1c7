/*
 * Builds dotbim files from GeoJSON data, either from one feature collection or from feature
 * collections grouped by ground material. Every conversion uses the same fixed reference position.
 * Each resulting mesh becomes its own InfraElement tagged with a sequential mesh id, and
 * ConstructDotbimFile assembles the element list. Ground-material names and colors come from a
 * static registry keyed by material GUID, with a red fallback for ids it lacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using AlnoVel.Core.Extensions;
using AlnoVel.Geometry;
using AlnoVel.Geometry.Extensions;

namespace AlnoVel.Geometry.Samples
{
    internal class Polygon2DSamples
    {
        /// <summary>
        /// Reference position passed to every GeoJSON-to-mesh conversion in this class, so meshes
        /// from both methods share the same reference.
        /// </summary>
        public static readonly Position DummyReferencePos = new Position(48.2105152557568, 16.351829120219207, 193);

        // GroundMaterial GUIDs are constant and stable
        public static readonly Dictionary<Guid, Tuple<string, ColorHDR>> GroundMaterialDummyRegistry = new Dictionary<Guid, Tuple<string, ColorHDR>>
        {
            { Guid.Parse("b087b810-0e6f-5b1e-a13e-33d9f6f47f7d"), new Tuple<string, ColorHDR>("Water", new ColorHDR(0.68f, 0.85f, 0.9f, 0.8f)) },
            { Guid.Parse("d290f1ee-6c54-4b01-90e6-d701748f0853"), new Tuple<string, ColorHDR>("Water", new ColorHDR(0.68f, 0.85f, 0.9f, 1.0f)) },
            { Guid.Parse("b3c7c143-be44-5f0a-bac7-b69c88dbce4b"), new Tuple<string, ColorHDR>("Concrete", new ColorHDR(0.5f, 0.5f, 0.5f, 1.0f)) },
            
            // Examples
            { Guid.Parse("4c5c9d2e-9b1a-4a2e-9d5e-2b6a3c9a8f11"), new Tuple<string, ColorHDR>("Asphalt", new ColorHDR(0.15f, 0.15f, 0.15f, 1.0f)) },
            { Guid.Parse("d7a9f2d3-13f4-4d8a-8b61-1d2a5c6f7e88"), new Tuple<string, ColorHDR>("Vegetation", new ColorHDR(0.56f, 0.93f, 0.56f, 1.0f)) },
            { Guid.Parse("1f0c3a3b-7b6e-4a91-9a8d-24c3b5e76a12"), new Tuple<string, ColorHDR>("Soil", new ColorHDR(0.76f, 0.6f, 0.42f, 1.0f)) }
        };

        /// <summary>
        /// Each mesh derived from the collection becomes one element; mesh ids count from 0 in
        /// conversion order, so three meshes get ids 0, 1 and 2.
        /// </summary>
        public static dotbim.File FeatureCollectionToDotBim(FeatureCollection fc)
        {
            var elements = new List<InfraElement>();
            var infraMeshes = fc.ToInfraMeshes(DummyReferencePos);
            int meshId = 0;

            foreach (var mesh in infraMeshes)
            {
                if (mesh.TryGetGeoJsonFeatureId(out var featId))
                {
                    var feature = fc.Features.FirstOrDefault(f => f.Id.EqualsIgnoreCase(featId));
                }

                var bimElement = new InfraElement();
                // The color is random for each element, so colors differ from one run to the next.
                bimElement.BaseColor = ColorHDR.Random().ToRGBA();
                bimElement.SetUserProperty(PropertyNames.DotbimMeshId, meshId++);
                bimElement.AddMesh(mesh);
                elements.Add(bimElement);
            }

            return InfraElement.ConstructDotbimFile(elements);
        }

        /// <summary>
        /// Each material's features produce one element per dotbim mesh, and meshId keeps counting
        /// across materials: a material with 2 meshes followed by one with 3 gives ids 0 to 4.
        /// </summary>
        public static dotbim.File GroundMaterialsToDotbim(Models.GroundMaterialCollection mats)
        {
            var elements = new List<InfraElement>();

            int meshId = 0;
            foreach (var kvp in mats.Elements)
            {
                var matId = kvp.Key;
                var featureCollection = kvp.Value;

                // Ids missing from the registry still produce elements, labeled as unknown and
                // colored red.
                if (!GroundMaterialDummyRegistry.TryGetValue(matId, out var matMetaData))
                    matMetaData = new Tuple<string, ColorHDR>("Unknown GroundMaterial", Colors.Red);

                foreach (var dtbMesh in featureCollection.ToDotbimMeshes(DummyReferencePos))
                {
                    // The id is written onto the dotbim mesh before it is wrapped, and the same
                    // value is stored as the element's mesh id property.
                    dtbMesh.MeshId = meshId++;

                    var mesh = new InfraMesh(dtbMesh);
                    // Both the mesh and the element carry the material color; Item1 of the
                    // registry tuple is the type name and Item2 is the color.
                    mesh.BaseColor = matMetaData.Item2.ToRGBA();

                    var bimElement = new InfraElement();
                    bimElement.BaseColor = matMetaData.Item2.ToRGBA();
                    bimElement.SetUserProperty(PropertyNames.DotbimElementType, matMetaData.Item1);
                    bimElement.SetUserProperty(PropertyNames.DotbimMeshId, dtbMesh.MeshId);
                    bimElement.AddMesh(mesh);

                    elements.Add(bimElement);
                }
            }

            return InfraElement.ConstructDotbimFile(elements);
        }
    }
}
