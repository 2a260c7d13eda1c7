/*
 * Handles ground materials on the client side and is reached through a single lazily created
 * instance. It fetches the material registry, reads a project's ground material collection, and
 * replaces the server collection with PUT requests that carry the project's center and X size as
 * an offset. Every request goes through CommandHandler, so an active, authenticated client is
 * needed. It also builds upload payloads, either as dotbim meshes or as GeoJSON features tagged
 * with their material name.
 */
using AlnoVel.Core.Infrastructure;
using AlnoVel.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AlnoVel.Core.Services
{
    internal class GroundMaterialService : IRegistryService
    {
        /// <summary>
        /// The private constructor leaves Instance, backed by the Lazy field at the end, as the
        /// only way to get the service.
        /// </summary>
        private GroundMaterialService()
        {
        }

        public static GroundMaterialService Instance => Lazy.Value;

        public async Task<IRegistry> GetRegistryAsync()
        {
            // Any failure, including a missing or unauthenticated client, an HTTP error or bad
            // JSON, yields null instead of an exception, so callers must check the result.
            try
            {
                Func<string, GroundMaterialRegistry> responseParser = (string responseBody) =>
                {
                    var groundRegistry = JsonConvert.DeserializeObject<GroundMaterialRegistry>(responseBody);
                    foreach (var ground in groundRegistry.GroundMaterials)
                    {
                        // Each material gets its dictionary key as its ModelId.
                        ground.Value.ModelId = ground.Key;
                    }
                    return groundRegistry;
                };

                return await CommandHandler.GetAsync(EndpointMap.GroundMaterialsRegistry(), responseParser);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<GroundMaterialCollection> GetCollectionAsync(Guid projectId, Guid groundMaterialId)
        {
            // An empty id returns an empty collection without sending a request.
            if (groundMaterialId == Guid.Empty)
            {
                return new GroundMaterialCollection();
            }

            var collection = await CommandHandler.GetAsync(EndpointMap.GroundMaterialsCollection(groundMaterialId), response => DataModelBase.Deserialize<GroundMaterialCollection>(response));
            // The requested id is stamped on the returned collection.
            collection.SetUUID(groundMaterialId);
            return collection;
        }

        public async Task<GroundMaterialCollection> Push(Core.Elements.Project project, GroundMaterialCollection collection)
        {
            // Center is indexed as [lon, lat]: index 0 goes to lon and index 1 goes to lat. Only
            // the X extent of Size is sent as the offset size.
            var payload = new
            {
                projectId = project.GroundMaterialsId,
                relatedTo = project.UUID,
                elements = collection.Elements,
                offset = new
                {
                    center = new
                    {
                        lon = project.Center[0],
                        lat = project.Center[1],
                    },
                    size = project.Size.X
                }
            };
            var requestBody = JObject.FromObject(payload).ToString(Formatting.Indented);
            // The PUT goes to the collection endpoint without an id, and the server's reply is
            // parsed as the new collection.
            return DataModelBase.Deserialize<GroundMaterialCollection>(await CommandHandler.PutAsync(EndpointMap.GroundMaterialsCollection(), requestBody));
        }

        public async Task<GroundMaterialCollection> UpdateCollectionAsync(Core.Elements.Project project, GeoJSON.Net.Feature.FeatureCollection fc)
        {
            // The whole feature collection is filed under the registry's water material. Value
            // throws InvalidOperationException if that material has no UUID. Unlike Push, this
            // payload has no relatedTo field.
            var collection = new Dictionary<Guid, GeoJSON.Net.Feature.FeatureCollection>()
            {
                { BaseClient.ActiveClient.GroundMaterialRegistry.Get("water").UUID.Value, fc }
            };

            var payload = new
            {
                projectId = project.GroundMaterialsId,
                elements = collection,
                offset = new
                {
                    center = new
                    {
                        lon = project.Center[0],
                        lat = project.Center[1],
                    },
                    size = project.Size.X
                }
            };
            var requestBody = JObject.FromObject(payload).ToString(Formatting.Indented);
            return DataModelBase.Deserialize<GroundMaterialCollection>(await CommandHandler.PutAsync(EndpointMap.GroundMaterialsCollection(), requestBody));
        }

        public async Task<GroundMaterialCollection> ClearCollectionAsync(Core.Elements.Project project)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project), "Project cannot be null");
            }

            // An empty collection is returned as is, and no request is sent.
            if (project.GroundMaterials.IsEmpty)
            {
                return project.GroundMaterials;
            }

            // The empty elements object clears the collection on the server.
            var payload = new
            {
                projectId = project.GroundMaterialsId,
                elements = new
                { },
                offset = new
                {
                    center = new
                    {
                        lon = project.Center[0],
                        lat = project.Center[1],
                    },
                    size = project.Size.X
                }
            };
            var requestBody = JObject.FromObject(payload).ToString(Formatting.Indented);
            var collection = DataModelBase.Deserialize<GroundMaterialCollection>(await CommandHandler.PutAsync(EndpointMap.GroundMaterialsCollection(), requestBody));
            // Runs only after the PUT has completed; the collection returned is the PUT's reply.
            project.LoadGroundMaterials();
            return collection;
        }

        internal Core.Models.GroundMeshCollection CreatePayloadUsingMeshes(GroundMaterialCollection collection)
        {
            return new Core.Models.GroundMeshCollection(collection);
        }

        internal Dictionary<Guid, GeoJSON.Net.Feature.FeatureCollection> CreatePayloadUsingGeoJson(GroundMaterialCollection collection)
        {
            // The dictionary is new, but its FeatureCollection values are the same objects. The
            // material tags written below therefore also appear on the input collection's
            // features.
            var elements = collection.Elements.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            foreach (var element in elements)
            {
                var materialType = BaseClient.ActiveClient.GroundMaterialRegistry.Get(element.Key).Name;
                foreach (var feature in element.Value.Features)
                {
                    // Sets or overwrites the material property with the registry name for this
                    // key.
                    feature.Properties["material"] = materialType;
                }
            }
            return elements;
        }

        /// <summary>
        /// Lazy&lt;T&gt; built this way is thread-safe, so concurrent first calls to Instance still
        /// create one service.
        /// </summary>
        private static readonly Lazy<GroundMaterialService> Lazy = new Lazy<GroundMaterialService>(() => { return new GroundMaterialService(); });
    }
}
