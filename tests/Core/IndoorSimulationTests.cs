/*
 * Tests that a dotbim file is read into an indoor simulation stage and written back. The file is
 * saved to a temporary path, the stage is loaded from that path, and the test checks which
 * elements are kept, how their IFC types are sorted into barrier, opening and spatial volume
 * categories, and what the exported file holds. It also checks a few single helpers: the IFC
 * category mapper, the dotbim helper and geometry container serialization.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlnoVel.Models.IndoorSimulation;
using Xunit;

namespace AlnoVel.Tests.Core
{
    public class IndoorSimulationTests
    {
        /// <summary>
        /// Builds a 1 by 3 rectangle standing in the XZ plane from X = x to x + 1, made of two
        /// triangles over four corners. Different x values keep each mesh's coordinates apart, so a
        /// test can tell from Coordinates[0] which mesh an element points at.
        /// </summary>
        static dotbim.Mesh Quad(int id, double x) => new dotbim.Mesh
        {
            MeshId = id,
            Coordinates = new List<double> { x, 0, 0, x + 1, 0, 0, x + 1, 0, 3, x, 0, 3 },
            Indices = new List<int> { 0, 1, 2, 0, 2, 3 },
        };

        /// <summary>
        /// Every element gets the same translation (X = 2) and an opaque colour (alpha 255), so the
        /// test can see which of these values the export keeps and which it replaces. The name goes
        /// in Info under "Name".
        /// </summary>
        static dotbim.Element Element(int meshId, string type, string name) => new dotbim.Element
        {
            MeshId = meshId,
            Type = type,
            Guid = System.Guid.NewGuid().ToString(),
            Rotation = new dotbim.Rotation { Qw = 1 },
            Vector = new dotbim.Vector { X = 2 },
            Color = new dotbim.Color { R = 10, G = 20, B = 30, A = 255 },
            Info = new Dictionary<string, string> { { "Name", name } },
        };

        [Fact]
        public void StageIsBuiltFromBimFileAndWrittenBack()
        {
            // Four meshes numbered from 1, one element each: a wall with a subtype after the
            // slash, a door, a room and a proxy type that fits no category.
            var file = new dotbim.File
            {
                Meshes = { Quad(1, 0), Quad(2, 5), Quad(3, 10), Quad(4, 20) },
                Elements =
                {
                    Element(1, "IfcWall/STANDARD", "Wall A"),
                    Element(2, "IfcDoor", "Door A"),
                    Element(3, "IfcSpace", "Kitchen"),
                    Element(4, "IfcProxy", "Unknown"),
                },
            };
            // A new GUID in each file name keeps every run from writing over another run's file.
            var path = Path.Combine(Path.GetTempPath(), "stage-" + System.Guid.NewGuid() + ".bim");
            file.Save(path);

            var stage = IndoorSimulationStage.CreateFromBonsaiDotbim(path);

            // Only one barrier, one opening and one spatial volume are expected, so the IfcProxy
            // element is dropped when the stage is loaded.
            Assert.Equal(BarrierCategory.Wall, Assert.Single(stage.Barriers.Values).Category);
            Assert.Equal(OpeningCategory.Door, Assert.Single(stage.Openings.Values).Category);
            Assert.Equal("Kitchen", Assert.Single(stage.SpatialVolumes.Values).Name);
            // The boundary covers the meshes of the wall and the door, not the room.
            Assert.Equal(6, stage.Boundary.Max.X, 6);
            Assert.Equal(3, stage.Boundary.Max.Z, 6);

            var back = stage.ToDotbimFile();
            // Exported types have the form "Kind/Category", and the element order stays wall,
            // door, room.
            Assert.Equal(new[] { "Barrier/Wall", "Opening/Door", "SpatialVolume/Space" }, back.Elements.Select(e => e.Type));
            // The export sets alpha by kind (160 for barriers, 50 for openings, 20 for spatial
            // volumes) in place of the 255 that was read in, but it keeps the translation.
            Assert.Equal(new[] { 160, 50, 20 }, back.Elements.Select(e => e.Color.A));
            Assert.All(back.Elements, e => Assert.Equal(2, e.Vector.X));
            // Three meshes remain because the proxy's mesh is not written.
            Assert.Equal(3, back.Meshes.Count);
        }

        // A .bim as a file on disk numbers its meshes from 0: a floor slab, a ceiling covering and a wall.
        static IndoorSimulationStage StageFromMeshesNumberedFromZero()
        {
            var file = new dotbim.File
            {
                Meshes = { Quad(0, 0), Quad(1, 5), Quad(2, 10) },
                Elements = { Element(0, "IfcSlab/FLOOR", "Slab"), Element(1, "IfcCovering/CEILING", "Covering"), Element(2, "IfcWall", "Wall") },
            };
            var path = Path.Combine(Path.GetTempPath(), "stage-" + System.Guid.NewGuid() + ".bim");
            file.Save(path);
            return IndoorSimulationStage.CreateFromBonsaiDotbim(path);
        }

        [Fact]
        public void SubtypeAfterTheSlashChoosesTheSlabAndCoveringCategory()
        {
            var stage = StageFromMeshesNumberedFromZero();

            // "FLOOR" and "CEILING" after the slash pick the category, and a bare "IfcWall" still
            // maps to Wall. The barriers keep the order of the file.
            Assert.Equal(new[] { "Floor", "Ceiling", "Wall" }, stage.Barriers.Values.Select(b => b.Category.ToString()));
        }

        [Fact]
        public void BaseSlabIsAFloor()
        {
            // Here the subtype is passed on its own as the last argument rather than after a slash
            // in the type.
            Assert.True(IfcCategoryMapper.TryGetBarrierCategory("IfcSlab", out var category, "BASESLAB"));
            Assert.Equal(BarrierCategory.Floor, category);
        }

        [Fact]
        public void EachExportedElementPointsAtItsOwnMesh()
        {
            var back = StageFromMeshesNumberedFromZero().ToDotbimFile();

            // The meshes begin at X = 0, 5 and 10, so these first coordinates show that each
            // element's MeshId finds its own mesh and not its neighbour's.
            Assert.Equal(new[] { 0.0, 5.0, 10.0 }, back.Elements.Select(e => back.Meshes.Single(m => m.MeshId == e.MeshId).Coordinates[0]));
        }

        [Fact]
        public void DotbimHelperElementPointsAtTheFilesMesh()
        {
            var file = AlnoVel.Core.Geometry.DotbimHelper.BuildDotbimFile("Wall", "{}", Quad(1, 0));

            // The element takes the mesh's own id 1 rather than a fixed number.
            Assert.Equal(1, Assert.Single(file.Elements).MeshId);
        }

        [Fact]
        public void GeometryContainerIsWrittenWithItsPosition()
        {
            var container = GeometryContainer.FromDotbimMesh(Quad(1, 0));
            container.Position = new Speckle.DoubleNumerics.Vector3(2, 3, 4);

            // Position is written under the lowercase key "position", and its y value is 3.
            var json = Newtonsoft.Json.Linq.JObject.Parse(container.Serialize());

            Assert.Equal(3, (double)json["position"]["y"]);
        }

        [Fact]
        public void MissingBimFileNamesThePath()
        {
            // The exception carries the path that was asked for in FileName.
            var ex = Assert.Throws<FileNotFoundException>(() => IndoorSimulationStage.CreateFromBonsaiDotbim("/nonexistent/x.bim"));
            Assert.Equal("/nonexistent/x.bim", ex.FileName);
        }
    }
}
