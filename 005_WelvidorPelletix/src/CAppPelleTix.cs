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

using MagiCAD.Plugins.Statistics;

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

	}
#endregion
}
