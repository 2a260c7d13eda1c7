/*
 * Unit tests of the geometry library. They cover mesh checks for degenerate and flipped triangles,
 * and merging, transforming and exporting meshes to dotbim. They also cover coordinate conversion
 * and scaling, polygon triangulation, coplanar grouping, and GeoJSON conversion between degrees
 * and local metres. Small meshes are built inline from coordinate and index lists, so each
 * expected count or index can be read off the vertex positions. SquareWithWall and TriangleAt are
 * shared mesh builders, and Square builds a GeoJSON square feature in degrees.
 */
using System.Collections.Generic;
using System.Linq;
using AlnoVel.Geometry;
using AlnoVel.Geometry.Extensions;
using AlnoVel.Geometry.Samples;
using AlnoVel.Models;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;
using Speckle.DoubleNumerics;
using Xunit;

namespace AlnoVel.Tests.Core
{
    public class GeometryTests
    {
        // A unit square in the XY plane as two counter-clockwise triangles, plus one triangle
        // standing up along its first edge.
        static InfraMesh SquareWithWall(bool flipSecond, bool degenerate)
        {
            // Vertices 0–3 are the square's corners (0,0), (1,0), (1,1) and (0,1), and vertex 4
            // stands above the first edge at height 1. Vertex 5 at (2,0,0) lies on the line
            // through 0 and 1, so triangle 0-1-5 has no area. flipSecond swaps 0-2-3 for the
            // clockwise 0-3-2.
            return new InfraMesh(new dotbim.Mesh
            {
                Coordinates = new List<double> { 0, 0, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0, 0.5, 0, 1, 2, 0, 0 },
                Indices = new List<int> { 0, 1, 2 }
                    .Concat(flipSecond ? new[] { 0, 3, 2 } : new[] { 0, 2, 3 })
                    .Concat(new[] { 1, 0, 4 })
                    .Concat(degenerate ? new[] { 0, 1, 5 } : new int[0])
                    .ToList(),
            });
        }

        [Fact]
        public void MeshChecksFindDegenerateAndFlippedTriangles()
        {
            var clean = SquareWithWall(false, false);
            // The clean mesh has no zero-area triangle and no pair of neighbours with opposite
            // winding.
            Assert.Empty(MeshAnalysis.FindDegenerateTriangles(clean));
            Assert.Empty(MeshAnalysis.FindFlippedTrianglePairs(clean.Triangles.ToList()));

            var broken = SquareWithWall(true, true);
            var degenerate = Assert.Single(MeshAnalysis.FindDegenerateTriangles(broken));
            // The degenerate triangle is 0-1-5, recognised by its third vertex.
            Assert.Equal(5, degenerate.C);
            var flipped = MeshAnalysis.FindFlippedTrianglePairs(broken.Triangles.ToList());
            // The flipped triangle 0-3-2 is among the reported ones.
            Assert.Contains(flipped, t => t.B == 3 && t.C == 2);
        }

        [Fact]
        public void FlippedTriangleBetweenTwoNeighboursIsTheOnlyOneToFlip()
        {
            // A flat strip of four counter-clockwise triangles whose second one is flipped.
            var strip = new InfraMesh(new dotbim.Mesh
            {
                Coordinates = new List<double> { 0, 0, 0, 1, 0, 0, 0, 1, 0, 1, 1, 0, 2, 0, 0, 2, 1, 0 },
                Indices = new List<int> { 0, 1, 2, 1, 2, 3, 1, 4, 3, 4, 5, 3 },
            });

            // By the 2D cross product, 1-2-3 gives (−1,1)×(0,1) = −1, clockwise, while the others
            // give +1; it is the only triangle flipped against its neighbours.
            var flipped = Assert.Single(MeshAnalysis.FindFlippedTrianglePairs(strip.Triangles.ToList()));

            Assert.Equal(new[] { 1, 2, 3 }, new[] { flipped.A, flipped.B, flipped.C });
        }

        /// <summary>
        /// A unit right triangle in the XY plane with its corner at (x, 0, 0).
        /// </summary>
        static InfraMesh TriangleAt(double x) => new InfraMesh(new dotbim.Mesh
        {
            Coordinates = new List<double> { x, 0, 0, x + 1, 0, 0, x, 1, 0 },
            Indices = new List<int> { 0, 1, 2 },
        });

        [Fact]
        public void MergedMeshKeepsNormalsAndColoursOnTheirOwnVertices()
        {
            var plain = TriangleAt(0);
            var coloured = TriangleAt(5);
            coloured.SetNormals(Enumerable.Repeat(Vector3.UnitZ, 3));
            coloured.SetVertexColors(Enumerable.Repeat(new ColorHDR(1, 0, 0, 1), 3));

            // plain comes first, so its vertices take indices 0–2 and coloured's take 3–5.
            var merged = InfraMesh.MergeMeshes(new[] { plain, coloured });

            Assert.Equal(Vector3.UnitZ, merged.Normals[3]);
            // The coloured mesh's first vertex keeps its red colour at its merged index.
            Assert.Equal(1f, merged.VertexColors[3].R);
        }

