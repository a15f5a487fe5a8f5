// Plain stand-in of the host API (see README.md, Stand-ins): the UI side. Ribbon items are only recorded;
// interactive picks and placements ask on the console (standard input), so a run answers them there.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Autodesk.Revit.UI
{
	public enum Result { Cancelled = 1, Succeeded = 0, Failed = -1 }
	public enum Tab { AddIns, Analyze }

	public interface IExternalApplication
	{
		Result OnStartup(UIControlledApplication application);
		Result OnShutdown(UIControlledApplication application);
	}

	public interface IExternalCommand
	{
		Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
	}

	public partial class ExternalCommandData
	{
		public ExternalCommandData(UIApplication app) { Application = app; }
		public UIApplication Application { get; }
	}

	public partial class UIApplication
	{
		public UIApplication(Autodesk.Revit.ApplicationServices.Application app) { Application = app; }
		public Autodesk.Revit.ApplicationServices.Application Application { get; }
		public UIDocument ActiveUIDocument { get; set; }
	}

	public partial class UIControlledApplication
	{
		internal readonly List<RibbonPanel> m_panels = new List<RibbonPanel>();
		public UIControlledApplication(Autodesk.Revit.ApplicationServices.ControlledApplication app) { ControlledApplication = app; }
		public Autodesk.Revit.ApplicationServices.ControlledApplication ControlledApplication { get; }
		/// <summary>Every panel made so far, for the host to print.</summary>
		public IList<RibbonPanel> Panels => m_panels;
		public RibbonPanel CreateRibbonPanel(string name) => CreateRibbonPanel(Tab.AddIns, name);
		public RibbonPanel CreateRibbonPanel(Tab tab, string name)
		{
			if (m_panels.Any(p => p.Name == name)) throw new Autodesk.Revit.Exceptions.ArgumentException("The panel " + name + " already exists.");
			RibbonPanel p = new RibbonPanel(name);
			m_panels.Add(p);
			return p;
		}
		public List<RibbonPanel> GetRibbonPanels() => GetRibbonPanels(Tab.AddIns);
		public List<RibbonPanel> GetRibbonPanels(Tab tab) => m_panels.ToList();
	}

	public partial class UIDocument
	{
		public UIDocument(Document doc) { Document = doc; Selection = new Selection.Selection(this); }
		public Document Document { get; }
		public View ActiveView { get => Document.ActiveView; set => Document.ActiveView = value; }
		public Selection.Selection Selection { get; }

		/// <summary>Asks on the console for the insertion point (x y z in mm) and places one instance.</summary>
		public void PromptForFamilyInstancePlacement(FamilySymbol symbol)
		{
			XYZ p = ConsolePrompt.point("Place an instance of " + symbol.FamilyName + " : " + symbol.Name);
			if (p == null) throw new Autodesk.Revit.Exceptions.OperationCanceledException();
			using (Transaction t = new Transaction(Document, "Place " + symbol.Name))
			{
				t.Start();
				if (!symbol.IsActive) symbol.Activate(); // placing in the UI activates the type
				Document.Create.NewFamilyInstance(p, symbol, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
				t.Commit();
			}
		}
	}

	/// <summary>Console questions of the stand-in (standard input answers them; an empty line or end of input cancels).</summary>
	public static class ConsolePrompt
	{
		public static string ask(string question)
		{
			Console.WriteLine("? " + question);
			Console.Out.Flush();
			string line = Console.In.ReadLine();
			if (line != null) Console.WriteLine("> " + line.Trim());
			return string.IsNullOrWhiteSpace(line) || line.Trim().ToLowerInvariant() == "cancel" ? null : line.Trim();
		}
		public static XYZ point(string question)
		{
			string a = ask(question + " (point x y z in mm)");
			if (a == null) return null;
			double[] v = a.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, CultureInfo.InvariantCulture) / 304.8).ToArray();
			return new XYZ(v[0], v.Length > 1 ? v[1] : 0, v.Length > 2 ? v[2] : 0);
		}
	}


	// ---------------- ribbon ----------------

	public partial class RibbonPanel
	{
		internal readonly List<RibbonItem> m_items = new List<RibbonItem>();
		internal RibbonPanel(string name) { Name = name; }
		public string Name { get; }
		public IList<RibbonItem> GetItems() => m_items.ToList();
		public RibbonItem AddItem(RibbonItemData data)
		{
			RibbonItem item = data.create();
			m_items.Add(item);
			return item;
		}
	}

	public abstract partial class RibbonItemData
	{
		protected RibbonItemData(string name) { Name = name; }
		public string Name { get; }
		public string Text { get; set; }
		public string ToolTip { get; set; }
		public string LongDescription { get; set; }
		internal abstract RibbonItem create();
	}

	public abstract partial class ButtonData : RibbonItemData
	{
		protected ButtonData(string name, string text) : base(name) { Text = text; }
		// images are kept as objects, so that the classes load where WPF is absent
		internal object m_image, m_largeImage, m_toolTipImage;
		public System.Windows.Media.ImageSource Image { get => (System.Windows.Media.ImageSource)m_image; set => m_image = value; }
		public System.Windows.Media.ImageSource LargeImage { get => (System.Windows.Media.ImageSource)m_largeImage; set => m_largeImage = value; }
		public System.Windows.Media.ImageSource ToolTipImage { get => (System.Windows.Media.ImageSource)m_toolTipImage; set => m_toolTipImage = value; }
	}

	public partial class PushButtonData : ButtonData
	{
		public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text) { AssemblyName = assemblyName; ClassName = className; }
		public string AssemblyName { get; set; }
		public string ClassName { get; set; }
		internal override RibbonItem create() => new PushButton(this);
	}

	public partial class PulldownButtonData : ButtonData
	{
		public PulldownButtonData(string name, string text) : base(name, text) { }
		internal override RibbonItem create() => new PulldownButton(this);
	}

	public abstract partial class RibbonItem
	{
		protected RibbonItem(RibbonItemData d) { Name = d.Name; ItemText = d.Text; ToolTip = d.ToolTip; LongDescription = d.LongDescription; }
		public string Name { get; }
		public string ItemText { get; set; }
		public string ToolTip { get; set; }
		public string LongDescription { get; set; }
	}

	public partial class RibbonButton : RibbonItem
	{
		protected RibbonButton(ButtonData d) : base(d) { m_image = d.m_image; m_largeImage = d.m_largeImage; m_toolTipImage = d.m_toolTipImage; }
		internal object m_image, m_largeImage, m_toolTipImage;
		public System.Windows.Media.ImageSource Image { get => (System.Windows.Media.ImageSource)m_image; set => m_image = value; }
		public System.Windows.Media.ImageSource LargeImage { get => (System.Windows.Media.ImageSource)m_largeImage; set => m_largeImage = value; }
		public System.Windows.Media.ImageSource ToolTipImage { get => (System.Windows.Media.ImageSource)m_toolTipImage; set => m_toolTipImage = value; }
	}

	public partial class PushButton : RibbonButton
	{
		internal PushButton(PushButtonData d) : base(d) { AssemblyName = d.AssemblyName; ClassName = d.ClassName; }
		public string AssemblyName { get; }
		public string ClassName { get; }
	}

	public partial class PulldownButton : RibbonButton
	{
		internal readonly List<PushButton> m_buttons = new List<PushButton>();
		internal PulldownButton(PulldownButtonData d) : base(d) { }
		public PushButton AddPushButton(PushButtonData d) { PushButton b = new PushButton(d); m_buttons.Add(b); return b; }
		public IList<PushButton> GetItems() => m_buttons.ToList();
	}
}

