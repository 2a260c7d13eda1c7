/*
 * Builds an AnnualWindComfortSettings object from a name, a comfort category and a direction
 * count, and binds it to the client's current project. Every solve first makes sure the Category
 * and Directions inputs are fed by value lists, creating and filling any that are missing. It then
 * reads all three inputs, and any one that cannot be read ends the solve with no output. The
 * category text goes to AnnualWindComfortSettings for parsing, and the direction text becomes an
 * integer cast to WindComfortDirectionCount.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper.Kernel;

using AlnoVel.Core.Analysis;

using AlnoVel.Grasshopper.Utility;

namespace AlnoVel.Grasshopper.Components
{
    public class MELREZA_AnnualWindComfortSettings_Component : GH_Component
    {
        public MELREZA_AnnualWindComfortSettings_Component()
          : base("MELREZA_AnnualWindComfortSettings", "AnnualWindComfortSettings", "", "AlnoVel", "02 Analysis")
        {
        }
        protected override Bitmap Icon => Core.Utility.Helpers.GetBitmap(Core.Properties.Resources.Icon_AnnualWindComfort_24x24);
        public override Guid ComponentGuid => new Guid("D431CBC9-BAE9-4C7E-959D-552E6E6503FD");
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Name of the analysis.", GH_ParamAccess.item, "Annual Wind Comfort");
            pManager.AddTextParameter("Category", "C", "Wind Comfort categoryName", GH_ParamAccess.item, "Lawson-LDDC");
            pManager.AddTextParameter("Directions", "D", "Number of Directions", GH_ParamAccess.item, "4");
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Analysis", "A", "", GH_ParamAccess.item);
        }
        private void EnsureValueList_Category()
        {
            // The value list is only added when input 1 does not already pass this check, so a
            // list the user has wired or replaced is left alone.
            var hasValueList = Helpers.InputSourcesAreAValid(this, 1, 1, typeof(global::Grasshopper.Kernel.Special.GH_ValueList));
            if (!hasValueList)
            {
                var list = Helpers.AddValueList(this, 1, "Category", "Category", "Select Category", 250);
                // Keys are the captions shown in the list and values are the strings sent
                // downstream, so "General Lawson" reaches GetCategoryFromString as "lawson-1970".
                var values = new Dictionary<string, string>
                {
                   { "Lawson LDDC", "lawson-lddc" },
                   { "General Lawson", "lawson-1970" },
                   { "Lawson 2001", "lawson-2001" }
                };
                Helpers.UpdateValueList(list, values.Keys, values.Values);
                // Expiring the new list once the running solution has ended makes it push its
                // selection downstream on the next solve.
                OnPingDocument().ScheduleSolution(5, _callback => list.ExpireSolution(false));
            }
        }
        private void EnsureValueList_Directions()
        {
            // Works like the category check, but for input 2.
            var hasValueList = Helpers.InputSourcesAreAValid(this, 2, 1, typeof(global::Grasshopper.Kernel.Special.GH_ValueList));
            if (!hasValueList)
            {
                var list = Helpers.AddValueList(this, 2, "Directions", "Directions", "Select Directions", 250);
                // Values must stay numeric text, because SolveInstance turns them into integers
                // with Convert.ToInt32.
                var values = new Dictionary<string, string>
                {
                    { "Four", "4" },
                    { "Eight", "8" },
                    { "Sixteen", "16" }
                };
                Helpers.UpdateValueList(list, values.Keys, values.Values);
                // As with the category list, the new list is expired 5 ms after the current
                // solution so its selection reaches this component on the next solve.
                OnPingDocument().ScheduleSolution(5, _callback => list.ExpireSolution(false));
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Both helpers run on every solve and only act when their input has no value list, so
            // repeated solves do not stack up extra lists.
            EnsureValueList_Category();
            EnsureValueList_Directions();
            string _name = string.Empty;
            string _category = string.Empty;
            string _directions = string.Empty;
            if (!DA.GetData(0, ref _name)) { return; }
            if (!DA.GetData(1, ref _category)) { return; }
            if (!DA.GetData(2, ref _directions)) { return; }
            var category = AnnualWindComfortSettings.GetCategoryFromString(_category);
            // Convert.ToInt32 throws a FormatException on text that is not a number, such as
            // "Eight". The enum cast does not check that a number like 16 is a defined member.
            var directions = (WindComfortDirectionCount)Convert.ToInt32(_directions);
            // The project comes from Client.Instance.CurrentProject here, while several sibling
            // components attach a newly constructed Project.
            var analysis = new AnnualWindComfortSettings(category, directions) { DisplayName = _name, Project = Client.Instance.CurrentProject };
            DA.SetData(0, analysis);
        }
    }
}
