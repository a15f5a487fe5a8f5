/*
 * Declares the add-in's Revit application class, which Revit creates through its public
 * parameterless constructor when it loads an IExternalApplication; that constructor does no work
 * and sets no state, so nothing here affects startup order.
 */
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Runtime.ExceptionServices;

using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;

using MagiCADPluginStatistics;

using g3 = global::Autodesk.Revit.DB;
using Welvidor.RevitCommonUtils;

namespace Welvidor.Pelletix
{
	// =========================
	// CAppPelleTix
	// =========================
#region CAppPelleTix class
	public class CAppPelleTix : IExternalApplication
	{
		public CAppPelleTix()
		{
		}

		public Result OnStartup(UIControlledApplication app)
		{
			System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
			RibbonPanel ribbonPanel = null;
			try
			{
				ribbonPanel = app.CreateRibbonPanel(Tab.AddIns, "PelleTix");
			}
			catch (Autodesk.Revit.Exceptions.ArgumentException)
			{
				// the panel exists already
				foreach (RibbonPanel panel in app.GetRibbonPanels(Tab.AddIns))
				{
					if (panel.Name.Equals("PelleTix"))
						ribbonPanel = panel;
				}
			}
			addButton(ribbonPanel, asm, "CExtAirTerminal", "Air\nterminal", "pelletix_air_terminal_32.png",
				"Add air terminal", "Select an air terminal with ExSelAir and add it into the project.");
			addButton(ribbonPanel, asm, "CExtCoolingBeam", "Chilled\nbeam", "pelletix_chilled_beam_32.png",
				"Add chilled beam", "Select a chilled beam with ExSelAir and add it into the project.");
			addButton(ribbonPanel, asm, "CExtAconOpenLocal", "DXF from\nfile", "pelletix_dxf_file_32.png",
				"Add product from DXF file", "Create a family from a DXF drawing on this computer and add it into the project.");
			addButton(ribbonPanel, asm, "CExtAconOpenUrl", "DXF from\nURL", "pelletix_dxf_url_32.png",
				"Add product from DXF address", "Download a DXF drawing, create a family from it and add it into the project.");
			addButton(ribbonPanel, asm, "CExtAconOpenServer", "DXF from\nserver", "pelletix_dxf_server_32.png",
				"Add product from DXF server", "Download a DXF drawing from the PelleTix server, create a family from it and add it into the project.");
			return Result.Succeeded;
		}

		private static void addButton(RibbonPanel ribbonPanel, System.Reflection.Assembly asm, string className, string text, string image,
			string toolTip, string longDescription)
		{
			PushButton button = (PushButton)ribbonPanel.AddItem(new PushButtonData(className, text, asm.Location, "Welvidor.Pelletix." + className));
			button.LargeImage = StaticUtils.GetEmbeddedImage(asm, image);
			button.ToolTip = toolTip;
			button.LongDescription = longDescription;
		}

		public Result OnShutdown(UIControlledApplication app)
		{
			return Result.Succeeded;
		}
	}
#endregion
}
