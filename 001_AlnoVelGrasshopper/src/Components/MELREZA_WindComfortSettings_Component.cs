/*
 * Reads a name, a wind direction angle (default 180) and a wind speed (default 15). It outputs a
 * WindComfortSettings object built from them with a new Project attached. Any input that cannot be
 * read ends the solve with no output.
 */
using System;
using System.Drawing;
using System.Linq;

using Grasshopper.Kernel;

using AlnoVel.Core;
using AlnoVel.Core.Analysis;
using AlnoVel.Core.Utility;

namespace AlnoVel.Grasshopper.Components
{
    public class MELREZA_WindComfortSettings_Component : GH_Component
    {
        public MELREZA_WindComfortSettings_Component()
          : base("MELREZA_WindComfortSettings", "WindComfortSettings", "", "AlnoVel", "02 Analysis")
        {
        }
        protected override Bitmap Icon => Helpers.GetBitmap(Core.Properties.Resources.Icon_WindComfort_24x24);
        public override Guid ComponentGuid => new Guid("474D8944-ED04-4B95-916D-F3E338ABD453");
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Name of the analysis.", GH_ParamAccess.item, "Wind Comfort");
            // The angle parameter's value is handed on exactly as received, without any unit
            // conversion in this component.
            pManager.AddAngleParameter("Direction", "D", "Wind direction measured from North, in degrees.", GH_ParamAccess.item, 180);
            pManager.AddNumberParameter("Speed", "S", "Wind speed.", GH_ParamAccess.item, 15);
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
            // Inputs are read in index order, and the first failed read returns before anything is
            // built.
            if (!DA.GetData(1, ref _direction)) { return; }
            if (!DA.GetData(2, ref _speed)) { return; }
            // The constructor takes speed first and direction second, the reverse of the input
            // order, so changing either list must keep the arguments matched.
            var analysis = new WindComfortSettings(_speed, _direction) { DisplayName = _name, Project = new Project() };
            DA.SetData(0, analysis);
        }
    }
}
