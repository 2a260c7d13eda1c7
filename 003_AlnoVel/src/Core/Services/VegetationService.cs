/*
 * Handles vegetation on the client side and is reached through a single lazily created instance.
 * It loads the plant registry and saves it to disk; it also creates, reads, updates and clears a
 * project's vegetation collection, and builds one scaled and placed mesh per plant. Updates are
 * incremental: ids in the collection's Removed list go to the server in a DELETE body and entries
 * in Updated go in a PATCH. The collection is then fetched again so the returned object reflects
 * the server. All requests go through CommandHandler and need an active, authenticated client.
 */
using dotbim;
using AlnoVel.Core.Infrastructure;
using AlnoVel.Core.Models;
using AlnoVel.Geometry;
using AlnoVel.Geometry.Extensions;
using AlnoVel.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AlnoVel.Core.Services
{
    internal class VegetationService : IRegistryService
    {
        private VegetationService()
        {
        }

        public static VegetationService Instance => Lazy.Value;

        /// <summary>
        /// Unlike the ground material registry, errors here propagate to the caller.
        /// </summary>
        public async Task<IRegistry> GetRegistryAsync()
        {
            Func<string, VegetationRegistry> responseParser = (string responseBody) =>
            {
                var vegRegistry = JsonConvert.DeserializeObject<VegetationRegistry>(responseBody);
                foreach (var plant in vegRegistry.Plants)
                {
                    // Each plant gets its dictionary key as its ModelId.
                    plant.Value.ModelId = plant.Key;
                }
                return vegRegistry;
            };
            var registry = await CommandHandler.GetAsync(EndpointMap.VegetationRegistry(), responseParser);

            // The registry is saved before it is returned, so a failed save means the caller never
            // receives it.
            FileService.Instance.SaveToDisk(registry);
            return registry;
        }

        public async Task<string> CreateCollectionAsync(Core.Elements.Project project)
        {
            // A collection is created only when the project has none; otherwise the empty string
            // is returned and nothing is sent. The result is the raw response body.
            if (project.VegetationId == Guid.Empty)
            {
                var requestBody = new JObject()
                {
                    ["projectId"] = project.UUID,
                    ["elements"] = JToken.FromObject(project.Vegetation.Elements)
                }.ToString();

                return await CommandHandler.PostAsync(EndpointMap.VegetationCollection(), requestBody);
            }

            return string.Empty;
        }

        public async Task<VegetationCollection> GetCollectionAsync(Guid projectId, Guid vegetationId)
        {
            // The registry must be loaded before a collection can be read.
            if (BaseClient.ActiveClient.VegetationRegistry == null)
            {
                throw new Exception("Load VegetationRegistry first, and try again.");
            }

            var collection = await CommandHandler.GetAsync(EndpointMap.VegetationCollection(vegetationId), response => DataModelBase.Deserialize<VegetationCollection>(response));
            collection.SetUUID(vegetationId);
            return collection;
        }

        public async Task<VegetationCollection> UpdateCollectionAsync(VegetationCollection collection, Core.Elements.Project project)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection), "Collection cannot be null");
            }

            var modified = false;

            // Clear all vegetation if the collection is empty
            if (collection.IsEmpty)
            {
                project.Vegetation.Clear();
            }

            // Delete removed vegetation ids on the server
            if (collection.Removed.Count > 0)
            {
                // Removals are sent before additions.
                var delRequestBody = new JObject()
                {
                    ["projectId"] = project.UUID,
                    ["vegetationIds"] = JArray.FromObject(collection.Removed)
                };
                await RemoveFromCollectionAsync(project.VegetationId, delRequestBody.ToString());
                modified = true;
            }

            // Add or update vegetation ids on the server
            if (collection.Updated.Count > 0)
            {
                // Updated ids that are no longer in Elements are dropped. For example, Updated {a,
                // b} with only a in Elements sends a alone.
                var updatedElements = collection.Updated.Where(id => collection.Elements.ContainsKey(id)).ToDictionary(id => id, id => collection.Elements[id]);
                var putRequestBody = new JObject()
                {
                    ["projectId"] = project.UUID,
                    ["elements"] = JToken.FromObject(updatedElements),
                };
                await AddToCollectionAsync(project.VegetationId, putRequestBody.ToString());
                modified = true;
            }

            if (modified)
            {
                // The reply replaces the argument, so the caller gets a new object. When nothing
                // was sent, the same object comes back.
                collection = await GetCollectionAsync(project.UUID, project.VegetationId);
            }

            return collection;
        }

        /// <summary>
        /// Makes the project's vegetation match newPlants by id: plants missing from newPlants are
        /// removed, and plants not yet present are added. Ids already present are left as they are.
        /// For example, a project holding a and b given b and c removes a and adds c, then syncs
        /// once.
        /// </summary>
        public async Task<VegetationCollection> UpdateCollectionAsync(IEnumerable<PlantModel> newPlants, Core.Elements.Project project)
        {
            if (newPlants == null)
            {
                throw new ArgumentNullException(nameof(newPlants), "Plants collection cannot be null");
            }

            if (project == null)
            {
                throw new ArgumentNullException(nameof(project), "Project cannot be null");
            }

            // Value throws if any plant has no UUID.
            var modifiedIds = new HashSet<Guid>(newPlants.Select(p => p.UUID.Value));

            // ToList takes a snapshot so that Remove can change the dictionary while the loop
            // runs.
            foreach (var oldPlant in project.Vegetation.Elements.Values.ToList())
            {
                if (!modifiedIds.Contains(oldPlant.UUID.Value))
                {
                    project.Vegetation.Remove(oldPlant.UUID.Value);
                }
            }

            foreach (var newPlant in newPlants)
            {
                if (!project.Vegetation.Elements.ContainsKey(newPlant.UUID.Value)) project.Vegetation.Add(newPlant, true);
            }

            // Nothing is sent when neither tracking list changed.
            if (project.Vegetation.Removed.Count > 0 || project.Vegetation.Updated.Count > 0)
            {
                return await UpdateCollectionAsync(project.Vegetation, project);
            }

            return project.Vegetation;
        }

        public async Task<VegetationCollection> ClearCollectionAsync(Core.Elements.Project project)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project), "Project cannot be null");
            }

            if (project.Vegetation.IsEmpty)
            {
                return project.Vegetation;
            }

            var delRequestBody = new JObject()
            {
                ["projectId"] = project.UUID,
                ["vegetationIds"] = JArray.FromObject(project.Vegetation.Elements.Keys)
            };
            _ = await RemoveFromCollectionAsync(project.VegetationId, delRequestBody.ToString());
            // Every key is deleted in one request, then the collection is fetched again.
            return await GetCollectionAsync(project.UUID, project.VegetationId);
        }

        internal Dictionary<Guid, Mesh> CreatePayload(VegetationCollection collection)
        {
            var dict = new Dictionary<Guid, Mesh>();

            // Every plant is built from the first server plant's mesh; First throws if the
            // registry has no server plants.
            var baseMesh = new InfraMesh(BaseClient.ActiveClient.VegetationRegistry.ServerPlants.Values.First().Mesh);
            foreach (var kvp in collection.Elements)
            {
                var ele = kvp.Value;
                var position = ele.Position;

                // Each plant transforms its own deep copy, so the template stays unscaled.
                var mesh = baseMesh.DeepClone();
                var bounds = mesh.GetBoundingBox();
                // Crown diameter over the template width scales X and Y, and height over
                // bounds.Height scales Z. For example, a template 2 wide and 4 high with crown 6
                // and height 10 gives factors 3, 3 and 2.5.
                var scaleFactorX = ele.CrownDiameter / bounds.Width;
                var scaleFactorY = ele.Height / bounds.Height;

                mesh.Transform(Speckle.DoubleNumerics.Matrix4x4.CreateScale(scaleFactorX, scaleFactorX, scaleFactorY, Speckle.DoubleNumerics.Vector3.Zero));
                // The translation comes after scaling about the origin, so the plant's position
                // itself is not scaled.
                mesh.Transform(Speckle.DoubleNumerics.Matrix4x4.CreateTranslation(position.X, position.Y, position.Z));

                // Entries keep the collection's keys.
                dict[kvp.Key] = mesh.ToDotbimMesh(3);
            }

            return dict;
        }

        /// <summary>
        /// PATCH adds or updates entries at the collection's own endpoint, while
        /// RemoveFromCollectionAsync sends a DELETE there to drop the ids given in the body.
        /// </summary>
        private async Task<string> AddToCollectionAsync(Guid vegetationId, string body)
        {
            return await CommandHandler.PatchAsync(EndpointMap.VegetationCollection(vegetationId), body);
        }
        private async Task<string> RemoveFromCollectionAsync(Guid vegetationId, string body)
        {
            return await CommandHandler.DeleteAsync(EndpointMap.VegetationCollection(vegetationId), body);
        }

        private static readonly Lazy<VegetationService> Lazy = new Lazy<VegetationService>(() => { return new VegetationService(); });
    }
}
