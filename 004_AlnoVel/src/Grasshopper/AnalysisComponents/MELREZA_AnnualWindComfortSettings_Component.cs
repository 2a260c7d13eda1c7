/*
 * Builds an annual wind comfort settings object from a name, a criteria category string and a
 * direction count string, and outputs it for downstream components. On every solve it first makes
 * sure the category and directions inputs are fed by value lists, creating and filling them when
 * they are absent. It then reads the three inputs, turns the two strings into the category and
 * direction-count enums, and attaches the client's current project.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using AlnoVel.Core.Analysis;
using AlnoVel.Core.Utility;
using System;
using System.Collections.Generic;
using System.Drawing;
using Helpers = AlnoVel.Grasshopper.Utility.Helpers;

namespace AlnoVel.Grasshopper.AnalysisComponents
{
    public class MELREZA_AnnualWindComfortSettings_Component: GH_Component
    {
        public MELREZA_AnnualWindComfortSettings_Component() : base("MELREZA_AnnualWindComfortSettings", "AnnualWindComfortSettings", "", "AlnoVel", "02 Analysis") {}

        /// <summary>
        /// Helpers is aliased to the Grasshopper utility class in this file, so the icon helper on
        /// the core utility class is named in full.
        /// </summary>
        protected override Bitmap Icon => Core.Utility.Helpers.GetBitmap(Core.Properties.Resources.Icon_WindComfort_24x24);

        public override Guid ComponentGuid => new Guid("D431CBC9-BAE9-4C7E-959D-552E6E6503FD");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Name of the analysis.", GH_ParamAccess.item, "Annual Wind Comfort");
            pManager.AddTextParameter("Category", "C", "Wind Comfort categoryName", GH_ParamAccess.item, "Lawson-LDDC");
            // Directions is text rather than an integer so it can take the string values of the
            // value list created below; SolveInstance converts it with Convert.ToInt32.
            pManager.AddTextParameter("Directions", "D", "Number of Directions",GH_ParamAccess.item,"4");
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddGenericParameter("Analysis", "A", "", GH_ParamAccess.item);

        /// <summary>
        /// Checks the sources of input 1; when they are not valid, a value list is added to that
        /// input and filled with display names as keys and category strings as values, so picking
        /// "General Lawson" sends "lawson-1970".
        /// </summary>
        private void EnsureValueList_Category()
        {
            bool categoryInputSourcesAreValid = Helpers.InputSourcesAreAValid(this, 1, 1, typeof(GH_ValueList));
            if (!categoryInputSourcesAreValid)
            {
                GH_ValueList categoryListComponent = Helpers.AddValueList(this, 1, "Category", "Category", "Select Category", 250f);
                Dictionary<string, string> categories = new Dictionary<string, string>
                {
                    { "Lawson LDDC",     "lawson-lddc" },
                    { "General Lawson",  "lawson-1970" },
                    { "Lawson 2001",     "lawson-2001" }
                };
                Helpers.UpdateValueList(categoryListComponent, categories.Keys, categories.Values);
                // Expiring the new list with a recompute lets its selected value flow into this
                // component in a fresh solution.
                categoryListComponent.ExpireSolution(true);
            }
        }
        /// <summary>
        /// Same scheme as the category list, but on input 2, with the values "4", "8" and "16" that
        /// SolveInstance parses as integers.
        /// </summary>
        private void EnsureValueList_Directions()
        {
            bool directionsInputSourcesAreValid = Helpers.InputSourcesAreAValid(this, 2, 1, typeof(GH_ValueList));
            if (!directionsInputSourcesAreValid)
            {
                GH_ValueList directionsListComponent = Helpers.AddValueList(this, 2, "Directions", "Directions", "Select Directions", 250f);
                Dictionary<string, string> directions = new Dictionary<string, string>
                {
                    { "Four",    "4" },
                    { "Eight",   "8" },
                    { "Sixteen", "16" }
                };
                Helpers.UpdateValueList(directionsListComponent, directions.Keys, directions.Values);
                directionsListComponent.ExpireSolution(true);
            }
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Both lists are ensured on every solve, before any input is read; once a value list
            // feeds an input, the check passes and nothing more is added.
            EnsureValueList_Category();
            EnsureValueList_Directions();

            string nameInput = string.Empty;
            string categoryInput = string.Empty;
            string directionsInput = string.Empty;

            // Any missing input ends the solve with no output.
            if (!DA.GetData(0, ref nameInput)) return;
            if (!DA.GetData(1, ref categoryInput)) return;
            if (!DA.GetData(2, ref directionsInput)) return;

            WindComfortCriteriaCategory category = AnnualWindComfortSettings.GetCategoryFromString(categoryInput);
            // Convert.ToInt32 throws FormatException for non-numeric text; "8" becomes 8, which is
            // then cast directly to the direction-count enum.
            WindComfortDirectionCount directionCount = (WindComfortDirectionCount)Convert.ToInt32(directionsInput);

            // The project comes from the shared client instance, so the output is tied to
            // whichever project is current when this component solves.
            AnnualWindComfortSettings analysis = new AnnualWindComfortSettings(category, directionCount)
            {
                DisplayName = nameInput,
                Project = Client.Instance.CurrentProject
            };

            DA.SetData(0, analysis);
            return;
        }
    }
}
