/*
 * Registers a Revit external application that sets up a "Privoza" ribbon panel on the Add-Ins tab
 * when Revit starts. OnStartup gets the panel, creating it or reusing one that already exists. It
 * then adds two push buttons. Each button binds to a command class in this assembly and gets icons
 * and tooltips from the assembly's embedded resources. OnShutdown does no cleanup.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Drawing;
using System.Windows.Interop;
using System.Data.SqlClient;
using System.Web;
using Welvidor;
using Welvidor.RevitCommonUtils;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Data.Odbc;
using System.IO.IsolatedStorage;
using System.Runtime.CompilerServices;
using System.Reflection;

namespace Welvidor.Privoza
{
    public class CAppPrivoza : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication app)
        {
            Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
            RibbonPanel ribbonPanel = null;
            try
            {
                ribbonPanel = app.CreateRibbonPanel(Tab.AddIns, "Privoza");
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException)
            {
                // This exception will be thrown if the panel already exits
                // Check if the panel already exists
                List<RibbonPanel> panels = app.GetRibbonPanels(Tab.AddIns);
                // All panels on the tab are scanned, so if several are named "Privoza", the last
                // match is the one reused.
                foreach (RibbonPanel panel in panels)
                {
                    if (panel.Name.Equals("Privoza"))
                    {
                        ribbonPanel = panel;
                    }
                }
            }
            // One string is both the button's internal name, which must be unique in the panel,
            // and its visible label.
            string siln = "DIMsilencer";
            // The assembly path and full class name tell Revit which command type to load and run
            // when the button is clicked.
            PushButton pbSilencer = (PushButton)ribbonPanel.AddItem(new PushButtonData(siln, siln, asm.Location, "Welvidor.Privoza.CExtDIMsilencer"));
            // Icons come from resources embedded in this assembly: the 16-pixel image is for small
            // display and the 32-pixel image for large.
            pbSilencer.Image = StaticUtils.GetEmbeddedImage(asm, "DIMsilencer_ribbon_16.bmp");
            pbSilencer.LargeImage = StaticUtils.GetEmbeddedImage(asm, "DIMsilencer_ribbon_32.bmp");

            pbSilencer.ToolTip = "Add silencer";
            pbSilencer.LongDescription = "Based on the specified requirements DIMsilencer provides quick, professional sound calculation as well as simple product selection combined with a high degree of user-friendliness.\nWith the MagiCAD plugin you can easily export silencers into project.";
            pbSilencer.ToolTipImage = StaticUtils.GetEmbeddedImage(asm, "privoza_logo.bmp");

            // The "\n" splits the button label over two lines on the ribbon.
            PushButton pbQst = (PushButton)ribbonPanel.AddItem(new PushButtonData("LindQST", "Privoza Quick\nSelection Tool", 
                asm.Location, "Welvidor.Privoza.CExtLindQST"));
            pbQst.Image = StaticUtils.GetEmbeddedImage(asm, "lindqst_ribbon_16.bmp");
            pbQst.LargeImage = StaticUtils.GetEmbeddedImage(asm, "lindqst_ribbon_32.bmp");

            pbQst.ToolTip = "Add air- and waterborne products";
            pbQst.LongDescription = "LindQST (Privoza Quick Selection Tool) is an advanced web tool that makes the selection of Privoza’s air- and waterborne products quick and simple.\nWith the MagiCAD plugin you can easily export products into project.";
            pbQst.ToolTipImage = StaticUtils.GetEmbeddedImage(asm, "privoza_logo.bmp");

            // Returning Succeeded tells Revit that startup completed and the buttons are
            // available.
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication app)
        {
            return Result.Succeeded;
        }
    }
}
