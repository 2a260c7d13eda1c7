using dotbim;
using AlnoVel.Core.Extensions;
using AlnoVel.Geometry.Extensions;
using AlnoVel.Models;
using Speckle.DoubleNumerics;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace AlnoVel.Geometry
{
    /// <summary>
    /// A simple class to temporarily store mesh data, mostly for visualizations.
    /// </summary>
    public class InfraMesh : IHasUserProperties
    {
        public const int DefaultRoundingDigits = 8; //yes i'm aware that's overkill
        private UniqueId _uuid;
        private List<Vector3> _vertices;    //Vertices (V) of the mesh, there is one normal (N) per vertex
        private List<Vector3> _normals;     //Normals corresponding to Vertices
        private List<int> _indices;         //If the category is Trimesh, 3 indices (A, B, C) represent an individual triangle, in Sequence
        private List<Triangle> _triangles;  //If the mesh category is Pointcloud, then a single index is used to represent a point
        private List<ColorHDR> _vertexColors;
        private List<Vector2> _uv0;
        private MeshCategory _category;

        public UniqueId UUID { get { return _uuid; } }
        public IReadOnlyList<Vector3> Vertices => _vertices;
        public IReadOnlyList<Vector3> Normals => _normals;
        /// <summary>
        /// Mesh geometry that can be converted to a vertex-normal representation
        /// </summary>
        public IReadOnlyList<int> Indices => _indices;
        /// <summary>
        /// Mesh geometry that can NOT be converted to a vertex-normal representation
        /// </summary>
        public IReadOnlyList<Triangle> Triangles => _triangles;
        public IReadOnlyList<ColorHDR> VertexColors => _vertexColors;
        public IReadOnlyList<Vector2> UV0 => _uv0;

        public bool HasVertices => _vertices?.Count() > 0;
        public bool HasNormals => _normals?.Count() > 0;
        public bool HasTriangles => _triangles?.Count() > 0;
        public bool HasVertexColors => _vertexColors?.Count() > 0;
        public bool HasUV0 => _uv0?.Count() > 0;

        /// <summary>
        /// Unified color representation for meshes
        /// </summary>
        public ColorRGBA BaseColor { get; set; } = Colors.LiteGray.ToRGBA();

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public IDictionary<string, object> UserProperties { get; set; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        //ctors
        public InfraMesh()
        {
            // Every mesh, including clones and merge results, receives a freshly created
            // identifier rather than inheriting one.
            SetUUID(UniqueId.Create());
            _vertices = new List<Vector3>();
            _normals = new List<Vector3>();
            _indices = new List<int>();
            _triangles = new List<Triangle>();
            _vertexColors = new List<ColorHDR>();
            _uv0 = new List<Vector2>();
            _category = MeshCategory.Undefined;
        }
        /// <summary>
        /// Constructor for legacy conversion from the dotbim.Mesh class
        /// </summary>
        /// <param name="dotMesh"></param>
        public InfraMesh(dotbim.Mesh dotMesh) : this()
        {
            _category = MeshCategory.TriMesh;
            // Convert coordinates to vertices (3 coordinates per vertex)
            for (int i = 2; i < dotMesh.Coordinates.Count; i += 3)
            {
                var x = dotMesh.Coordinates[i - 2];
                var y = dotMesh.Coordinates[i - 1];
                var z = dotMesh.Coordinates[i];

                var vertex = new Vector3(x, y, z);
                _vertices.Add(vertex);
            }

            // Convert indices to triangles
            _indices.AddRange(dotMesh.Indices);
            // Triangles are built from complete index triples only, while _indices keeps every raw
            // index, so the two lists can disagree in length after this loop.
            for (int i = 2; i < dotMesh.Indices.Count; i += 3)
            {
                int indexA = dotMesh.Indices[i - 2];
                int indexB = dotMesh.Indices[i - 1];
                int indexC = dotMesh.Indices[i];

                // Validate indices
                if (indexA < _vertices.Count && indexB < _vertices.Count && indexC < _vertices.Count)
                {
                    var triangle = new Triangle
                    {
                        A = indexA,
                        B = indexB,
                        C = indexC
                    };
                    _triangles.Add(triangle);
                }
            }

            //Retain mesh Id data from original dotbim
            this.UserProperties[PropertyNames.DotbimMeshId] = dotMesh.MeshId;
        }

        /// <summary>
        /// Copies this instance of an InfraMesh into a new instance
        /// </summary>
        /// <returns></returns>
        public InfraMesh DeepClone()
        {
            InfraMesh clone = new InfraMesh();

            // Perform shallow copies of _vertices, _indices, _triangles, _color.
            // Note: If you intend deep copies of these, implement a Clone method in those classes and call them here.
            clone._vertices = new List<Vector3>(this._vertices);
            clone._normals = new List<Vector3>(this._normals);
            clone._indices = new List<int>(this._indices);
            clone._triangles = new List<Triangle>(this._triangles);
            clone._vertexColors = new List<ColorHDR>(this._vertexColors);
            clone._uv0 = new List<Vector2>(this._uv0);
            clone._category = this._category;
            clone.BaseColor = this.BaseColor;
            // DeepClone UserProperties if it's a Dictionary<string, object>
            // WARNING: This does not cover the scenario where complex objects could be cloned by copy constructors, etc.
            try
            {
                // When UserProperties is not a plain Dictionary<string, object>, the cast yields
                // null and the clone ends up with null UserProperties instead of the fresh empty
                // dictionary.
                clone.UserProperties = (this.UserProperties as Dictionary<string, object>)?.DeepClone();
            }
            catch (NotSupportedException ex)
            {
                // On failure the clone keeps the empty case-insensitive dictionary made by the
                // constructor, so the clone still succeeds but without properties.
                Console.Error.WriteLine("DeepClone: cannot clone unsupported object on userproperties, userproperties will not be cloned. Exception message " + ex.Message);
            }
            return clone;
        }

        /// <summary>
        /// Copies this InfraMesh instance and applies a transformation to the new instance.
        /// </summary>
        /// <param name="matrix"></param>
        /// <returns></returns>
        public InfraMesh DeepCloneAndTransform(Matrix4x4 matrix)
        {
            InfraMesh clone = this.DeepClone();
            clone.Transform(matrix);
            return clone;
        }

        /// <summary>
        /// Transform this instance of InfraMesh by a given matrix
        /// NOTE: This performs an in-place transformation
        /// </summary>
        /// <param name="matrix"></param>
        public void Transform(Matrix4x4 matrix)
        {
            // Skipping the identity matrix avoids a pass over every vertex when nothing would
            // change.
            if (matrix == Matrix4x4.Identity)
                return;

            GeometryHelper.TransformPointsInPlace(_vertices, matrix);
            // Normals turn with the rotation part of the matrix, so they keep matching the geometry.
            if (HasNormals && Matrix4x4.Decompose(matrix, out _, out var rotation, out _))
                _normals = _normals.Select(n => Vector3.Transform(n, rotation)).ToList();
        }

        /// <summary>
        /// Processes indices into a common format, merging indices for a Trimesh and Pointcloud if they exist to a single display format
        /// </summary>
        /// <returns></returns>
        public IEnumerable<int> GetFlattenedIndices()
        {
            // Point clouds return _indices as they are; every other category except Lines is
            // treated as a triangle mesh and reads from _triangles, not _indices.
            if (this._category == MeshCategory.PointCloud)
            {
                // For a point cloud, we don't need to worry about triangles; indices are already in the desired format.
                return _indices.Select(i => i);
            }
            else if (this._category == MeshCategory.Lines)
            {
                throw new NotImplementedException();
            }
            else
            {
                // For a mesh composed of triangles, flatten out the triangle vertices to derive index data
                if (_triangles == null || _triangles.Count == 0)
                {
                    return Enumerable.Empty<int>();
                }

                return _triangles.SelectMany(tri => new[] { tri.A, tri.B, tri.C });
            }
        }

        public Vector3[] GetTriangleVertices(Triangle triangle)
        {
            // Only the upper bound is checked; a negative index fails later on the list indexer
            // instead of here.
            if (triangle.A >= _vertices.Count ||
                triangle.B >= _vertices.Count ||
                triangle.C >= _vertices.Count)
            {
                throw new InvalidOperationException("InfraMesh: vertex index out of range");
            }

            return new Vector3[]
            {
                _vertices[triangle.A],
                _vertices[triangle.B],
                _vertices[triangle.C]
            };
        }

        public Bounds GetBoundingBox()
        {
            return GeometryHelper.CalculateBounds(_vertices);
        }

        public bool TryGetDotbimMeshId(out int meshId)
        {
            meshId = -1;
            // The property is set from dotbim import; its absence leaves meshId at -1 and returns
            // false.
            if (this.TryGetUserProperty(PropertyNames.DotbimMeshId, out int id))
            {
                meshId = id;
                return true;
            }
            return false;
        }

        public bool TryGetGeoJsonFeatureId(out string featureId)
        {
            featureId = string.Empty;
            if (this.TryGetUserProperty(PropertyNames.GeoJsonFeatureId, out string id))
            {
                featureId = id;
                return true;
            }
            return false;
        }

        #region Setters 

        public void SetUUID(UniqueId uuid)
        {
            _uuid = uuid;
        }
        public void SetVertices(IEnumerable<Vector3> vertices)
        {
            _vertices = new List<Vector3>(vertices);
        }
        public void SetNormals(IEnumerable<Vector3> normals)
        {
            _normals = new List<Vector3>(normals);
        }
        /// <summary>
        /// Renders indices into Triangle objects in the _triangles property
        /// </summary>
        /// <param name="indices"></param>
        public void SetIndices(IEnumerable<int> indices)
        {
            // The array is materialised once so the input can be walked by position; triangles are
            // built from complete index triples only, as in the dotbim constructor.
            var indicesArray = indices.ToArray();
            var trianglesCount = indicesArray.Length / 3;
             var triangles = new List<Triangle>(trianglesCount);

            for (int i = 0; i + 2 < indicesArray.Length; i += 3)
            {
                triangles.Add(new Triangle { A = indicesArray[i], B = indicesArray[i + 1], C = indicesArray[i + 2] });
            }

            this._triangles = triangles;
            // Enumerates the input a second time, so a one-shot or changing sequence can leave
            // _indices different from _triangles.
            this._indices = indices.ToList();
        }
        /// <summary>
        /// Renders triangles into index format
        /// </summary>
        /// <param name="triangles"></param>
        public void SetTriangles(IEnumerable<Triangle> triangles)
        {
            _triangles = new List<Triangle>(triangles);
            // Indices are derived from the new triangles and the current category; for a Lines
            // mesh this throws.
            _indices = GetFlattenedIndices().ToList();
        }
        public void SetVertexColors(IEnumerable<ColorHDR> vertexColors)
        {
            _vertexColors = new List<ColorHDR>(vertexColors);
        }
        public void SetUV0(IEnumerable<Vector2> uvs)
        {
            _uv0 = new List<Vector2>(uvs);
        }


        #endregion

       
        #region Converters
        public dotbim.Mesh ToDotbimMesh(int precision = DefaultRoundingDigits)
        {
            var dotMesh = new dotbim.Mesh();

            // Convert vertices to coordinates
            dotMesh.Coordinates = _vertices
                .SelectMany(v => new[]
                {
                    Math.Round(v.X, precision),
                    Math.Round(v.Y, precision),
                    Math.Round(v.Z, precision)
                }).ToList();

            // Assign indices from compiled 
            dotMesh.Indices = GetFlattenedIndices().ToList();

            //Retrieve original mesh ID, if it exists
            if (this.TryGetDotbimMeshId(out int meshId))
                dotMesh.MeshId = meshId;

            return dotMesh;
        }


        
        public static List<InfraMesh> FromDotbimFile(dotbim.File dotbimFile)
        {
            if (dotbimFile == null)
            {
                throw new ArgumentNullException(nameof(dotbimFile));
            }

            var infraMeshes = new List<InfraMesh>();

            foreach (var dotMesh in dotbimFile.Meshes)
            {
                // This instance and the property set on it are discarded; only the second
                // InfraMesh built from dotMesh is added.
                var infraMesh = new InfraMesh(dotMesh);

                // Preserve MeshId in UserProperties for round-tripping
                infraMesh.UserProperties[PropertyNames.DotbimMeshId] = dotMesh.MeshId;

                infraMeshes.Add(new InfraMesh(dotMesh));
            }

            return infraMeshes;
        }

        #endregion

        #region Utilities
        /// <summary>
        ///  Merges a collection of InfraMesh instances into a single InfraMesh.
        /// </summary>
        /// <param name="meshes"></param>
        /// <returns></returns>
        public static InfraMesh MergeMeshes(IEnumerable<InfraMesh> meshes)
        {
            // The merged mesh keeps no BaseColor, category or UserProperties from its inputs, so
            // it takes the defaults.
            var mergedVertices = new List<Vector3>();
            var mergedNormals = new List<Vector3>();
            var mergedIndices = new List<int>();
            var mergedTriangles = new List<Triangle>();
            var mergedVertexColors = new List<ColorHDR>();
            var mergedUV0 = new List<Vector2>();

            int offset = 0;
            foreach (var mesh in meshes)
            {
                //Vertices offset by number of vertices being Merged
                var vertCount = mesh.Vertices.Count;
                mergedVertices.AddRange(mesh.Vertices);

                //Normals data
                // Earlier meshes without normals are padded with zero normals first, so normals
                // stay aligned with vertices; short normal lists are padded by repeating their
                // last normal.
                if (mesh.HasNormals && mergedNormals.Count < offset)
                    mergedNormals.AddRange(Enumerable.Repeat(Vector3.Zero, offset - mergedNormals.Count));
                mergedNormals.AddRange(mesh.Normals);
                var normalDiff = vertCount - mesh.Normals.Count;
                if (mesh.Normals.Count > 0 && normalDiff > 0)
                    mergedNormals.AddRange(Enumerable.Repeat(mesh.Normals.Last(), normalDiff));

                //triangles/indices data
                if (offset == 0)
                {
                    mergedIndices.AddRange(mesh.Indices);
                    mergedTriangles.AddRange(mesh.Triangles);
                }
                else
                {
                    //Indices
                    foreach (var index in mesh.Indices)
                    {
                        mergedIndices.Add(index + offset);
                    }

                    //Triangles (if they exist)
                    var trianglesToAdd = mesh.Triangles?
                        .Select(t => new Triangle { A = t.A + offset, B = t.B + offset, C = t.C + offset })
                        .ToList();
                    if(trianglesToAdd != null && trianglesToAdd.Count > 0)
                        mergedTriangles.AddRange(trianglesToAdd);
                }

                //Vertex Color Data
                // Padding is checked against the merged list, so missing colours are filled with
                // ColorHDR.Empty once any mesh contributes colours, for earlier meshes too.
                if (mesh.HasVertexColors && mergedVertexColors.Count < offset)
                    mergedVertexColors.AddRange(Enumerable.Repeat(ColorHDR.Empty, offset - mergedVertexColors.Count));
                mergedVertexColors.AddRange(mesh.VertexColors);
                var vertColorDiff = vertCount - mesh.VertexColors.Count;
                if(mergedVertexColors.Count > 0 && vertColorDiff > 0)
                    mergedVertexColors.AddRange(Enumerable.Repeat(ColorHDR.Empty, vertColorDiff));

                //UV Tex Coordinate Data
                mergedUV0.AddRange(mesh.UV0);
                var existingUVSize = vertCount - mesh.UV0.Count;
                // Short UV lists are padded with their last coordinate; a mesh with no UVs adds
                // nothing.
                if (mesh.UV0.Count > 0 && existingUVSize > 0)
                    mergedUV0.AddRange(Enumerable.Repeat(mesh.UV0.Last(), existingUVSize));

                // Offset is the total vertex count so far; after meshes of 4 and 6 vertices the
                // next mesh's index 0 becomes 10.
                offset += mesh.Vertices.Count;
            }

            var mergedMesh = new InfraMesh();
            mergedMesh.SetVertices(mergedVertices);
            mergedMesh.SetNormals(mergedNormals);
            // SetIndices and then SetTriangles each rebuild both lists; the final lists come from
            // mergedTriangles, and the merged mesh's category stays Undefined.
            mergedMesh.SetIndices(mergedIndices);
            mergedMesh.SetTriangles(mergedTriangles);
            mergedMesh.SetVertexColors(mergedVertexColors);
            mergedMesh.SetUV0(mergedUV0);

            return mergedMesh;
        }

        public static bool TryLoadDotbim(string filepath, out List<InfraMesh> meshes)
        {
            meshes = new List<InfraMesh>();
            // A blank path throws instead of returning false, while a path that does not exist
            // returns false.
            if (String.IsNullOrWhiteSpace(filepath))
                throw new ArgumentNullException("File");
            if (!System.IO.File.Exists(filepath))
                return false;

            var dotFile = dotbim.File.Read(filepath);
            if (dotFile is null)
                return false;

            meshes = FromDotbimFile(dotFile);

            return true;
        }
        #endregion
    }
}