        [Fact]
        public void MergingAMeshWithATrailingIndexKeepsItsTriangle()
        {
            // Four indices: one full triangle and a leftover index that makes none.
            var trailing = new InfraMesh(new dotbim.Mesh { Coordinates = new List<double> { 0, 0, 0, 1, 0, 0, 0, 1, 0 }, Indices = new List<int> { 0, 1, 2, 0 } });

            Assert.Single(InfraMesh.MergeMeshes(new[] { trailing }).Triangles);
        }

        [Fact]
        public void RotatedMeshTurnsItsNormalsAndCloneKeepsItsColour()
        {
            var mesh = TriangleAt(0);
            mesh.SetNormals(Enumerable.Repeat(Vector3.UnitZ, 3));
            mesh.BaseColor = new ColorRGBA(1, 2, 3, 4);
            double h = System.Math.Sqrt(0.5);

            // h = √0.5 gives the quaternion of a quarter turn about X, which moves UnitZ to minus
            // Y.
            var turned = mesh.DeepCloneAndTransform(Matrix4x4.CreateFromQuaternion(new Quaternion(h, 0, 0, h)));

            var face = GeometryHelper.CalculateNormal(turned.Vertices[0], turned.Vertices[1], turned.Vertices[2]);
            // The turned normal must match the turned face's normal in Y and Z to six places.
            Assert.Equal(face.Y, turned.Normals[0].Y, 6);
            Assert.Equal(face.Z, turned.Normals[0].Z, 6);
            Assert.Equal(mesh.BaseColor, turned.BaseColor);
        }

        [Fact]
        public void EachConstructedElementPointsAtItsOwnMesh()
        {
            // New elements around one imported from a dotbim file, whose mesh ID is 1.
            var elements = new[] { 0.0, 5, 10, 15 }.Select(x => { var e = new InfraElement(); e.AddMesh(TriangleAt(x)); return e; }).ToList();
            elements[2].UserProperties["dotbim.MeshId"] = 1;

            var file = InfraElement.ConstructDotbimFile(elements);

            // Looking up each element's mesh by MeshId must give its own triangle, whose first X
            // coordinate is the element's offset; a second element on mesh ID 1 would fail the
            // Single.
            Assert.Equal(new[] { 0.0, 5, 10, 15 }, file.Elements.Select(e => file.Meshes.Single(m => m.MeshId == e.MeshId).Coordinates[0]));
        }

        [Fact]
        public void CoordinatesBecomeVectorsAtDoublePrecisionAndScaleToAUnitBox()
        {
            // A flat list of x, y, z values read three at a time; 5338123.456 must come through
            // exactly, at double precision.
            var points = new List<double> { 5338123.456, 0.1, 0, 5338125.456, 4.1, 6 }.ToVector3List();
            Assert.Equal(5338123.456, points[0].X);
            Assert.Equal(0.1, points[0].Y);

            // The points span 2 by 4 by 6; after scaling to a unit box, the Y extent, 4 before, is
            // 1.
            var unit = GeometryHelper.CalculateBounds(GeometryHelper.ScaleToSize(points, Vector3.One));

            Assert.Equal(1, unit.Size.Y, 9);
        }

        [Fact]
        public void OpenTriangleRingIsTriangulated()
        {
            // The ring is not closed by a repeated first point, and its one triangle gives three
            // indices.
            var polygon = new Polygon2D(new List<Vector2> { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1) });

            Assert.Equal(3, polygon.Triangulate().Count);
        }

        [Fact]
        public void CoplanarTrianglesAreGroupedWithOneOuterLoop()
        {
            var mesh = SquareWithWall(false, false);

            var groups = TriangleGrouping.GroupCoplanarConnectedTriangles(mesh.Vertices.ToList(), mesh.Triangles.ToList());

            // The floor's two triangles form one group and the wall triangle forms another.
            Assert.Equal(2, groups.Count);
            var floor = groups.Single(g => g.Triangles.Count == 2);
            Assert.Equal(1, floor.AverageNormal.Z, 6);
            // The floor's outer loop runs through the square's four corners, in whatever order.
            Assert.Equal(new[] { 0, 1, 2, 3 }, Assert.Single(floor.OuterLoops).OrderBy(i => i));
        }

