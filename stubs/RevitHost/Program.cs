// Host example standing for the CAD program (Revit) and no more: it reads an add-in manifest, starts each
// Application entry (OnStartup), runs one command on a small demo project and prints what came of it.
//   mono RevitHost.exe <manifest.addin> [<command class>] [--view <view name>] [--family-document]
// Picks and placements the command asks for are answered on standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using RevitApp = Autodesk.Revit.ApplicationServices.Application;

namespace RevitHost
{
	public static class Program
	{
		private class AddIn { public string Type, Assembly, FullClassName; }

		public static int Main(string[] args)
		{
			List<string> rest = args.ToList();
			string viewName = option(rest, "--view");
			bool familyDoc = rest.Remove("--family-document");
			if (rest.Count < 1)
			{
				Console.Error.WriteLine("usage: RevitHost <manifest.addin> [<command class>] [--view <view name>] [--family-document]");
				return 2;
			}
			string manifest = Path.GetFullPath(rest[0]);
			List<AddIn> addIns = XDocument.Load(manifest).Root.Elements("AddIn").Select(x => new AddIn
			{
				Type = (string)x.Attribute("Type"),
				Assembly = Path.Combine(Path.GetDirectoryName(manifest), ((string)x.Element("Assembly")).Replace('\\', Path.DirectorySeparatorChar)),
				FullClassName = ((string)x.Element("FullClassName")).Trim()
			}).ToList();

			// as the CAD program does, an assembly asked for by name (e.g. a resource reader) is looked for beside the add-ins
			AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
			{
				string file = new AssemblyName(e.Name).Name + ".dll";
				string dir = addIns.Select(a => Path.GetDirectoryName(a.Assembly)).FirstOrDefault(d => File.Exists(Path.Combine(d, file)));
				return dir != null ? Assembly.LoadFrom(Path.Combine(dir, file)) : null;
			};
			RevitApp app = new RevitApp();
			UIControlledApplication uiControlled = new UIControlledApplication(new Autodesk.Revit.ApplicationServices.ControlledApplication());
			List<IExternalApplication> started = new List<IExternalApplication>();
			foreach (AddIn a in addIns.Where(a => a.Type == "Application"))
			{
				Console.WriteLine("Application " + a.FullClassName + ":");
				try
				{
					IExternalApplication ea = (IExternalApplication)Activator.CreateInstance(load(a));
					Result r = ea.OnStartup(uiControlled);
					started.Add(ea);
					Console.WriteLine("  OnStartup: " + r);
				}
				catch (Exception e) { Console.WriteLine("  OnStartup failed: " + describe(e)); }
			}
			foreach (RibbonPanel p in uiControlled.Panels) printPanel(p);
			foreach (AddIn a in addIns.Where(a => a.Type == "Command"))
			{
				try { load(a); }
				catch (Exception e) { Console.WriteLine("Command " + a.FullClassName + " is not in the build: " + describe(e)); }
			}

			int exit = 0;
			if (rest.Count > 1)
			{
				string cls = rest[1];
				AddIn a = addIns.FirstOrDefault(x => x.FullClassName == cls || x.FullClassName.EndsWith("." + cls));
				if (a == null)
				{
					Console.WriteLine("The manifest names no command " + cls);
					return 2;
				}
				exit = run(app, a, viewName, familyDoc);
			}
			foreach (IExternalApplication ea in started) ea.OnShutdown(uiControlled);
			return exit;
		}

		private static string option(List<string> args, string name)
		{
			int i = args.IndexOf(name);
			if (i < 0 || i + 1 >= args.Count) return null;
			string v = args[i + 1];
			args.RemoveRange(i, 2);
			return v;
		}

		private static Type load(AddIn a)
		{
			Assembly asm = Assembly.LoadFrom(a.Assembly);
			Type t = asm.GetType(a.FullClassName, false);
			if (t == null) throw new TypeLoadException("class " + a.FullClassName + " not found in " + Path.GetFileName(a.Assembly));
			return t;
		}

		private static string describe(Exception e)
		{
			while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			string s = e.GetType().Name + ": " + e.Message;
			return e.InnerException != null ? s + " <- " + describe(e.InnerException) : s;
		}

		private static void printPanel(RibbonPanel p)
		{
			Console.WriteLine("Panel \"" + p.Name + "\"");
			foreach (RibbonItem i in p.GetItems())
			{
				printItem("  ", i);
				if (i is PulldownButton pd) foreach (PushButton b in pd.GetItems()) printItem("    ", b);
			}
		}

