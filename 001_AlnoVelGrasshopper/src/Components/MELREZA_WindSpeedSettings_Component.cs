/*
 * Reads a name, a wind direction angle (default 180) and a wind speed (default 15). It outputs a
 * WindSpeedSettings object built from these values. Unlike the wind comfort component, it attaches
 * no Project.
 */
using System;
using System.Drawing;
using System.Linq;

using Grasshopper.Kernel;

using AlnoVel.Core.Analysis;
using AlnoVel.Core.Utility;

namespace AlnoVel.Grasshopper.Components
{
    public class MELREZA_WindSpeedSettings_Component : GH_Component
    {
        public MELREZA_WindSpeedSettings_Component()
          : base("MELREZA_WindSpeedSettings", "WindSpeedSettings", "", "AlnoVel", "02 Analysis")
        {
        }
        protected override Bitmap Icon => Helpers.GetBitmap(Core.Properties.Resources.Icon_WindSpeed_24x24);
        public override Guid ComponentGuid => new Guid("D3B30043-EC84-45B5-9874-0D3B3EB81E47");
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Name of the analysis.", GH_ParamAccess.item, "Wind Speed");
            // The direction value is passed straight to the settings constructor with no
            // conversion or range check here.
            pManager.AddAngleParameter("Direction", "D", "Direction of wind measured from North, in degrees.", GH_ParamAccess.item, 180);
            pManager.AddNumberParameter("Speed", "S", "Speed of wind.", GH_ParamAccess.item, 15);
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Analysis", "A", "", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string _name = string.Empty;
            double _direction = 0;
            double _speed = 0;
            if (!DA.GetData(0, ref _name)) { return; }
            if (!DA.GetData(1, ref _direction)) { return; }
            // If any of the three reads fails, the method returns early and the output stays
            // empty.
            if (!DA.GetData(2, ref _speed)) { return; }
            // The arguments go in speed-then-direction order, the reverse of how the inputs are
            // registered.
            var analysis = new WindSpeedSettings(_speed, _direction) { DisplayName = _name };
            DA.SetData(0, analysis);
        }
    }
}