        [Fact]
        public void PolygonWithHoleIsTriangulatedIntoItsArea()
        {
            var outer = new List<Vector2> { new Vector2(0, 0), new Vector2(4, 0), new Vector2(4, 4), new Vector2(0, 4), new Vector2(0, 0) };
            var hole = new List<Vector2> { new Vector2(1, 1), new Vector2(1, 3), new Vector2(3, 3), new Vector2(3, 1), new Vector2(1, 1) };
            // Both rings repeat their first point to close. The outer ring is 4 by 4, area 16, and
            // the hole is 2 by 2, area 4.
            var polygon = new Polygon2D(outer, new List<List<Vector2>> { hole });

            var indices = polygon.Triangulate();

            var points = polygon.GetPoints();
            double area = 0;
            for (int i = 0; i < indices.Count; i += 3)
                area += GeometryHelper.CalculateSignedArea(new[] { points[indices[i]], points[indices[i + 1]], points[indices[i + 2]] });
            // The signed areas of all triangles must add up to 16 − 4 = 12.
            Assert.Equal(12, area, 6);
        }

        /// <summary>
        /// A closed square ring of the given side in degrees, starting at (lon, lat), with a water
        /// material property and the given id.
        /// </summary>
        static Feature Square(string id, double lon, double lat, double size) => new Feature(
            new Polygon(new[] { new[] {
                new List<double> { lon, lat }, new List<double> { lon + size, lat }, new List<double> { lon + size, lat + size },
                new List<double> { lon, lat + size }, new List<double> { lon, lat } } }),
            new Dictionary<string, object> { { "material", "water" } }, id);

        [Fact]
        public void FeatureCollectionBecomesDotbimMeshes()
        {
            // Sides of 0.001 and 0.002 degrees, placed far enough apart not to overlap.
            var fc = new FeatureCollection(new List<Feature> { Square("a", 16.35, 48.21, 0.001), Square("b", 16.36, 48.21, 0.002) });

            var file = Polygon2DSamples.FeatureCollectionToDotBim(fc);

            Assert.Equal(2, file.Elements.Count);
            Assert.Equal(2, file.Meshes.Count);
            // Each square becomes two triangles, six indices.
            Assert.All(file.Meshes, m => Assert.Equal(6, m.Indices.Count));
            // The second square has twice the side, so its mesh spans twice as far east.
            double Span(dotbim.Mesh m) => m.Coordinates.Where((c, i) => i % 3 == 0).Max() - m.Coordinates.Where((c, i) => i % 3 == 0).Min();
            Assert.Equal(2 * Span(file.Meshes[0]), Span(file.Meshes[1]), 3);
            // 0.001 degrees of longitude at latitude 48.21 is about 111.32 km × cos 48.21° ≈ 74 m.
            Assert.InRange(Span(file.Meshes[0]), 70, 80);
        }

        [Fact]
        public void GroundMaterialCollectionBecomesDotbimWithRegistryNames()
        {
            // One feature collection stored under a material id key.
            var json = "{\"elements\":{\"4c5c9d2e-9b1a-4a2e-9d5e-2b6a3c9a8f11\":{\"type\":\"FeatureCollection\",\"features\":[" +
                JsonConvert.SerializeObject(Square("x", 16.35, 48.21, 0.001)) + "]}}}";
            var materials = JsonConvert.DeserializeObject<GroundMaterialCollection>(json);

            var file = Polygon2DSamples.GroundMaterialsToDotbim(materials);

            var element = Assert.Single(file.Elements);
            // The element's type and colour come from the registry entry for that id, not from the
            // feature's own water property.
            Assert.Equal("Asphalt", element.Type);
            Assert.Equal(38, element.Color.R);
            Assert.Equal(6, Assert.Single(file.Meshes).Indices.Count);
        }

        [Fact]
        public void GeoJsonIsWrittenAsStandardDocument()
        {
            var json = JsonConvert.SerializeObject(new FeatureCollection(new List<Feature> { Square("a", 16.35, 48.21, 0.001) }));

            Assert.Contains("\"type\":\"FeatureCollection\"", json);
            // GeoJSON positions are written longitude first.
            Assert.Contains("\"coordinates\":[[[16.35,48.21],", json);
            var back = JsonConvert.DeserializeObject<FeatureCollection>(json);
            var ring = ((Polygon)back.Features[0].Geometry).Coordinates.First().Coordinates.First();
            // Reading back, Position takes latitude from the second number.
            Assert.Equal(48.21, ring.Latitude);
        }

        [Fact]
        public void LocalMetresRoundTripThroughGeoJson()
        {
            // Position takes latitude first, so the origin lies at 48.2° N, 16.3° E.
            var origin = new Position(48.2, 16.3);
            var feature = Square("a", 16.31, 48.21, 0.001);
            // The square is converted to one polygon in metres relative to the origin.
            var polygon = Assert.Single(feature.ToPolygons2D(origin, true));

            var back = GeoJsonExtensions.ProjectFromLocalMeters(polygon.OuterRing, origin).ToList();

            // Projecting the ring back to degrees recovers the corner (16.311, 48.211) to within
            // 1e-9.
            Assert.Contains(back, p => System.Math.Abs(p.Longitude - 16.311) < 1e-9 && System.Math.Abs(p.Latitude - 48.211) < 1e-9);
            // The feature's id travels with the polygon.
            Assert.True(polygon.TryGetGeoJsonFeatureId(out var id) && id == "a");
        }
    }
}