namespace Autodesk.Revit.ApplicationServices
{
	public partial class ControlledApplication
	{
		public string VersionNumber => "2019";
	}
}

namespace Autodesk.Revit.UI.Selection
{
	public enum ObjectType { Nothing, Element, PointOnElement, Edge, Face, LinkedElement, Subelement }

	public interface ISelectionFilter
	{
		bool AllowElement(Element elem);
		bool AllowReference(Reference reference, XYZ position);
	}

	public partial class Selection
	{
		private readonly UIDocument m_uiDoc;
		private readonly List<ElementId> m_selected = new List<ElementId>();
		internal Selection(UIDocument uiDoc) { m_uiDoc = uiDoc; }
		public void ClearSelection() => m_selected.Clear();
		public void AddToSelection(Element e) { if (!m_selected.Contains(e.Id)) m_selected.Add(e.Id); }

		public Reference PickObject(ObjectType type) => PickObject(type, null, "Select an element");
		public Reference PickObject(ObjectType type, string prompt) => PickObject(type, null, prompt);
		public Reference PickObject(ObjectType type, ISelectionFilter filter) => PickObject(type, filter, "Select an element");
		/// <summary>Lists the elements the filter allows and asks for one id on the console.</summary>
		public Reference PickObject(ObjectType type, ISelectionFilter filter, string prompt)
		{
			Document doc = m_uiDoc.Document;
			List<Element> allowed = new FilteredElementCollector(doc).WhereElementIsNotElementType()
				.Where(e => e.Category != null && !(e is View) && (filter == null || filter.AllowElement(e))).ToList();
			foreach (Element e in allowed) Console.WriteLine("  " + e.Id.IntegerValue + "  " + e.Category.Name + " : " + e.Name);
			while (true)
			{
				string a = ConsolePrompt.ask(prompt + " (element id)");
				if (a == null) throw new Autodesk.Revit.Exceptions.OperationCanceledException();
				Element e = int.TryParse(a, out int id) ? doc.GetElement(new ElementId(id)) : null;
				if (e != null && allowed.Contains(e))
				{
					XYZ at = e.Location is LocationPoint lp ? lp.Point : e.Location is LocationCurve lc ? lc.Curve.Evaluate(0.5, true) : XYZ.Zero;
					if (type == ObjectType.PointOnElement)
					{
						XYZ p = ConsolePrompt.point("Point on " + e.Name);
						if (p != null) at = e.Location is LocationCurve c ? c.Curve.Project(p).XYZPoint : p;
					}
					return new Reference(e) { GlobalPoint = at };
				}
				Console.WriteLine("  not selectable: " + a);
			}
		}
		public IList<Reference> PickObjects(ObjectType type, ISelectionFilter filter, string prompt)
		{
			List<Reference> refs = new List<Reference>();
			try { while (true) refs.Add(PickObject(type, filter, prompt)); }
			catch (Autodesk.Revit.Exceptions.OperationCanceledException) { }
			return refs;
		}
		public XYZ PickPoint(string prompt)
		{
			XYZ p = ConsolePrompt.point(prompt);
			if (p == null) throw new Autodesk.Revit.Exceptions.OperationCanceledException();
			return p;
		}
	}
}
