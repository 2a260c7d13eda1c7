/*
 * Wraps one piece of dotbim geometry, either a whole file or a single mesh, together with a
 * placement made of a position and a rotation, and carries it through JSON. The static factories
 * choose the private payload wrapper and set the matching Category. Every reader of the geometry
 * (GetPayload, PayloadType, ToInfraMesh) dispatches on that wrapper or on Category, so the two
 * must stay in step. The placement is stored beside the geometry rather than baked into it.
 * GetPayload applies it to meshes only on request, while TransformInPlace rewrites mesh
 * coordinates and leaves the placement unchanged.
 */
using System;
using dotbim;
using AlnoVel.Core.Models;
using AlnoVel.Geometry;
using AlnoVel.Geometry.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Speckle.DoubleNumerics;
using System.Linq;
using System.Runtime.Serialization;

namespace AlnoVel.Models.IndoorSimulation
{
    public class GeometryContainer : DataModelBase
    {
        [JsonProperty("kind")]
        public GeometryPayloadCategory Category { get; private set; }

        /// <summary>
        /// Typed as the interface so one field can hold either wrapper; the code below tells them
        /// apart by pattern matching on the concrete private class.
        /// </summary>
        [JsonProperty("payload")]
        private IGeometryPayload _payload;

        [JsonIgnore]
        public Type PayloadType
        {
            get
            {
                // Reports the dotbim type that GetPayload<T> accepts for this payload, so a caller
                // can pick T before asking for the geometry.
                if (_payload is DotbimMeshPayload)
                {
                    return typeof(dotbim.Mesh);
                }
                if (_payload is DotbimFilePayload)
                {
                    return typeof(dotbim.File);
                }
                throw new InvalidOperationException("Unhandled payload type: " + _payload.GetType().FullName);
            }
        }

        /// <summary>
        /// Converts between the serialized Position and the public Vector3.
        /// </summary>
        [JsonProperty("position")]
        private Position _vector3PositionAsPosition
        {
            // Assigning Vector3 to Position and back compiles only through conversions between the
            // two types, so the JSON carries the Position shape while code works with Vector3.
            get => Position;
            set { Position = value; }
        }

        [JsonIgnore]
        public Vector3 Position { get; set; }

        [JsonProperty("rotation")]
        [JsonConverter(typeof(QuaternionLowercaseConverter))]
        public Quaternion Rotation { get; set; } = Quaternion.Identity;


        public static GeometryContainer From<T>(T data) where T : class
        {
            Type dataType = typeof(T);
            // Dispatches on the compile-time type argument, not on the runtime type of data, so a
            // dotbim.Mesh passed with T inferred as object lands in the throwing branch.
            if (dataType == typeof(dotbim.File))
            {
                return FromDotbimFile(data as dotbim.File);
            }
            else if (dataType == typeof(dotbim.Mesh))
            {
                return FromDotbimMesh(data as dotbim.Mesh);
            }
            else
            {
                throw new InvalidOperationException("Input data is of invalid type "+typeof(T).Name);
            }
        }

        public static GeometryContainer FromDotbimFile(dotbim.File file)
        {
            var payload = new DotbimFilePayload(file);
            return new GeometryContainer(GeometryPayloadCategory.DotbimFile, payload);
        }

        public static GeometryContainer FromDotbimMesh(dotbim.Mesh mesh)
        {
            var payload = new DotbimMeshPayload(mesh);
            return new GeometryContainer(GeometryPayloadCategory.DotbimMesh, payload);
        }


        /// <summary>
        /// Category and payload are taken independently here. The factories keep them matched, and
        /// ToInfraMesh relies on that when it calls GetPayload for the type that Category names.
        /// </summary>
        public GeometryContainer(GeometryPayloadCategory category, IGeometryPayload payload)
        {
            Category = category;
            _payload = payload;
        }

        private sealed class DotbimFilePayload : IGeometryPayload
        {
            public dotbim.File Value { get; }
            public DotbimFilePayload(dotbim.File value) => Value = value;
        }

        private sealed class DotbimMeshPayload : IGeometryPayload
        {
            public dotbim.Mesh Value { get; }
            public DotbimMeshPayload(dotbim.Mesh value) => Value = value;
        }

