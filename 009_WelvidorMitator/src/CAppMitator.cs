/*
 * Registers the add-in's ribbon controls when Revit starts. OnStartup first makes sure a
 * window-class environment variable has a value. It then finds or creates a panel on the Add-Ins
 * tab and adds one pulldown with eight push buttons. Each button names a command class in this
 * same assembly, which Revit loads when the button is pressed. OnShutdown has nothing to release.
 */
using System;
using System.Reflection;

using Autodesk.Revit.UI;
using Autodesk.Revit.Exceptions;
using Welvidor.RevitCommonUtils;

namespace Welvidor.Mitator
{
    public class CAppMitator : IExternalApplication
    {
        public virtual Autodesk.Revit.UI.Result OnStartup(UIControlledApplication app)
        {
            // The default is applied only when the variable is unset, empty or whitespace, so a
            // value already in the process environment is kept.
            if (String.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("QDRAW_WNDCLASSNAME")) == true)
            {
                Environment.SetEnvironmentVariable("QDRAW_WNDCLASSNAME", "QDRAW_WND_MITATOR");
            }
            Assembly assemblyToUse = Assembly.GetExecutingAssembly();

            RibbonPanel mitatorRibbonPanel = null;
            // Revit throws ArgumentException when a panel with this name already exists on the
            // tab, so the catch reuses that panel instead of creating a second one.
            try
            {
                mitatorRibbonPanel = app.CreateRibbonPanel(Tab.AddIns, "Mitator");
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException)
            {
                // If several panels match, the last one found is kept. If none matches, the
                // variable stays null.
                foreach (RibbonPanel ribbonPanel in app.GetRibbonPanels(Tab.AddIns))
                {
                    if (ribbonPanel.Name.Equals("Mitator"))
                    {
                        mitatorRibbonPanel = ribbonPanel;
                    }
                }
            }
            // The first argument is the internal name, which must be unique within the panel. The
            // second is the caption shown on the ribbon.
            PulldownButtonData pullDownProductStorageData = new PulldownButtonData("MitatorProductStorage", "Product Storage");
            PulldownButton pullDownProductStorage = (PulldownButton)mitatorRibbonPanel.AddItem(pullDownProductStorageData);
            // The small and large icons and the tooltip image are all looked up by resource name
            // in the executing assembly.
            pullDownProductStorage.Image = Welvidor.RevitCommonUtils.StaticUtils.GetEmbeddedImage(assemblyToUse, "Product Storage16x16.png");
            pullDownProductStorage.LargeImage = Welvidor.RevitCommonUtils.StaticUtils.GetEmbeddedImage(assemblyToUse, "Product Storage32x32.png");
            pullDownProductStorage.ToolTip = "Add product via Mitator Product Storage";
            pullDownProductStorage.LongDescription = "Product Storage is a selection tool that makes the selection of the Mitator products quick and " +
                                                     "simple.";
            pullDownProductStorage.ToolTipImage = Welvidor.RevitCommonUtils.StaticUtils.GetEmbeddedImage(assemblyToUse, "mitator_logo.png");

            // Each PushButtonData takes an internal name, a caption, the path of this assembly and
            // the full class name to run. Every button below follows the same pattern and sets
            // only a large image.
            PushButtonData supplyButtonData = new PushButtonData("dSupplyType", "Supply air", assemblyToUse.Location, "Welvidor.Mitator.CdSupplyType");
            PushButton supplyButton = pullDownProductStorage.AddPushButton(supplyButtonData);
            supplyButton.LargeImage = Welvidor.RevitCommonUtils.StaticUtils.GetEmbeddedImage(assemblyToUse, "supply_air_device32x32.png");

            PushButtonData extractButtonData = new PushButtonData("dExtractType", "Extract air", assemblyToUse.Location, "Welvidor.Mitator.CdExtractType");
            PushButton extractButton = pullDownProductStorage.AddPushButton(extractButtonData);
            extractButton.LargeImage = Welvidor.RevitCommonUtils.StaticUtils.GetEmbeddedImage(assemblyToUse, "Extract air 32.png");

            PushButtonData cooledButtonData = new PushButtonData("CoolingBeamType", "Chilled Beam", assemblyToUse.Location, "Welvidor.Mitator.CCoolingBeamType");
            PushButton cooledButton = pullDownProductStorage.AddPushButton(cooledButtonData);
            cooledButton.LargeImage = Welvidor.RevitCommonUtils.StaticUtils.GetEmbeddedImage(assemblyToUse, "chilled_beams_32x32.png");

            PushButtonData flowDamperButtonData = new PushButtonData("dFlowDamperType", "Air flow damper", assemblyToUse.Location, "Welvidor.Mitator.CdFlowDamperType");
            PushButton flowDamperButton = pullDownProductStorage.AddPushButton(flowDamperButtonData);
            flowDamperButton.LargeImage = Welvidor.RevitCommonUtils.StaticUtils.GetEmbeddedImage(assemblyToUse, "air_flow_damper32x32.png");

            PushButtonData fireDamperButtonData = new PushButtonData("dFireDamperType", "Fire damper", assemblyToUse.Location, "Welvidor.Mitator.CdFireDamperType");
            PushButton fireDamperButton = pullDownProductStorage.AddPushButton(fireDamperButtonData);
            fireDamperButton.LargeImage = Welvidor.RevitCommonUtils.StaticUtils.GetEmbeddedImage(assemblyToUse, "fire_damper_32x32.png");

            PushButtonData outdoorButtonData = new PushButtonData("dOutdoorType", "Outdoor supply air", assemblyToUse.Location, "Welvidor.Mitator.CdOutdoorType");
            PushButton outdoorButton = pullDownProductStorage.AddPushButton(outdoorButtonData);
            outdoorButton.LargeImage = Welvidor.RevitCommonUtils.StaticUtils.GetEmbeddedImage(assemblyToUse, "outdoor_supply_air_device_32x32.png");

            PushButtonData exhaustButtonData = new PushButtonData("dExhaustType", "Outdoor exhaust air", assemblyToUse.Location, "Welvidor.Mitator.CdExhaustType");
            PushButton exhaustButton = pullDownProductStorage.AddPushButton(exhaustButtonData);
            exhaustButton.LargeImage = Welvidor.RevitCommonUtils.StaticUtils.GetEmbeddedImage(assemblyToUse, "outdoor_exhaust_air_device_32x32.png");

            PushButtonData otherButtonData = new PushButtonData("dOtherComponentType", "Other duct component", assemblyToUse.Location, "Welvidor.Mitator.CdOtherComponentType");
            PushButton otherButton = pullDownProductStorage.AddPushButton(otherButtonData);
            otherButton.LargeImage = Welvidor.RevitCommonUtils.StaticUtils.GetEmbeddedImage(assemblyToUse, "Other duct component 32.png");

            // Startup always reports success once all buttons are added.
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        public virtual Autodesk.Revit.UI.Result OnShutdown(UIControlledApplication app)
        {
            // Nothing is created at startup that would need releasing, so shutdown only reports
            // success.
            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }
}
