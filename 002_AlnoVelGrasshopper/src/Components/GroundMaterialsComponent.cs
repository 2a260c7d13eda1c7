/*
 * Turns Brep regions drawn for five ground materials into GeoJSON features and adds them to the
 * active project's ground-material collection. The collection input and the five Brep lists are
 * registered in a fixed order, and SolveInstance reads them back by the matching indices 0 to 5.
 * Each non-empty list is converted to polygons with one shared project origin and the Rhino
 * document's tolerances, then stored under a lower-case material key. The collection is then sent
 * to the single output.
 */
using Grasshopper.Kernel;
using AlnoVel.Core;
using AlnoVel.Models;
using AlnoVel.Grasshopper.Extensions;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace AlnoVel.Grasshopper.Components
{
    internal class GroundMaterialsComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the GroundMaterialsComponent class.
        /// </summary>
        public GroundMaterialsComponent()
          : base("GroundMaterials", "ctGround", "Description", "alnovel", "01 Account")
        {
        }

        /// <summary>
        /// Grasshopper identifies the component in saved definitions by this Guid, so changing it
        /// stops existing definitions from finding the component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("256071CB-28AB-42EB-8B9E-2FB8565D0BB7");

        protected override System.Drawing.Bitmap Icon => Assets.GetImage(Assets.NamedAssets.ConstructGroundMaterials24);

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Registration order sets the input indices: 0 is the collection, and 1 to 5 are
            // asphalt, concrete, soil, vegetation and water, which SolveInstance reads by those
            // numbers.
            var index = pManager.AddGenericParameter(
                "Collection",
                "C",
                "Collection that represents ground materials in the project.",
                GH_ParamAccess.item);
            // Every input is optional, so the component still solves when only some material lists
            // are connected.
            Params.Input[index].Optional = true;

            index = pManager.AddBrepParameter(
                "Asphalt",
                "A",
                "Geometries that represent region with \"Asphalt\" material.",
                GH_ParamAccess.list);
            Params.Input[index].Optional = true;

            index = pManager.AddBrepParameter(
                "Concrete",
                "C",
                "Geometries that represent region with \"Concrete\" material.",
                GH_ParamAccess.list);
            Params.Input[index].Optional = true;

            index = pManager.AddBrepParameter(
                "Soil",
                "S",
                "Geometries that represent region with \"Soil\" material.",
                GH_ParamAccess.list);
            Params.Input[index].Optional = true;

            index = pManager.AddBrepParameter(
                "Vegetation",
                "S",
                "Geometries that represent region with \"Vegetation\" material.",
                GH_ParamAccess.list);
            Params.Input[index].Optional = true;

            index = pManager.AddBrepParameter(
                "Water",
                "W",
                "Geometries that represent region with \"Water\" material.",
                GH_ParamAccess.list);
            Params.Input[index].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "Collection",
                "C",
                "Collection that represents ground materials in the project.",
                GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool projectToXY = true;
            var boundingBox = GrasshopperClient.Instance.ActiveProject.Box;
            // GeoJSON.Net's Position takes latitude first, so box element [0,1] is passed as
            // latitude and [0,0] as longitude.
            var projectOrigin = new GeoJSON.Net.Geometry.Position(boundingBox[0, 1], boundingBox[0, 0]);

            // The document's absolute and angle tolerances are passed to every polygon conversion,
            // so results follow the open Rhino model's settings.
            double tolerance = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            double angleTolerance = Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;

            // Default values
            var collection = GrasshopperClient.Instance.ActiveProject.GroundMaterials;
            
            // Temporary values
            var brepList = new List<Brep>();

            GroundMaterialCollection ground = null;
            DA.GetData(0, ref ground);
            DA.GetDataList(1, brepList);

            // An empty or unconnected list skips the block, so nothing is added under that
            // material's key.
            if (brepList.Count > 0)
            {
                // All five material blocks share the same origin, tolerances and projectToXY flag,
                // so surfaces from different materials stay placed consistently relative to each
                // other.
                var features =
                    PolygonExtensions.ToPolygons(brepList, projectOrigin, tolerance, angleTolerance, projectToXY)
                    .ToGeoJSONFeatures();
                // Features go into the collection taken from the active project, so the project's
                // own object gains the asphalt entry.
                collection.Add("asphalt", features);
            }

            // The one list is reused for each material, and clearing it first keeps one material's
            // Breps out of the next material's features.
            brepList.Clear();
            DA.GetDataList(2, brepList);
            if (brepList.Count > 0)
            {
                var features =
                    PolygonExtensions.ToPolygons(brepList, projectOrigin, tolerance, angleTolerance, projectToXY)
                    .ToGeoJSONFeatures();
                collection.Add("concrete", features);
            }

            brepList.Clear();
            DA.GetDataList(3, brepList);
            if (brepList.Count > 0)
            {
                var features =
                    PolygonExtensions.ToPolygons(brepList, projectOrigin, tolerance, angleTolerance, projectToXY)
                    .ToGeoJSONFeatures();
                collection.Add("soil", features);
            }

            brepList.Clear();
            DA.GetDataList(4, brepList);
            if (brepList.Count > 0)
            {
                var features =
                    PolygonExtensions.ToPolygons(brepList, projectOrigin, tolerance, angleTolerance, projectToXY)
                    .ToGeoJSONFeatures();
                collection.Add("vegetation", features);
            }

            brepList.Clear();
            DA.GetDataList(5, brepList);
            if (brepList.Count > 0)
            {
                var features =
                    PolygonExtensions.ToPolygons(brepList, projectOrigin, tolerance, angleTolerance, projectToXY)
                    .ToGeoJSONFeatures();
                collection.Add("water", features);
            }

            // The output is the active project's collection with any new entries added.
            DA.SetData(0, collection);
        }
    }
}