        /// <summary>
        /// These member values are what StringEnumConverter reads and writes for the kind field,
        /// and they equal the literal strings that GeometryContainerConverter writes.
        /// </summary>
        [DataContract]
        [JsonConverter(typeof(StringEnumConverter))]
        public enum GeometryPayloadCategory
        {
            [EnumMember(Value = "undefined")]
            Undefined,
            [EnumMember(Value = "dotbimFile")]
            DotbimFile,
            [EnumMember(Value = "dotbimMesh")]
            DotbimMesh
        }

        public override string ToString()
        {
            this.Serialize(Formatting.Indented);
            return $"GeometryContainer: {PayloadType}, Pos: {Position}, Rotation {Rotation.ToEulerAnglesDegrees()}, UUID: {UUID}";
        }

        public T GetPayload<T>(bool applyTransform = false) where T : class
        {
            // The type match is exact: T must be dotbim.File for a file payload and dotbim.Mesh
            // for a mesh payload, otherwise the call throws before any transform is considered.
            T payload = _payload switch
            {
                DotbimFilePayload dotbimFilePayload => typeof(T) == typeof(dotbim.File)
                                                            ? dotbimFilePayload.Value as T
                                                            : throw new InvalidOperationException("Payload is of type " + _payload.GetType().Name + ", not " + typeof(T).Name),

                DotbimMeshPayload dotbimMeshPayload => typeof(T) == typeof(dotbim.Mesh)
                                                            ? dotbimMeshPayload.Value as T
                                                            : throw new InvalidOperationException("Payload is of type " + _payload.GetType().Name + ", not " + typeof(T).Name),

                _ => throw new InvalidOperationException("Payload is of type " + _payload.GetType().Name + ", not " + typeof(T).Name)
            };
            // When no transform is asked for, or the placement is a zero position with identity
            // rotation, the stored object itself is returned, so changes to it alter this
            // container's geometry.
            if (!applyTransform || (Position == Vector3.Zero && Rotation == Quaternion.Identity))
            {
                return payload;
            }

            // Rotation is multiplied before translation, so under the row-vector convention of
            // these numerics types each point is first rotated about the origin and then shifted
            // by Position; a quarter turn about Z taking X to Y with Position (10,0,0) sends
            // (1,0,0) to (10,1,0).
            var matrix = Matrix4x4.CreateFromQuaternion(Rotation) * Matrix4x4.CreateTranslation(Position);
            switch (payload)
            {
                case dotbim.Mesh mesh:
                    return mesh.GetTransformed(matrix) as T;
                case dotbim.File file:
                    // A file payload can be returned untransformed, but asking for its placement
                    // to be applied throws once that placement is not identity.
                    throw new NotSupportedException("Transforming a dotbim file payload is not supported.");
                default:
                    return payload;
            }
        }
        #region matrix operations
        /// <summary>
        /// Transform the geometric data in place.
        /// </summary>
        /// <param name="matrix">The transform to apply.</param>

        public void TransformInPlace(Matrix4x4 matrix)
        {
            // Only the coordinates change; Position and Rotation are kept, so a later
            // GetPayload(true) applies them on top of the new coordinates.
            if (_payload == null || matrix == Matrix4x4.Identity)
            {
                return;
            }
            switch (_payload)
            {
                case DotbimMeshPayload dotbimMeshPayload:
                    var mesh = dotbimMeshPayload.Value;
                    // The flat x,y,z list is expanded into points with the matrix applied, then
                    // flattened back into the same stored layout; file payloads match no case and
                    // stay unchanged.
                    var coords = mesh.Coordinates.ToVector3List(matrix);
                    mesh.Coordinates = coords.ToFlatDoubleList();
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Converts the geometric data to a single <see cref="InfraMesh"/>.
        /// </summary>
        /// <returns>A merged mesh, or null if not available</returns>

        public InfraMesh ToInfraMesh()
        {
            // Geometry is fetched without applying Position or Rotation, so the merged mesh is in
            // the payload's own coordinates.
            switch(Category)
            {
                case GeometryPayloadCategory.DotbimFile:
                    var elements = InfraElement.FromDotbimFile(GetPayload<dotbim.File>());
                    // A file is split into its elements, each element's meshes are merged into
                    // one, and those per-element meshes are merged again into a single result.
                    return InfraMesh.MergeMeshes(elements.Select(e => e.GetMergedMesh(false)));

                case GeometryPayloadCategory.DotbimMesh:
                    return new InfraMesh(GetPayload<dotbim.Mesh>());
                default:
                    // Undefined, the enum's zero value, has no geometry to convert and yields
                    // null.
                    return null;

            }
        }
    }
}
