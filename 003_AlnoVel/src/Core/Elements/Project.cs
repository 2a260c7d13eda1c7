/*
 * Holds one project as read from JSON and keeps its analyses, geometry, vegetation and ground
 * materials in step with a remote service. Each change builds a JSON body and sends it through
 * HttpService inside CommandHandler.ExecuteVerboseAsync, using the active BaseClient's cookies and
 * headers. By default it then asks the client to reload the project, so local state follows the
 * server. The only constructor is private and marked for JSON, so instances come from
 * deserialization, normally with CreateSerializerSettings. Initialize must run after that so each
 * analysis gets its key as Id and a back reference before its results are fetched and OnLoaded
 * fires.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using dotbim;
using GeoJSON.Net.Feature;
using AlnoVel.Core.Infrastructure;
using AlnoVel.Core.Services;
using AlnoVel.Core.Settings;
using AlnoVel.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace AlnoVel.Core.Elements
{
    public class Project
    {
        public delegate void ProjectLoadedEventHandler(object sender, EventArgs args);
        /// <summary>
        /// Static, so one subscription hears about every project; Initialize raises it with the
        /// loaded project as sender, after analysis results are attached.
        /// </summary>
        public static event ProjectLoadedEventHandler OnLoaded;

        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;

        [JsonProperty("accountId")]
        public Guid AccountId { get; set; } = Guid.Empty;

        [JsonProperty("uuid")]
        public Guid UUID { get; set; } = Guid.Empty;

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("description")]
        public string Description { get; set; } = string.Empty;

        [JsonProperty("address")]
        public string Address { get; set; } = string.Empty;

        [JsonProperty("city")]
        public string City { get; set; } = string.Empty;

        [JsonProperty("region")]
        public string Region { get; set; } = string.Empty;

        [JsonProperty("country")]
        public string Country { get; set; } = string.Empty;

        /// <summary>
        /// A 2 by 2 array that only this assembly or the JSON reader sets.
        /// </summary>
        [JsonProperty("box")]
        public float[,] Box { get; internal set; } = new float[2, 2];

        [JsonProperty("center")]
        public float[] Center { get; set; } = new float[2];

        /// <summary>
        /// Keys are the analysis ids; InitializeAnalysisAsync copies each key into the value's Id,
        /// which RemoveAnalysisAsync later puts into the delete endpoint.
        /// </summary>
        [JsonProperty("analysis")]
        public Dictionary<Guid, BaseAnalysis> AnalysisCollection { get; set; } = new Dictionary<Guid, BaseAnalysis>();

        [JsonProperty("geometries")]
        public Dictionary<Guid, Mesh> GeometryCollection { get; set; } = new Dictionary<Guid, Mesh>();

        /// <summary>
        /// Guid.Empty means no vegetation collection exists yet, which makes LoadVegetation create
        /// one first.
        /// </summary>
        [JsonProperty("vegetationId")]
        internal Guid VegetationId { get; set; } = Guid.Empty;

        [JsonProperty("groundMaterialsId")]
        internal Guid GroundMaterialsId { get; set; } = Guid.Empty;

        [JsonProperty("buildingIds")]
        public float[] BuildingIds { get; set; } = Array.Empty<float>();

        [JsonProperty("dateCreated")]
        public DateTime DateCreated { get; internal set; } = DateTime.MinValue;

        [JsonProperty("dateUpdated")]
        public DateTime DateUpdated { get; internal set; } = DateTime.MinValue;

        [JsonProperty("validityTimestamp")]
        public DateTime ValidityTimestamp { get; internal set; } = DateTime.MinValue;

        [JsonIgnore]
        public VegetationCollection Vegetation { get; private set; } = new VegetationCollection();

        [JsonIgnore]
        public GroundMaterialCollection GroundMaterials { get; private set; } = new GroundMaterialCollection();

        [JsonProperty("archived")]
        public bool IsArchived { get; set; }

        [JsonProperty("location")]
        public object Location { get; set; }

        [JsonProperty("size")]
        public PointF Size { get; set; }

        [JsonProperty("weather")]
        public Weather Weather { get; set; }

        [JsonProperty("site")]
        public Site Site { get; internal set; }

        /// <summary>
        /// Private and marked for JSON, so deserialization is the only way to build a project.
        /// </summary>
        [JsonConstructor]
        private Project() { }

        // Core
        [JsonIgnore]
        public bool IsPlaceholder => AccountId == Guid.Empty;

        [JsonIgnore]
        public int AnalysisCount => AnalysisCollection.Count;

        [JsonIgnore]
        public int GeometryCount => GeometryCollection.Count;

        /// <summary>
        /// With empty City and Country this yields ", ".
        /// </summary>
        [JsonIgnore]
        public string AddressTag => City + ", " + Country;

        /// <summary>
        /// Reads the second element of Center: 12.5 or 0 gives North, -33.9 gives South, and a null
        /// Center also gives South because the lifted comparison is false.
        /// </summary>
        [JsonIgnore]
        public HemisphereFilter Hemisphere
        {
            get
            {
                return Center?[1] >= 0.0f ? HemisphereFilter.North : HemisphereFilter.South;
            }
        }

        public static void CreateOnWeb()
        {
            // UseShellExecute hands the creation URL to the operating system's default handler
            // instead of starting it as an executable.
            var processStartInfo = new ProcessStartInfo(EndpointMap.WebCreateProject()) { UseShellExecute = true };

            Process.Start(processStartInfo);
        }

        /// <summary>
        /// Refuses to snapshot while any analysis is pending, then posts a name and description to
        /// this project's snapshot endpoint and returns the raw response body.
        /// </summary>
        public async Task<string> CreateSnapshotAsync(string snapshotName, string snapshotDescription)
        {
            // Analysis check
            if (!CanCreateSnapshot(out var pendingAnalysisId))
            {
                // The exception text lists each pending analysis through its ToString.
                var message = $"N101: Pending Analysis. Update all analysis results and try again.\n";
                foreach (var guid in pendingAnalysisId)
                {
                    message += $"\n{AnalysisCollection[guid]}";
                }
                throw new Exception(message);
            }
            // Snapshot Setup
            var client = BaseClient.ActiveClient;
            // A blank name becomes the client's active project name, or "New Snapshot", followed
            // by a hyphen and the current UTC time to the millisecond with a trailing Z.
            if (string.IsNullOrWhiteSpace(snapshotName))
            {
                var utcDate = DateTime.UtcNow;
                // The fallback name comes from the client's ActiveProject, not from this
                // instance's Name.
                var proj = string.IsNullOrWhiteSpace(client?.ActiveProject?.Name) ? "New Snapshot" : client.ActiveProject.Name;
                snapshotName = $"{proj}-{utcDate:yyyy-MM-ddTHH:mm:ss.fff}Z";
            }
            var body = new JObject { ["name"] = snapshotName, ["description"] = snapshotDescription }.ToString(Formatting.None);

            return await CommandHandler.ExecuteVerboseAsync(
                async () => await HttpService.Instance.SendRequestAsync(
                    method: HttpMethod.Post,
                    endPoint: EndpointMap.Snapshot(UUID),
                    body: body,
                    cookies: client.Cookies,
                    headers: client.GetHeaders(),
                    contentType: "application/json",
                    timeout: 10000
                    ),
                (string responseBody) => responseBody
                );
        }

        /// <summary>
        /// Gives "Project: &lt;Name&gt;", or "Archived Project: &lt;Name&gt;" when IsArchived is
        /// set.
        /// </summary>
        public override string ToString()
        {
            return (IsArchived ? "Archived Project" : "Project") + ": " + Name;
        }

        /// <summary>
        /// Results are fetched before the event is raised, so OnLoaded handlers see analyses that
        /// already have results.
        /// </summary>
        public async Task Initialize()
        {
            await InitializeAnalysisAsync();
            OnLoaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// TypeNameHandling.Auto writes and reads type names where the runtime type differs from
        /// the declared one, so BaseAnalysis subclasses in the analysis dictionary round-trip.
        /// Nulls are skipped when writing. Meshes whose coordinates fail to cast are dropped
        /// instead of failing the whole read, and their ids go into skippedMeshIds.
        /// </summary>
        public static JsonSerializerSettings CreateSerializerSettings(HashSet<Guid> skippedMeshIds = null)
        {
            return new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                NullValueHandling = NullValueHandling.Ignore,

                Error = (sender, args) =>
                {
                    var context = args.ErrorContext;
                    // Every error stays unhandled, and so aborts deserialization, unless it
                    // matches the one case below.
                    context.Handled = false;

                    if (string.IsNullOrEmpty(context.Path))
                        return;

                    // Only a cast failure at a path with exactly three dot-separated parts, such
                    // as geometries.<meshId>.coordinates[12], is swallowed. A deeper path, or a
                    // cast failure elsewhere, still propagates.
                    if (context.Error.InnerException is InvalidCastException)
                    {
                        var path = context.Path.Split('.');
                        if (path.Length == 3
                            && path[0].Equals("geometries")
                            && path[2].StartsWith("coordinates["))
                        {
                            // The id is recorded only when a set was passed and the middle segment
                            // parses as a Guid; the error is handled either way.
                            if (skippedMeshIds != null)
                                if (Guid.TryParse(path[1], out var id))
                                    skippedMeshIds.Add(id);

                            context.Handled = true;
                        }
                    }
                },
            };
        }

        /// <summary>
        /// Links each analysis back to this project and its key, then fetches all result records in
        /// one GET and attaches them by UUID.
        /// </summary>
        private async Task InitializeAnalysisAsync()
        {
            // Without analyses there is nothing to match, so the request is skipped.
            if (AnalysisCount == 0)
                return;

            var client = BaseClient.ActiveClient;

            // The dictionary key is the only source of each analysis's Id, since the id is not
            // repeated inside the value.
            foreach (var analysisPair in AnalysisCollection)
            {
                analysisPair.Value.Id = analysisPair.Key;
                analysisPair.Value.Project = this;
            }

            var results = await CommandHandler.ExecuteVerboseAsync(
                command: async () => await HttpService.Instance.SendRequestAsync(
                method: HttpMethod.Get,
                endPoint: EndpointMap.Analysis(UUID),
                cookies:
                client.Cookies,
                headers: client.GetHeaders(),
                contentType: "application/json",
                timeout: 10000),
                    postCommand: (responseBody) => JsonConvert.DeserializeObject<List<AnalysisResult>>(responseBody)
                    );

            // Results whose UUID is not a key are ignored, and analyses without a returned result
            // keep whatever Result they had.
            foreach (var result in results)
            {
                if (AnalysisCollection.TryGetValue(result.UUID, out var analysis))
                {
                    analysis.Result = result;
                }
            }
        }

        /// <summary>
        /// Linear scan comparing values with ==, so it finds the stored instance; it throws when
        /// the analysis is not in the collection.
        /// </summary>
        private Guid GetAnalysisId(BaseAnalysis analysis)
        {
            foreach (var analysisPair in AnalysisCollection)
            {
                if (analysisPair.Value == analysis)
                    return analysisPair.Key;
            }
            throw new KeyNotFoundException("analysis not found in Active Project.");
        }

        /// <summary>
        /// Same scan as GetAnalysisId, but it reports absence through the return value and leaves
        /// id as Guid.Empty.
        /// </summary>
        private bool TryGetAnalysisId(BaseAnalysis analysis, out Guid id)
        {
            id = Guid.Empty;
            foreach (var analysisPair in AnalysisCollection)
            {
                if (analysisPair.Value == analysis)
                {
                    id = analysisPair.Key;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends one analysis with PATCH after checking that the same instance is not already in
        /// the collection. Any startTime or endTime hour of 0 inside a timeFrame is raised to 1 on
        /// the way out.
        /// </summary>
        public async Task AddAnalysisAsync(BaseAnalysis analysis, bool reloadProject = true)
        {
            if (!CanAddAnalysis(analysis, out var message))
                throw new InvalidOperationException(message);

            var client = BaseClient.ActiveClient;

            // Round-tripping through a JObject lets the timeFrame hours be edited without changing
            // the analysis object itself.
            var jObject = JObject.Parse(JsonConvert.SerializeObject(analysis, Formatting.Indented));
            // The descendants are copied to a list first, because assigning new hour tokens
            // changes the tree the walk would otherwise still be reading.
            var timeFrameProperties = jObject.Descendants().OfType<JObject>().ToList();
            foreach (var timeFrameProperty in timeFrameProperties)
            {
                var parent = timeFrameProperty.Parent as JProperty;
                // Only objects that are the value of a property named timeFrame are touched.
                // Example: timeFrame.startTime {month 1, day 1, hour 0} is sent with hour 1, and
                // endTime hour 17 is left alone.
                if (parent is null || parent.Name != "timeFrame")
                    continue;
                // "hour": 0 not supported by api, changing to 1 
                if (timeFrameProperty["startTime"]?["hour"]?.Value<int>() == 0)
                    timeFrameProperty["startTime"]["hour"] = 1;
                if (timeFrameProperty["endTime"]?["hour"]?.Value<int>() == 0)
                    timeFrameProperty["endTime"]["hour"] = 1;
            }
            var body = jObject.ToString(Formatting.Indented);

            await CommandHandler.ExecuteVerboseAsync(
                command: async () => await HttpService.Instance.SendRequestAsync(
                method: new HttpMethod("PATCH"),
                endPoint: EndpointMap.Analysis(UUID),
                body: body,
                cookies: client.Cookies,
                headers: client.GetHeaders(),
                contentType: "application/json",
                timeout: 10000),
                postCommand: (responseBody) => responseBody);

            // Callers adding several analyses pass false and reload once at the end.
            if (reloadProject)
                await client.LoadProjectAsync(this.UUID);
        }

        /// <summary>
        /// Adds each analysis in turn without reloading, collects failures and reloads once. A
        /// failing item does not stop the rest.
        /// </summary>
        private async Task<string> AddAnalysisAsync(IEnumerable<BaseAnalysis> additionalAnalyses, bool reloadProject = true)
        {
            string message = string.Empty;
            foreach (var analysis in additionalAnalyses)
            {
                try
                {
                    await AddAnalysisAsync(analysis, false);
                }
                catch (Exception e)
                {
                    // Each failure adds a line with the analysis's DisplayName and the exception
                    // message; an empty result means every add succeeded.
                    message += "\n" + analysis.DisplayName + " " + e.Message;
                }
            }

            if (reloadProject)
                await BaseClient.ActiveClient?.LoadProjectAsync(this.UUID);

            return message;
        }

        /// <summary>
        /// Deletes by analysis.Id, so the analysis should come from this project after Initialize
        /// has set its Id from the dictionary key.
        /// </summary>
        public async Task RemoveAnalysisAsync(BaseAnalysis analysis, bool reloadProject = true)
        {
            var client = BaseClient.ActiveClient;

            await CommandHandler.ExecuteVerboseAsync(
                command: async () => await HttpService.Instance.SendRequestAsync(
                method: HttpMethod.Delete,
                endPoint: EndpointMap.Analysis(UUID, analysis.Id),
                body: null,
                cookies: client.Cookies,
                headers: client.GetHeaders(),
                contentType: "application/json",
                timeout: 10000),
                postCommand: (responseBody) => responseBody);

            if (reloadProject)
                await client.LoadProjectAsync(this.UUID);
        }

        /// <summary>
        /// Makes the server's set match newAnalysis. Analyses not yet held are added, held ones
        /// missing from newAnalysis are deleted, and all requests run at once. Example: held {A, B}
        /// and new {B, C} add C, delete A and leave B alone.
        /// </summary>
        public async Task<string> UpdateAnalysisCollectionAsync(IEnumerable<BaseAnalysis> newAnalysis, bool reloadProject = true)
        {
            string errorLog = string.Empty;
            if (newAnalysis == null)
            {
                throw new ArgumentNullException(nameof(newAnalysis));
            }

            var tasks = new List<Task>();
            var messages = new ConcurrentQueue<string>();

            // Add New Analysis
            foreach (var analysis in newAnalysis)
            {
                // An instance already in the collection is not re-sent; only its message is kept.
                if (CanAddAnalysis(analysis, out var message))
                {
                    try
                    {
                        // The task is stored without awaiting, so the adds run concurrently with
                        // each other and with the deletes.
                        var task = AddAnalysisAsync(analysis, false);
                        tasks.Add(task);
                        continue;
                    }
                    catch (InvalidOperationException)
                    {
                        continue;
                    }
                }
                else
                {
                    messages.Enqueue(message);
                }
            }

            // Remove Not Set Analysis
            foreach (var analysis in AnalysisCollection.Values)
            {
                // Contains uses BaseAnalysis equality, so only entries that compare equal to one
                // in newAnalysis survive.
                if (!newAnalysis.Contains(analysis))
                {
                    tasks.Add(RemoveAnalysisAsync(analysis, false));
                }
            }

            // Waits for every add and delete; if any failed, the awaited WhenAll rethrows and the
            // reload below is skipped.
            await Task.WhenAll(tasks);
            // The returned log holds only the already-exists messages from CanAddAnalysis, one per
            // line.
            errorLog += string.Join("\n", messages);

            if (reloadProject)
                await BaseClient.ActiveClient.LoadProjectAsync(UUID);

            return errorLog;
        }

        /// <summary>
        /// Clears all analysis on this project.
        /// </summary>
        public async Task ClearAnalysisCollectionAsync(bool reloadProject = true)
        {
            // A PUT with an empty settings array replaces the whole server-side analysis list with
            // nothing.
            var emptyBody = "{\"settings\":[]}";
            var client = BaseClient.ActiveClient;

            await CommandHandler.ExecuteVerboseAsync(
                    command: async () => await HttpService.Instance.SendRequestAsync(
                    method: HttpMethod.Put,
                    endPoint: EndpointMap.Analysis(UUID),
                    body: emptyBody,
                    cookies: client.Cookies,
                    headers: client.GetHeaders(),
                    contentType: "application/json",
                    timeout: 10000),
                    postCommand: (responseBody) => responseBody
                    );

            if (reloadProject)
                await client.LoadProjectAsync(this.UUID);
        }

        /// <summary>
        /// Replaces the whole server-side analysis list with the given analyses in one PUT. It
        /// applies the same hour 0 to 1 rewrite as AddAnalysisAsync and sends them under a settings
        /// array.
        /// </summary>
        public async Task ReplaceAnalysisCollectionAsync(IEnumerable<BaseAnalysis> analysisCollection, bool reloadProject = true)
        {
            var client = BaseClient.ActiveClient;

            // The settings key matches the body ClearAnalysisCollectionAsync sends, so an empty
            // sequence here has the same effect as clearing.
            var payload = new Dictionary<string, BaseAnalysis[]>
            {
                { "settings", analysisCollection.ToArray() }
            };
            var jObject = JObject.Parse(JsonConvert.SerializeObject(payload, Formatting.None));
            var timeFrameProperties = jObject.Descendants().OfType<JObject>().ToList();
            foreach (var timeFrameProperty in timeFrameProperties)
            {
                var parent = timeFrameProperty.Parent as JProperty;
                if (parent is null || parent.Name != "timeFrame")
                    continue;
                // "hour": 0 not supported by api, changing to 1 
                if (timeFrameProperty["startTime"]?["hour"]?.Value<int>() == 0)
                    timeFrameProperty["startTime"]["hour"] = 1;
                if (timeFrameProperty["endTime"]?["hour"]?.Value<int>() == 0)
                    timeFrameProperty["endTime"]["hour"] = 1;
            }
            var body = jObject.ToString(Formatting.None);

            await CommandHandler.ExecuteVerboseAsync(
                    command: async () => await HttpService.Instance.SendRequestAsync(
                    method: HttpMethod.Put,
                    endPoint: EndpointMap.Analysis(UUID),
                    body: body,
                    cookies: client.Cookies,
                    headers: client.GetHeaders(),
                    contentType: "application/json",
                    timeout: 10000),
                    postCommand: (responseBody) => responseBody
                    );

            if (reloadProject)
                await client.LoadProjectAsync(this.UUID);
        }

        /// <summary>
        /// An analysis is pending unless its status is Latest or Cached. An empty collection
        /// therefore allows a snapshot, and the out list names every pending key.
        /// </summary>
        public bool CanCreateSnapshot(out List<Guid> pendingAnalysisId)
        {
            pendingAnalysisId = new List<Guid>();
            foreach (var analysisPair in AnalysisCollection)
            {
                if (analysisPair.Value.Status != ExecutionStatus.Latest && analysisPair.Value.Status != ExecutionStatus.Cached)
                {
                    pendingAnalysisId.Add(analysisPair.Key);
                }
            }
            return pendingAnalysisId.Count == 0;
        }

        /// <summary>
        /// Rejects an analysis only when this very instance is already stored. A different object
        /// with the same settings passes, and message stays empty on success.
        /// </summary>
        public bool CanAddAnalysis(BaseAnalysis analysis, out string message)
        {
            message = string.Empty;

            if (TryGetAnalysisId(analysis, out _))
            {
                message = analysis.DisplayName + ": Analysis already exists.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes the project's whole geometry collection on the server.
        /// </summary>
        public async Task ClearGeometryCollectionAsync(bool reloadProject = true)
        {
            var client = BaseClient.ActiveClient;

            await CommandHandler.ExecuteVerboseAsync(
                command: async () => await HttpService.Instance.SendRequestAsync(
                method: HttpMethod.Delete,
                endPoint: EndpointMap.GeometryCollection(UUID),
                body: null,
                cookies: client.Cookies,
                headers: client.GetHeaders(),
                contentType: "application/json",
                timeout: 10000),
                postCommand: (responseBody) => responseBody
                );

            if (reloadProject)
                await client.LoadProjectAsync(this.UUID);
        }

        /// <summary>
        /// Replaces the server's geometry with the given meshes in a single PUT.
        /// </summary>
        public async Task UpdateGeometryCollectionAsync(IEnumerable<Mesh> geometries, bool reloadProject = true)
        {
            var client = BaseClient.ActiveClient;

            var payload = new Dictionary<string, string>();
            // The meshes are serialized as one JSON array, passed through
            // DataCompression.ZipAndEncodeToBase64Async under the name "payload", and sent as the
            // string value of geometries.
            var geometriesDataStr = await DataCompression.ZipAndEncodeToBase64Async(JsonConvert.SerializeObject(geometries.ToArray(), Formatting.None), "payload");
            payload.Add("geometries", geometriesDataStr);
            var body = JsonConvert.SerializeObject(payload, Formatting.None);

            await CommandHandler.ExecuteVerboseAsync(
                command: async () => await HttpService.Instance.SendRequestAsync(
                method: HttpMethod.Put,
                endPoint: EndpointMap.GeometryCollection(UUID),
                body: body,
                cookies: client.Cookies,
                headers: client.GetHeaders(),
                contentType: "application/json",
                timeout: 10000),
                postCommand: (responseBody) => responseBody
                );

            if (reloadProject)
                await client.LoadProjectAsync(this.UUID);
        }

        /// <summary>
        /// Runs the fetch on the thread pool and blocks the caller until it ends. GetResult
        /// rethrows the first failure directly rather than wrapped. Returns the collection it
        /// stored.
        /// </summary>
        public VegetationCollection LoadVegetation()
        {
            Task.Run(async () =>
            {
                // With no collection yet, one is created, and the project is reloaded to learn the
                // new id the server assigned.
                if (VegetationId == Guid.Empty)
                {
                    await VegetationService.Instance.CreateCollectionAsync(this);

                    var client = BaseClient.ActiveClient;

                    var reloadedProject = await client.LoadProjectAsync(this.UUID);

                    // Only the id is taken from the reloaded project; this instance keeps its
                    // other values.
                    VegetationId = reloadedProject.VegetationId;
                }

                // Whatever was held in Vegetation is replaced with the fetched collection.
                Vegetation = await VegetationService.Instance.GetCollectionAsync(this.UUID, VegetationId);

            }).GetAwaiter().GetResult();

            return Vegetation;
        }

        /// <summary>
        /// Unlike LoadVegetation it never creates a collection, so it fetches with
        /// GroundMaterialsId even when that is Guid.Empty.
        /// </summary>
        public GroundMaterialCollection LoadGroundMaterials()
        {
            Task.Run(async () =>
            {
                GroundMaterials = await GroundMaterialService.Instance.GetCollectionAsync(this.UUID, this.GroundMaterialsId);
            }).GetAwaiter().GetResult();

            return GroundMaterials;
        }
    }
}
