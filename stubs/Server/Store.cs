// Stand-in for the web service's storage: users, projects, analyses, results, collections and snapshots in one JSON tree.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    // Seed and store files: objects keyed by id under users, projects, vegetation, groundMaterials, results
    // (project, analysis) and snapshots, the three registries and settings. Every member runs under Gate.
    // A project belongs to the user whose id is its "id".
    internal sealed class Store
    {
        static readonly string[] AnalysisTypes =
        {
            "wind-speed", "wind-comfort", "heat-stress", "cold-stress", "thermal-comfort", "sky-view-factors", "thermal-comfort-index",
            "pedestrian-wind-comfort", "thermal-comfort-statistics", "daylight-availability", "direct-sun-hours", "solar-radiation",
        };

        public readonly object Gate = new object();
        public readonly JObject Root;
        readonly JObject stations;
        readonly string file;

        public Store(string seedPath, string storePath)
        {
            file = storePath;
            Root = (JObject)Parse(File.ReadAllText(storePath != null && File.Exists(storePath) ? storePath : seedPath));
            var weather = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(seedPath)), "weather.json");
            stations = (JObject)Parse(File.ReadAllText(File.Exists(weather) ? weather : Path.Combine(AppContext.BaseDirectory, "weather.json")));
            Root["tokenSecret"] ??= Auth.Hex(32);
            Save();
        }

        public string Secret => (string)Root["tokenSecret"];
        public long TokenLifetime => Root.Value<long?>("tokenLifetimeSeconds") ?? 3600;

        public static JToken Parse(string json)
        {
            using var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
            return JToken.ReadFrom(reader);
        }

        public static string Now() => DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);

        static DateTime Time(JToken value) => DateTime.Parse((string)value ?? "0001-01-01", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);

        static Guid Id(JToken value) => Guid.TryParse((string)value, out var id) ? id : Guid.Empty;

        // The object under name (and key), created when missing.
        public JObject Obj(string name, string key = null)
        {
            if (Root[name] is not JObject node)
                Root[name] = node = new JObject();
            if (key != null && node[key] is not JObject)
                node[key] = new JObject();
            return key == null ? node : (JObject)node[key];
        }

        public void Save()
        {
            if (file != null)
                File.WriteAllText(file, Root.ToString(Formatting.None));
        }

        // An RFC 7234 warning when the plug-in's x-plugin-version is below minimumPluginVersion.
        public string VersionWarning(string pluginVersion)
        {
            var minimum = (string)Root["minimumPluginVersion"];
            if (!Version.TryParse(pluginVersion, out var have) || !Version.TryParse(minimum, out var need) || have >= need)
                return null;
            return $"299 - \"Version {minimum} of the plug-in is available. Please update.\"";
        }

        public JObject OwnedProject(JObject user, string projectId)
        {
            var project = projectId == null ? null : Obj("projects")[projectId] as JObject;
            return (string)project?["id"] == (string)user["id"] ? project : null;
        }

        static void Touch(JObject project, bool invalidates)
        {
            project["dateUpdated"] = Now();
            if (invalidates)
                project["validityTimestamp"] = project["dateUpdated"];
        }

        public Reply UserDocument(JObject user)
        {
            var document = Without(user);
            document["projects"] = new JArray(Obj("projects").Properties().Where(p => (string)p.Value["id"] == (string)user["id"]).Select(p => Without(p.Value, "analysis", "geometries")));
            return Reply.Json(document);
        }

        // Everything under /api/projects/{pid}: the project, its analyses and results, geometries and snapshots.
        public Reply Projects(JObject user, Request r)
        {
            var s = r.Segments;
            var project = OwnedProject(user, s[2]);
            if (project == null)
                return Reply.Error(404, "Project not found");
            var analyses = project["analysis"] as JObject ?? (JObject)(project["analysis"] = new JObject());
            var results = Obj("results", s[2]);
            var route = s.Length > 5 ? "" : r.Method + " " + string.Join("/", s.Skip(3).Take(1)) + (s.Length > 4 ? "/id" : "");
            var reply = route switch
            {
                "GET " => Reply.Json(project),
                "GET analysis" => Reply.Json(new JArray(results.Properties().Where(p => analyses[p.Name] != null).Select(p => Without(p.Value, "result")))),
                "GET analysis/id" => results[s[4]] != null && analyses[s[4]] != null ? Reply.Json(results[s[4]]) : Reply.Error(404, "No result for this analysis"),
                "PATCH analysis" => Reply.Json(PutAnalysis(analyses, results, r.Json(), analyses)),
                "PUT analysis" => ReplaceAnalyses(project, results, r.Json()),
                "DELETE analysis/id" => Remove(analyses, s[4], results),
                "PUT geometries" => PutGeometries(project, r.Json()),
                "DELETE geometries" => Reply.Json(project["geometries"] = new JObject()),
                "POST snapshots" => Snapshot(project, r.Json()),
                _ => Reply.Error(404, "Not found"),
            };
            if (r.Method != "GET" && reply.Status == 200)
            {
                if (s[3] != "snapshots")
                    Touch(project, s[3] == "geometries");
                Save();
            }
            return reply;
        }

        static Reply Remove(JObject items, string id, JObject results)
        {
            if (!items.Remove(id))
                return Reply.Error(404, "Not found: " + id);
            results?.Remove(id);
            return Reply.Json(new JObject { ["deleted"] = id });
        }

        static JObject CheckAnalysis(JToken item)
        {
            if (item is not JObject analysis || !AnalysisTypes.Contains((string)analysis["type"]))
                throw new BadRequest("Unsupported analysis type: " + item?["type"]);
            return analysis;
        }

        static JObject Without(JToken item, params string[] keys)
        {
            var copy = (JObject)item.DeepClone();
            foreach (var key in keys)
                copy.Remove(key);
            return copy;
        }

        // A known analysis-id keeps its key (and its result while the settings stay); others get a new key.
        static JObject PutAnalysis(JObject analyses, JObject results, JObject analysis, JObject previous)
        {
            CheckAnalysis(analysis);
            var key = Id(analysis["analysis-id"]).ToString();
            if (key == Guid.Empty.ToString() || previous[key] is not JObject old)
                key = Guid.NewGuid().ToString();
            else if (!JToken.DeepEquals(Without(old, "displayName", "analysis-id"), Without(analysis, "displayName", "analysis-id")))
                results.Remove(key);
            analysis["analysis-id"] = key;
            return (JObject)(analyses[key] = analysis);
        }

        static Reply ReplaceAnalyses(JObject project, JObject results, JObject body)
        {
            var items = body["settings"] as JArray ?? throw new BadRequest("\"settings\" must be an array.");
            foreach (var item in items)
                CheckAnalysis(item);
            var analyses = new JObject();
            foreach (JObject item in items)
            {
                if (analyses[Id(item["analysis-id"]).ToString()] != null)
                    item["analysis-id"] = Guid.Empty.ToString();
                PutAnalysis(analyses, results, item, (JObject)project["analysis"]);
            }
            foreach (var gone in results.Properties().Where(p => analyses[p.Name] == null).ToList())
                gone.Remove();
            project["analysis"] = analyses;
            return Reply.Json(analyses);
        }

        // {"geometries": base64 ZIP of a dotbim mesh array}: replaces all of the project's geometry.
        static Reply PutGeometries(JObject project, JObject body)
        {
            var geometries = new JObject();
            foreach (var mesh in Parse(Engine.Unzip((string)body["geometries"] ?? "")) as JArray ?? throw new BadRequest("\"geometries\" must hold a mesh array."))
                geometries[Guid.NewGuid().ToString()] = mesh;
            project["geometries"] = geometries;
            return Reply.Json(new JObject { ["uuid"] = project["uuid"], ["geometries"] = geometries.Count });
        }

        // Needs every analysis run since the last change and a change since the last snapshot.
        Reply Snapshot(JObject project, JObject body)
        {
            var pid = (string)project["uuid"];
            var results = Obj("results", pid);
            if (((JObject)project["analysis"]).Properties().Any(a => results[a.Name] == null || Time(results[a.Name]["lastRun"]) < Time(project["validityTimestamp"])))
                return Reply.Error(400, "There are pending analysis to run.");
            var state = new JObject
            {
                ["analysis"] = project["analysis"],
                ["geometries"] = project["geometries"],
                ["vegetation"] = Obj("vegetation")[(string)project["vegetationId"] ?? ""]?["elements"],
                ["groundMaterials"] = Obj("groundMaterials")[(string)project["groundMaterialsId"] ?? ""]?["elements"],
                ["results"] = new JObject(results.Properties().Select(p => new JProperty(p.Name, p.Value["lastRun"]))),
            };
            var fingerprint = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(state.ToString(Formatting.None))));
            var snapshots = Obj("snapshots")[pid] as JArray ?? (JArray)(Obj("snapshots")[pid] = new JArray());
            if (snapshots.Count > 0 && (string)snapshots.Last["fingerprint"] == fingerprint)
                return Reply.Error(400, "There are no changes since last snapshot, nothing to save.");
            var id = Guid.NewGuid().ToString();
            state["project"] = project.DeepClone();
            snapshots.Add(new JObject { ["uuid"] = id, ["name"] = body["name"], ["description"] = body["description"], ["createdAt"] = Now(), ["fingerprint"] = fingerprint, ["state"] = state });
            return Reply.Text(id);
        }

        public void SaveResult(string projectId, string analysisId, JObject result)
        {
            if (Obj("projects")[projectId]?["analysis"]?[analysisId] == null)
                return;
            Obj("results", projectId)[analysisId] = result;
            Save();
        }

        // The collection (vegetation or groundMaterials) named by id, unless its project belongs to someone else.
        JObject Collection(JObject user, string kind, string id)
        {
            var collection = id == null ? null : Obj(kind)[id] as JObject;
            var owner = (string)collection?["projectId"];
            return owner == null || Obj("projects")[owner] == null || OwnedProject(user, owner) != null ? collection : null;
        }

        // A ground-material collection comes back with the offset it was sent.
        static Reply Document(JObject collection)
        {
            var document = new JObject { ["uuid"] = collection["uuid"], ["elements"] = collection["elements"] };
            if (collection["offset"] != null)
                document["offset"] = collection["offset"];
            return Reply.Json(document);
        }

        Reply Changed(JObject collection)
        {
            if (Obj("projects")[(string)collection["projectId"] ?? ""] is JObject project)
                Touch(project, true);
            Save();
            return Document(collection);
        }

        // POST creates a collection linked to its project; GET, PATCH (upsert), DELETE (ids in the body) use {vid}.
        public Reply Vegetation(JObject user, Request r)
        {
            var s = r.Segments;
            var body = r.Method == "GET" ? null : r.Json();
            var elements = body?["elements"] as JObject;
            if (r.Method == "POST" && s.Length == 2)
            {
                var project = OwnedProject(user, (string)body["projectId"]);
                if (project == null)
                    return Reply.Error(404, "Project not found");
                var created = new JObject { ["uuid"] = Guid.NewGuid().ToString(), ["projectId"] = project["uuid"], ["elements"] = elements ?? new JObject() };
                Obj("vegetation")[(string)created["uuid"]] = created;
                project["vegetationId"] = created["uuid"];
                return Changed(created);
            }
            var collection = s.Length == 3 ? Collection(user, "vegetation", s[2]) : null;
            if (collection == null)
                return Reply.Error(404, "Vegetation collection not found");
            var stored = (JObject)collection["elements"];
            switch (r.Method)
            {
                case "GET":
                    return Document(collection);
                case "PATCH":
                    foreach (var plant in elements?.Properties() ?? throw new BadRequest("\"elements\" must be an object."))
                        stored[plant.Name] = plant.Value;
                    return Changed(collection);
                case "DELETE":
                    foreach (var id in body["vegetationIds"] as JArray ?? new JArray())
                        stored.Remove((string)id);
                    return Changed(collection);
            }
            return Reply.Error(404, "Not found");
        }

        // PUT replaces the collection whose id is "projectId" (all-zero or unknown: a new one, linked to "relatedTo").
        public Reply GroundMaterials(JObject user, Request r)
        {
            var s = r.Segments;
            if (r.Method == "GET" && s.Length == 3)
                return Collection(user, "groundMaterials", s[2]) is JObject found ? Document(found) : Reply.Error(404, "Ground material collection not found");
            if (r.Method != "PUT" || s.Length != 2)
                return Reply.Error(404, "Not found");
            var body = r.Json();
            var elements = body["elements"] as JObject ?? new JObject();
            var collection = Collection(user, "groundMaterials", (string)body["projectId"]);
            if (collection == null)
            {
                var project = OwnedProject(user, (string)body["relatedTo"]);
                if (body["relatedTo"] != null && project == null)
                    return Reply.Error(404, "Project not found");
                collection = new JObject { ["uuid"] = Guid.NewGuid().ToString(), ["projectId"] = project?["uuid"] };
                Obj("groundMaterials")[(string)collection["uuid"]] = collection;
                if (project != null)
                    project["groundMaterialsId"] = collection["uuid"];
            }
            collection["elements"] = elements;
            collection["offset"] = body["offset"];
            return Changed(collection);
        }

        public JObject Station(string weatherId) => weatherId == null ? null : stations[weatherId] as JObject;

        public Reply WeatherData(string weatherId, JObject body) =>
            Station(weatherId) is JObject station ? Reply.Json(Weather.Data(station, body)) : Reply.Error(404, "Weather file not found");
    }
}
