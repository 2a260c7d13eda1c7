using dotbim;
using AlnoVel.Core.Extensions;
using AlnoVel.Geometry;
using AlnoVel.Geometry.Extensions;
using Newtonsoft.Json;
using Speckle.DoubleNumerics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AlnoVel.Models.IndoorSimulation
{
    public class IndoorSimulationStage : DataModelBase
    {
        public const string DefaultName = "Indoor SimStage";

        /// <summary>
        /// The default box runs from the origin to (512, 512, 200); new Vector2(512) sets both X
        /// and Y. It lasts only until the first RefreshBoundary replaces it.
        /// </summary>
        public static readonly Bounds DefaultStageBounds = new Bounds(Vector3.Zero, new Vector3(new Vector2(512), 200));

        [JsonProperty("name", Order = NameOrder)]
        public string Name { get; set; }

        [JsonProperty("containingStructureId")]
        public Guid ContainingStructureId { get; set; }

        /// <summary>
        /// Replace makes the JSON reader build a new dictionary instead of adding entries into the
        /// one the constructor created.
        /// </summary>
        [JsonProperty("barriers", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        private Dictionary<Guid, BarrierEntity> _barriers { get; set; }
               
        [JsonProperty("openings", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        private Dictionary<Guid, OpeningEntity> _openings { get; set; }

        [JsonProperty("spatialVolumes", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        private Dictionary<Guid, SpatialVolumeEntity> _spatialVolumes { get; set; }
       
        /// <summary>
        /// A private, JSON-only view of the Boundary field, so the box is stored under
        /// stageBoundary with lowercase keys through BoundsLowercaseConverter.
        /// </summary>
        [JsonProperty("stageBoundary")]
        [JsonConverter(typeof(BoundsLowercaseConverter))]
        private Bounds _boundary { get => Boundary; set => Boundary = value; }

        /// <summary>
        /// This is a field rather than a property so that Boundary.Encapsulate in RefreshBoundary
        /// changes the stored struct. Through a property getter it would grow a copy and the stage
        /// would not change.
        /// </summary>
        [JsonIgnore]
        public Bounds Boundary;
        
        [JsonProperty("geoLocation")]
        public GeoLocation GeoLocation { get; private set; }

        public override bool ShouldSerializeUUIDAsString() => true;

        [JsonIgnore]
        public double StageHeading { get; set; } = 0.0;        

        /// <summary>
        /// These are read-only views over the private dictionaries. Changes go through the Set, Add
        /// and Clear methods, which refresh the boundary.
        /// </summary>
        [JsonIgnore]
        public IReadOnlyDictionary<Guid, BarrierEntity> Barriers => _barriers;

        [JsonIgnore]
        public IReadOnlyDictionary<Guid, OpeningEntity> Openings => _openings;

        [JsonIgnore]
        public IReadOnlyDictionary<Guid, SpatialVolumeEntity> SpatialVolumes => _spatialVolumes;

        [JsonIgnore]
        public Vector3 StageOrigin { get; set; } = Vector3.Zero;
               
        public IndoorSimulationStage()
        {
			SetUUID(Guid.NewGuid());

            _barriers = new Dictionary<Guid, BarrierEntity>();
            _openings = new Dictionary<Guid, OpeningEntity>();
            _spatialVolumes = new Dictionary<Guid, SpatialVolumeEntity>();

            _boundary = DefaultStageBounds;
        }

        public void SetBarriers(IEnumerable<BarrierEntity> barriers)
        {
            // The old barriers are cleared before the input is checked, so a null or empty
            // sequence leaves the stage with no barriers.
            ClearBarriers();
            if (barriers == null || barriers.Any() == false)
            {
                return;
            }
            // ToDictionary throws if two barriers share a UUID. The stage is then left with the
            // cleared, empty dictionary.
            _barriers = barriers.ToDictionary(k => k.UUID.Value, b => b);
            RefreshBoundary();
        }

        public void AddBarriers(IEnumerable<BarrierEntity> barriers)
        {
            // The sequence must not be null. An entity whose UUID is already present replaces the
            // stored one, so the last duplicate wins.
            foreach (var b in barriers)
            {
                _barriers[b.UUID.Value] = b;
            }
            RefreshBoundary();
        }

        public void ClearBarriers() 
        {
            _barriers.Clear();
            RefreshBoundary();
        }

        public void SetOpenings(IEnumerable<OpeningEntity> openings)
        {
            ClearOpenings();
            if (openings == null || openings.Any() == false)
            {
                return;
            }
            _openings = openings.ToDictionary(k => k.UUID.Value, o => o);
            RefreshBoundary();
        }

        public void AddOpenings(IEnumerable<OpeningEntity> openings)
        {
            foreach (var b in openings)
            {
                _openings[b.UUID.Value] = b;
            }
            RefreshBoundary();
        }

        public void ClearOpenings() 
        { 
            _openings.Clear();
            RefreshBoundary();
        }

        public void SetSpatialVolumes(IEnumerable<SpatialVolumeEntity> spatials)
        {
            ClearSpatialVolumes();
            if (spatials == null || spatials.Any() == false)
            {
                return;
            }
            _spatialVolumes = spatials.ToDictionary(k => k.UUID.Value, o => o);
            RefreshBoundary();
        }

        public void AddSpatialVolumes(IEnumerable<SpatialVolumeEntity> spatials)
        {
            foreach (var b in spatials)
            {
                _spatialVolumes[b.UUID.Value] = b;
            }
            RefreshBoundary();
        }

        public void ClearSpatialVolumes()
        {
            _spatialVolumes.Clear();
            RefreshBoundary();
        }

        /// <summary>
        /// The box is rebuilt starting from Bounds.Empty, so it always includes the origin. Only
        /// barriers and openings that report HasGeometry are taken in, and spatial volumes never
        /// widen it. For example, a single wall spanning x 10 to 20 gives a boundary from x 0 to
        /// 20, and with no geometry at all the result is a zero-size box at the origin.
        /// </summary>
        public void RefreshBoundary()
        {
            Boundary = Bounds.Empty;
            foreach (var b in Barriers.Values)
            {
                if (b.HasGeometry)
                {
                    // HasGeometry is tested first because ToInfraMesh returns null when no
                    // geometry container is set.
                    Boundary.Encapsulate(b.ToInfraMesh().GetBoundingBox());
                }
            }
            foreach (var f in Openings.Values)
            {
                if (f.HasGeometry)
                {
                    Boundary.Encapsulate(f.ToInfraMesh().GetBoundingBox());
                }
            }
        }

        public void SetGeoLocation(GeoLocation geoLocation)
        {
            GeoLocation = geoLocation;
        }

        public dotbim.File ToDotbimFile()
        {
            // Alpha is set after conversion: barriers are the most opaque (160), openings lighter
            // (50) and spatial volumes the faintest (20).
            var barrierColor = Colors.Red.ToDotbimColor();
            var openingColor = Colors.Green.ToDotbimColor();
            var spatialColor = Colors.Blue.ToDotbimColor();
            barrierColor.A = 160;
            openingColor.A = 050;
            spatialColor.A = 020;

            var f = new dotbim.File();
            f.Meshes = new List<dotbim.Mesh>();
            f.Elements = new List<dotbim.Element>();
            f.Info = new Dictionary<string, string>();

            // A mesh with ID 0 (no ID yet, or the first mesh of a file read from disk) gets a new
            // ID above every ID in use, so each element points at its own mesh.
            var meshId = 1 + _barriers.Values.Concat<SimulationEntity>(_openings.Values).Concat(_spatialVolumes.Values)
                .Where(e => e.PayloadCategory == GeometryContainer.GeometryPayloadCategory.DotbimMesh)
                .Select(e => e.GetGeometryPayload()).OfType<dotbim.Mesh>().Select(m => m.MeshId).DefaultIfEmpty(0).Max();
            // With existing mesh IDs 0, 3 and 5 the counter starts at 6, so two unnumbered meshes
            // become 6 and 7. With no dotbim meshes at all it starts at 1.
            foreach (var kvp in _barriers)
            {
                var uuid = kvp.Key;
                var entity = kvp.Value;
                // Any entity without a dotbim mesh payload aborts the whole export. This includes
                // an entity with no geometry at all, whose PayloadCategory reads as Undefined.
                if (entity.PayloadCategory != GeometryContainer.GeometryPayloadCategory.DotbimMesh)
                    throw new NotImplementedException($"Export to dotbim file is not implemented for this payload category: {entity.PayloadCategory}");
                // An entity in the DotbimMesh category whose payload is not a dotbim.Mesh is
                // skipped without an element.
                if (entity.GetGeometryPayload() is dotbim.Mesh mesh)
                {
                    // The counter is shared across all three loops, so new IDs stay unique over
                    // barriers, openings and volumes together.
                    if (mesh.MeshId == 0)
                        mesh.MeshId = meshId++;
                    var element = new dotbim.Element()
                    {
                        Guid = uuid.ToString(),
                        MeshId = mesh.MeshId,
                        Type = $"Barrier/{entity.Category}",
                        Vector = entity.Position.ToDotbimVector(),
                        Rotation = entity.Rotation.ToDotbimRotation(),
                        Color = barrierColor
                    };
                    element.Info = new Dictionary<string, string>();
                    // The mesh ID is appended to the name, so an entity named Wall with mesh 6 is
                    // exported as Wall6.
                    element.Info.Add("Name", $"{entity.Name}{mesh.MeshId}");
                    f.Elements.Add(element);
                    // Each element adds its own mesh entry, so meshes and elements are added in
                    // pairs.
                    f.Meshes.Add(mesh);
                }
            }

            foreach (var kvp in _openings)
            {
                var uuid = kvp.Key;
                var entity = kvp.Value;
                if (entity.PayloadCategory != GeometryContainer.GeometryPayloadCategory.DotbimMesh)
                    throw new NotImplementedException($"Export to dotbim file is not implemented for this payload category: {entity.PayloadCategory}");
                if (entity.GetGeometryPayload() is dotbim.Mesh mesh)
                {
                    if (mesh.MeshId == 0) // same as above.
                        mesh.MeshId = meshId++;
                    var element = new dotbim.Element()
                    {
                        Guid = uuid.ToString(),
                        MeshId = mesh.MeshId,
                        Type = $"Opening/{entity.Category}",
                        Vector = entity.Position.ToDotbimVector(),
                        Rotation = entity.Rotation.ToDotbimRotation(),
                        Color = openingColor
                    };
                    element.Info = new Dictionary<string, string>();
                    element.Info.Add("Name", $"{entity.Name}{mesh.MeshId}");
                    f.Elements.Add(element);
                    f.Meshes.Add(mesh);
                }
            }

            // Spatial volumes are exported like the others, even though they never shape Boundary.
            foreach (var kvp in _spatialVolumes)
            {
                var uuid = kvp.Key;
                var entity = kvp.Value;
                if (entity.PayloadCategory != GeometryContainer.GeometryPayloadCategory.DotbimMesh)
                    throw new NotImplementedException($"Export to dotbim file is not implemented for this payload category: {entity.PayloadCategory}");
                if (entity.GetGeometryPayload() is dotbim.Mesh mesh)
                {
                    if (mesh.MeshId == 0) // same as above.
                        mesh.MeshId = meshId++;
                    var element = new dotbim.Element()
                    {
                        Guid = uuid.ToString(),
                        MeshId = mesh.MeshId,
                        Type = $"SpatialVolume/{entity.Category}",
                        Vector = entity.Position.ToDotbimVector(),
                        Rotation = entity.Rotation.ToDotbimRotation(),
                        Color = spatialColor
                    };
                    element.Info = new Dictionary<string, string>();
                    element.Info.Add("Name", $"{entity.Name}{mesh.MeshId}");
                    f.Elements.Add(element);
                    f.Meshes.Add(mesh);
                }
            }

            return f;
        }

        /// <summary>
        /// Builds a stage from a dotbim file. Each element's type text before the first '/' chooses
        /// the entity kind, and the text after it is handed on as the subtype. Categories are tried
        /// as opening, then barrier, then spatial volume, so the first match wins. Elements whose
        /// mesh is missing or whose type maps to no category are dropped.
        /// </summary>
        public static IndoorSimulationStage? CreateFromBonsaiDotbim(string bonsaiBimFilePath)
        {
            // The existence check comes first so that a missing file raises FileNotFoundException
            // with the path before dotbim tries to read it.
            if (!System.IO.File.Exists(bonsaiBimFilePath))
            {
                throw new FileNotFoundException($"File '{bonsaiBimFilePath}' was not found.", bonsaiBimFilePath);
            }

            var file = dotbim.File.Read(bonsaiBimFilePath);

            var sim = new IndoorSimulationStage();
            // A path ending in office.bim gives the name "office - INDSIM Stage".
            sim.Name = Path.GetFileNameWithoutExtension(bonsaiBimFilePath) + " - INDSIM Stage";

            var barriers = new List<BarrierEntity>();
            var openings = new List<OpeningEntity>();
            var volumes = new List<SpatialVolumeEntity>();

            foreach (var element in file.Elements)
            {
                // The first mesh with the element's MeshId is used. With no Meshes list, or no
                // matching mesh, the element is skipped.
                var mesh = file.Meshes?.FirstOrDefault(m => m.MeshId == element.MeshId);
                
                if (mesh != null)
                {
                    var bakedMesh = GeometryContainer.FromDotbimMesh(mesh);
                    // The element's placement goes onto the geometry container, and the entity's
                    // Position and Rotation then report it.
                    bakedMesh.Position = element.Vector.ToVector3();
                    bakedMesh.Rotation = element.Rotation.ToQuaternion();

                    SimulationEntity? simEntity = null;
                    
                    // Split always returns at least one part, so cats[0] exists. For "A/B/C" the
                    // kind is "A" and the subtype "B", and any further parts are ignored.
                    var cats = element.Type.Split('/');
                    var subtype = cats.Length > 1 ? cats[1] : null;

                    if (IfcCategoryMapper.TryGetOpeningCategory(cats[0], out var openingCategory, subtype))
                    {
                        simEntity = new OpeningEntity(openingCategory, bakedMesh);
                        openings.Add(simEntity as OpeningEntity);
                    } 
                    else if (IfcCategoryMapper.TryGetBarrierCategory(cats[0], out var barrierCategory, subtype))
                    {
                        simEntity = new BarrierEntity(barrierCategory, bakedMesh);
                        barriers.Add(simEntity as BarrierEntity);
                    }
                    else if (IfcCategoryMapper.TryGetSpatialVolumeCategory(cats[0], out var volumeCategory, subtype))
                    {
                        simEntity = new SpatialVolumeEntity(volumeCategory, bakedMesh);
                        volumes.Add(simEntity as SpatialVolumeEntity);
                    }
                    if (simEntity != null)
                    {
                        // Without a Name entry, the full type text, including any subtype, becomes
                        // the entity name.
                        if (element.Info.TryGetValue("Name", out var name))
                        {
                            simEntity.Name = name;
                        }
                        else
                        {
                            simEntity.Name = element.Type;
                        }
                    }
                }
            }

            // Each Add call refreshes the boundary even for an empty list, so the constructor's
            // default box is always replaced. With nothing importable, the boundary ends as
            // Bounds.Empty.
            sim.AddBarriers(barriers);
            sim.AddOpenings(openings);
            sim.AddSpatialVolumes(volumes);

            return sim;
        }
    } // class IndoorSimulationStage

    public class OpeningEntity : SimulationEntity, IGeometryProvider
    {
        public const string DefaultName = "Opening";

        /// <summary>
        /// JSON reads and writes the category as text. The setter parses case-insensitively, and
        /// Enum.TryParse also accepts numeric text.
        /// </summary>
        [JsonProperty("category")]
        private string CategoryAsString
        {
            get => Category.ToStringLower();

            set
            {
                if (Enum.TryParse<OpeningCategory>(value, ignoreCase: true, out var category))
                {
                    Category = category;
                }
                else
                {
                    // An unknown string sets the category to Undefined before throwing, so the
                    // value is reset even when the exception is caught.
                    Category = OpeningCategory.Undefined;
                    throw new ArgumentException($"Unknown opening category string '{value}'");
                }
            }
        }

        [JsonProperty("openable")]
        public bool IsOpenable { get; set; }

        [JsonProperty("openingFactor")]
        public float OpeningFactor { get; set; }

        [JsonProperty("openingArea")]
        public double OpeningArea { get; set; }

        [JsonIgnore]
        public OpeningCategory Category { get; private set; }

        /// <summary>
        /// This is the base for the public constructors: every opening starts with the default name
        /// and an opening factor of 1.
        /// </summary>
        private OpeningEntity()
        {            
            Name = DefaultName;
            OpeningFactor = 1.0f; 
        }
        public OpeningEntity(OpeningCategory category) : this()
        {            
            Category = category;
        }

        /// <summary>
        /// Chains through the category constructor to the private one, then attaches the geometry.
        /// A null geometry is ignored by SetGeometry, leaving the entity without geometry.
        /// </summary>
        public OpeningEntity(OpeningCategory category, GeometryContainer geometry) : this(category)
        {
            Category = category;
            SetGeometry(geometry);            
        }

    } // class OpeningEntity

    /// <summary>
    /// The base for all stage entities. It holds a name, a material id and one GeometryContainer,
    /// and exposes the container's placement and payload through IGeometryProvider.
    /// </summary>
    public abstract class SimulationEntity : DataModelBase, IGeometryProvider
    {
        [JsonProperty("name", Order = NameOrder)]
        public string Name { get; set; }

        [JsonProperty("materialId")]
        public virtual Guid MaterialId { get; set; }

        [JsonProperty("geometry")]
        [JsonConverter(typeof(GeometryContainerConverter))]
        private GeometryContainer _geometryContainer { get; set; }
               
        public SimulationEntity() : base()
        {
            // Each entity gets its identifier from UniqueId.Create when constructed. The stage
            // keys its dictionaries by this UUID.
            SetUUID(UniqueId.Create());
        }

        #region IGeometryProvider

        /// <summary>
        /// Without a container, Position is the origin and Rotation is the identity.
        /// </summary>
        [JsonIgnore]
        public Vector3 Position => _geometryContainer?.Position ?? Vector3.Zero;

        [JsonIgnore]
        public Quaternion Rotation => _geometryContainer?.Rotation ?? Quaternion.Identity;

        [JsonIgnore]
        public GeometryContainer.GeometryPayloadCategory PayloadCategory => _geometryContainer?.Category ?? GeometryContainer.GeometryPayloadCategory.Undefined;

        /// <summary>
        /// True only for a dotbim mesh with at least one coordinate, or for a dotbim file whose
        /// first mesh has coordinates. A null Coordinates list makes the lifted comparison false
        /// rather than throwing.
        /// </summary>
        [JsonIgnore]
        public bool HasGeometry
        {
            get
            {
                if (_geometryContainer == null)
                {
                    return false;
                }

                switch (PayloadCategory)
                {
                    case GeometryContainer.GeometryPayloadCategory.DotbimMesh:
                        if (TryGetGeometry<dotbim.Mesh>(out var m))
                        {
                            return m.Coordinates?.Count > 0;
                        }
                        break;

                    case GeometryContainer.GeometryPayloadCategory.DotbimFile:
                        if (TryGetGeometry<dotbim.File>(out var f))
                        {
                            if (f.Meshes?.Count > 0)
                            {
                                var fm = f.Meshes.First();
                                return fm.Coordinates?.Count > 0;
                            }
                        }
                        break;

                    case GeometryContainer.GeometryPayloadCategory.Undefined:
                    default:
                        break;
                }

                return false;
            }
        }

        [JsonIgnore]
        public Type? PayloadType => _geometryContainer?.PayloadType;

        /// <summary>
        /// On null it returns false and keeps the current geometry. A GeometryContainer is stored
        /// as given, and any other class is wrapped by GeometryContainer.From&lt;T&gt;.
        /// </summary>
        public bool SetGeometry<T>(T geometry) where T : class
        {
            if (geometry == null)
                return false;
            if (geometry is GeometryContainer c)
            {
                _geometryContainer = c;
                return true;
            }

            _geometryContainer = GeometryContainer.From<T>(geometry);
            return true;
        }

        /// <summary>
        /// Any exception from GetPayload, including one caused by a missing container, is written
        /// to standard error and turned into false, with geometry left at default.
        /// </summary>
        public bool TryGetGeometry<T>(out T geometry) where T : class
        {
            geometry = default;
            try
            {
                geometry = _geometryContainer.GetPayload<T>();
                return true;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"Exception while retrieving geometry: {e}");
                return false;
            }
        }

        public object GetGeometryPayload()
        {
            if (_geometryContainer.PayloadType == typeof(dotbim.Mesh))
            {
                return _geometryContainer.GetPayload<dotbim.Mesh>();
            }
            else if (_geometryContainer.PayloadType == typeof(dotbim.File))
            {
                return _geometryContainer.GetPayload<dotbim.File>();
            }
            return null;
        }

        public InfraMesh ToInfraMesh()
        {
            return _geometryContainer?.ToInfraMesh();
        }

        #endregion
    } // class SimulationEntity
    
    public class SpatialVolumeEntity : SimulationEntity, IGeometryProvider
    {
        public const string DefaultName = "SpatialVolume";

        [JsonProperty("category")]
        private string CategoryAsString
        {
            get => Category.ToStringLower();

            set
            {
                if (Enum.TryParse<SpatialVolumeCategory>(value, ignoreCase: true, out var category))
                {
                    Category = category;
                }
                else
                {
                    // An unknown string sets the category to Unknown before throwing, so the value
                    // is reset even when the exception is caught.
                    Category = SpatialVolumeCategory.Unknown;
                    throw new ArgumentException($"Unknown spatial volume category string '{value}'");
                }
            }
        }

        /// <summary>
        /// Both sets stay null after construction and get values only when JSON fills them through
        /// the private setters.
        /// </summary>
        [JsonProperty("boundaryIds")]
        public HashSet<Guid> BoundarayEntityIds { get; private set; }

        [JsonProperty("containedIds")]
        public HashSet<Guid> ContainedEntityIds { get; private set; }

        /// <summary>
        /// Always reads as Guid.Empty, whatever the base property would hold.
        /// </summary>
        [JsonIgnore]
        public override Guid MaterialId => Guid.Empty;

        [JsonIgnore]
        public SpatialVolumeCategory Category { get; private set; }

        private SpatialVolumeEntity()
        {
            Name = DefaultName;
        }

        public SpatialVolumeEntity(SpatialVolumeCategory category) : this()
        {
            Category = category;
        }

        public SpatialVolumeEntity(SpatialVolumeCategory category, GeometryContainer geometry) : this(category)
        {
            Category = category;
            SetGeometry(geometry);
        }
    } // class SpatialVolumeEntity
} // namespace AlnoVel.Models.IndoorSimulation
