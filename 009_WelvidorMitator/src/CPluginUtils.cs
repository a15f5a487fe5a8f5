/*
 * Static helpers for the plugin's commands and its systems dialog. They build and delete a temp
 * file path, check the supply and return pipe temperatures, and check that the active document and
 * view allow placement. The file helpers and the view check show a message box on failure and
 * return false instead of throwing. ValidateSelectedPipingSystems looks up each chosen name
 * through GetSelectedPipingSystem and reads its fluid temperature in Celsius before comparing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Mechanical;
using Welvidor.RevitCommonUtils;
using Welvidor.RevitAPI.Element;


namespace Welvidor.Mitator
{
    public class CPluginUtils
    {
        /// <summary>
        /// The path joins the temp folder, the prefix hlt, the name part of a fresh temp file name
        /// and the extension .qpd. file is assigned only after both StaticUtils calls succeed, so
        /// on false it keeps the caller's value.
        /// </summary>
        public static bool GetTempFile(ref string file)
        {
            try
            {
                string someRandomWord = System.IO.Path.GetFileNameWithoutExtension(StaticUtils.getTempFileName());
                file = StaticUtils.getTempPath() + @"\hlt" + someRandomWord + ".qpd";
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("Cannot create temp file:\n" + e.Message, "Mitator Revit Plugin", MessageBoxButtons.OK);
                return false;
            }
        }

        public static bool DeleteTempFile(string file)
        {
            try
            {
                StaticUtils.deleteDiskFile(file);
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("Cannot delete temp file:\n" + e.Message, "Mitator Revit Plugin", MessageBoxButtons.OK);
                return false;
            }
        }

        /// <summary>
        /// A name equal to Undefined skips that temperature read, and the pair passes unless both
        /// names are defined. Cooling fails when supply is warmer than return: supply 12 with
        /// return 7 is rejected, and 7 with 12 passes. Heating fails when supply is colder: supply
        /// 50 with return 70 is rejected. Equal temperatures pass in both modes.
        /// </summary>
        public static bool ValidateSelectedPipingSystems(string supplySystem, string returnSystem, List<PipeSystem> supplySystems, List<PipeSystem> returnSystems, bool isCooling)
        {
            double startValue = 0;
            double endValue = 0;

            PipingSystem supplyPipeSystem = GetSelectedPipingSystem(supplySystem, supplySystems);
            PipingSystem returnPipeSystem = GetSelectedPipingSystem(returnSystem, returnSystems);

            if (supplySystem != "Undefined")
            {
                using (CElementParameters supplyParams = new CElementParameters(supplyPipeSystem))
                    supplyParams.tryGetValue(BuiltInParameter.RBS_PIPE_FLUID_TEMPERATURE_PARAM, ref startValue, DisplayUnitType.DUT_CELSIUS);
            }

            if (returnSystem != "Undefined")
            {
                using (CElementParameters returnParams = new CElementParameters(returnPipeSystem))
                    returnParams.tryGetValue(BuiltInParameter.RBS_PIPE_FLUID_TEMPERATURE_PARAM, ref endValue, DisplayUnitType.DUT_CELSIUS);
            }

            if (supplySystem != "Undefined" && returnSystem != "Undefined")
            {
                if (isCooling == true)
                {
                    if (startValue > endValue)
                        return false;
                }
                else
                {
                    if (startValue < endValue)
                        return false;
                }
             }
            return true;
        }

        /// <summary>
        /// Linear search by exact, case-sensitive name; the first match wins and no match returns
        /// null.
        /// </summary>
        public static PipingSystem GetSelectedPipingSystem(string systemName, List<PipeSystem> systems)
        {
            foreach (PipeSystem system in systems)
            {
                if (system.SystemName == systemName)
                    return system.System;
            }
            return null;
        }

        /// <summary>
        /// Family documents and elevation or section views are rejected with a message; every other
        /// view type returns true.
        /// </summary>
        public static bool CheckValidView(UIDocument uiDoc)
        {
            bool isDocumentOk = false;
            if (uiDoc.Document.IsFamilyDocument)
            {
                MessageBox.Show("Command not allowed in family document", "Mitator Revit Plugin", MessageBoxButtons.OK);
                return false;
            }
            else if (uiDoc.ActiveView.ViewType != ViewType.Elevation && uiDoc.ActiveView.ViewType != ViewType.Section)
                isDocumentOk = true;
            else
            {
                MessageBox.Show("This type of component cannot be placed in elevation or section view", "Mitator Revit Plugin", MessageBoxButtons.OK);
                return false;
            }
            return isDocumentOk;
        }
    }
}