		private static void printItem(string indent, RibbonItem i)
		{
			RibbonButton b = i as RibbonButton;
			Console.WriteLine(indent + i.GetType().Name + " " + i.Name + " \"" + (i.ItemText ?? "").Replace("\n", "\\n") + "\""
				+ (i is PushButton pb ? " -> " + pb.ClassName : "")
				+ (b?.m_image != null ? " image" : "") + (b?.m_largeImage != null ? " largeImage" : "") + (b?.m_toolTipImage != null ? " toolTipImage" : "")
				+ (i.ToolTip != null ? " tooltip \"" + i.ToolTip + "\"" : ""));
		}

		private static int run(RevitApp app, AddIn a, string viewName, bool familyDoc)
		{
			Document doc = familyDoc ? DemoProject.familyDocument(app) : DemoProject.create(app);
			if (viewName != null)
			{
				View v = new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>().FirstOrDefault(x => x.Name == viewName);
				if (v == null) { Console.WriteLine("The project has no view " + viewName); return 2; }
				doc.ActiveView = v;
			}
			UIApplication uiApp = new UIApplication(app) { ActiveUIDocument = new UIDocument(doc) };
			ExternalCommandData data = new ExternalCommandData(uiApp);
			string message = "";
			ElementSet elements = new ElementSet();
			Console.WriteLine("Command " + a.FullClassName + " on \"" + doc.Title + "\", active view \"" + doc.ActiveView?.Name + "\"");
			Result result;
			try
			{
				IExternalCommand cmd = (IExternalCommand)Activator.CreateInstance(load(a));
				result = cmd.Execute(data, ref message, elements);
			}
			catch (Exception e)
			{
				Console.WriteLine("Execute failed: " + describe(e));
				Console.WriteLine(e);
				return 1;
			}
			Console.WriteLine("Result: " + result);
			Console.WriteLine("Message: " + message);
			DemoProject.print(doc, Console.Out);
			return result == Result.Failed ? 1 : 0;
		}
	}

	/// <summary>The small project each command runs on.</summary>
	public static class DemoProject
	{
		private static double mm(double v) => v / 304.8;

		public static Document create(RevitApp app)
		{
			Document doc = app.NewProjectDocument("Demo project");
			using (Transaction t = new Transaction(doc, "Demo project"))
			{
				t.Start();
				Level level = Level.Create(doc, 0);
				level.Name = "Level 1";
				doc.ActiveView = View.create(doc, ViewType.FloorPlan, "Level 1", level);
				View.create(doc, ViewType.Elevation, "South", level);
				View.create(doc, ViewType.Section, "Section 1", level);

				DuctType round = doc.addElement(new DuctType(doc, "Round Duct", ConnectorProfileType.Round));
				doc.addElement(new DuctType(doc, "Rectangular Duct", ConnectorProfileType.Rectangular));
				PipeType steel = doc.addElement(new PipeType(doc, "Steel"));
				MechanicalSystemType supplyType = doc.addElement(new MechanicalSystemType(doc, "Supply Air", DuctSystemType.SupplyAir));
				doc.addElement(new MechanicalSystemType(doc, "Return Air", DuctSystemType.ReturnAir));
				doc.addElement(new MechanicalSystemType(doc, "Exhaust Air", DuctSystemType.ExhaustAir));
				PipingSystemType hs = doc.addElement(new PipingSystemType(doc, "Hydronic Supply", PipeSystemType.SupplyHydronic));
				PipingSystemType hr = doc.addElement(new PipingSystemType(doc, "Hydronic Return", PipeSystemType.ReturnHydronic));

				// supply-air duct run: a straight duct, an elbow, and a duct going on at right angles, at 2700 mm
				double z = mm(2700);
				Duct d1 = Duct.Create(doc, supplyType.Id, round.Id, level.Id, new XYZ(0, 0, z), new XYZ(mm(4000), 0, z));
				Duct d2 = Duct.Create(doc, supplyType.Id, round.Id, level.Id, new XYZ(mm(4000), 0, z), new XYZ(mm(4000), mm(3000), z));
				d1.Diameter = mm(250); d2.Diameter = mm(250);
				MechanicalSystem supply = MechanicalSystem.Create(doc, supplyType.Id, "Supply Air 1");
				supply.Add(d1.ConnectorManager.Connectors);
				supply.Add(d2.ConnectorManager.Connectors);
				doc.Create.NewElbowFitting(d1.ConnectorManager.Lookup(1), d2.ConnectorManager.Lookup(0));

				PipingSystem supplyWater = PipingSystem.Create(doc, hs.Id, "Hydronic Supply 1");
				PipingSystem returnWater = PipingSystem.Create(doc, hr.Id, "Hydronic Return 1");
				supplyWater.get_Parameter(BuiltInParameter.RBS_PIPE_FLUID_TEMPERATURE_PARAM).Set(UnitUtils.ConvertToInternalUnits(14, DisplayUnitType.DUT_CELSIUS));
				returnWater.get_Parameter(BuiltInParameter.RBS_PIPE_FLUID_TEMPERATURE_PARAM).Set(UnitUtils.ConvertToInternalUnits(17, DisplayUnitType.DUT_CELSIUS));
				Pipe ps = Pipe.Create(doc, hs.Id, steel.Id, level.Id, new XYZ(0, mm(1000), mm(2900)), new XYZ(mm(4000), mm(1000), mm(2900)));
				Pipe pr = Pipe.Create(doc, hr.Id, steel.Id, level.Id, new XYZ(0, mm(1200), mm(2900)), new XYZ(mm(4000), mm(1200), mm(2900)));
				ps.Diameter = mm(20); pr.Diameter = mm(20);
				supplyWater.Add(ps.ConnectorManager.Connectors);
				returnWater.Add(pr.ConnectorManager.Connectors);
				t.Commit();
			}
			return doc;
		}

		public static Document familyDocument(RevitApp app)
		{
			Document doc = new Document(app, true, "Family1");
			using (Transaction t = new Transaction(doc, "Family"))
			{
				t.Start();
				doc.ActiveView = View.create(doc, ViewType.FloorPlan, "Ref. Level");
				t.Commit();
			}
			return doc;
		}

		private static string mmStr(double feet) => Math.Round(feet * 304.8, 1).ToString(CultureInfo.InvariantCulture);
		private static string pointStr(XYZ p) => "(" + mmStr(p.X) + ", " + mmStr(p.Y) + ", " + mmStr(p.Z) + ") mm";

		public static void print(Document doc, TextWriter w)
		{
			w.WriteLine("Project \"" + doc.Title + "\":");
			foreach (Family f in new FilteredElementCollector(doc).OfClass(typeof(Family)).Cast<Family>())
			{
				w.WriteLine("  Family " + f.Id + " \"" + f.Name + "\" category " + f.FamilyCategory?.Name);
				foreach (ElementId sid in f.GetFamilySymbolIds())
				{
					FamilySymbol s = (FamilySymbol)doc.GetElement(sid);
					w.WriteLine("    Type " + s.Id + " \"" + s.Name + "\"" + parameters(s));
				}
			}
			foreach (Element e in new FilteredElementCollector(doc).WhereElementIsNotElementType().Where(e => e is FamilyInstance || e is MEPCurve || e is MEPSystem))
			{
				w.Write("  " + e.GetType().Name + " " + e.Id + " \"" + e.Name + "\"");
				if (e is FamilyInstance fi) w.Write(" of " + fi.Symbol.FamilyName + " : " + fi.Symbol.Name);
				if (e.Location is LocationPoint lp) w.Write(" at " + pointStr(lp.Point));
				if (e.Location is LocationCurve lc) w.Write(" from " + pointStr(lc.Curve.GetEndPoint(0)) + " to " + pointStr(lc.Curve.GetEndPoint(1)));
				w.WriteLine(parameters(e));
				ConnectorManager cm = (e as MEPCurve)?.ConnectorManager ?? (e as FamilyInstance)?.MEPModel.ConnectorManager;
				if (cm != null) foreach (Connector c in cm.Connectors) w.WriteLine("      connector " + c.Id + ": " + c + (c.MEPSystem != null ? " system \"" + c.MEPSystem.Name + "\"" : ""));
			}
		}

		private static string parameters(Element e)
		{
			List<string> l = new List<string>();
			foreach (Parameter p in e.Parameters)
				if (p.HasValue && p.AsValueString() != null) l.Add(p.Definition.Name + "=" + p.AsValueString());
			return l.Count == 0 ? "" : " [" + string.Join("; ", l) + "]";
		}
	}
}
