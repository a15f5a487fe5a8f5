// Plain stand-in of the host API (see README.md, Stand-ins): documents on disk as plain XML, and loading families into a project.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.Revit.DB
{
	public partial class Document
	{
		public void Save() { DocumentFile.write(this, PathName); IsModified = false; }
		public void SaveAs(string path) => SaveAs(path, new SaveAsOptions());
		public void SaveAs(string path, SaveAsOptions options)
		{
			if (File.Exists(path) && !options.OverwriteExistingFile) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The file " + path + " already exists.");
			DocumentFile.write(this, path);
			PathName = path;
			Title = Path.GetFileNameWithoutExtension(path);
			IsModified = false;
		}

		/// <summary>
		/// Loads this family document into the target document (a project or another family document). Called on
		/// a project with a family document, it loads that one into the project.
		/// </summary>
		public Family LoadFamily(Document targetDocument) => LoadFamily(targetDocument, null);
		public Family LoadFamily(Document targetDocument, IFamilyLoadOptions options)
		{
			if (IsFamilyDocument)
			{
				if (targetDocument.m_activeTransaction != null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document is modifiable: a family cannot be loaded inside a transaction.");
				return targetDocument.loadFamilyFrom(this, options);
			}
			if (m_activeTransaction != null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document is modifiable: a family cannot be loaded inside a transaction.");
			return loadFamilyFrom(targetDocument, options);
		}

		/// <summary>Puts a family document into this one: a Family and one FamilySymbol per family type.</summary>
		private Family loadFamilyFrom(Document familyDocument, IFamilyLoadOptions options)
		{
			if (!familyDocument.IsFamilyDocument) throw new Autodesk.Revit.Exceptions.ArgumentException("The document is not a family document.");
			string name = familyDocument.OwnerFamily.Name;
			Family family = elements.OfType<Family>().FirstOrDefault(f => f.Name == name && f.m_source != null);
			if (family != null)
			{
				bool overwrite = false;
				if (options == null || !options.OnFamilyFound(elements.OfType<FamilyInstance>().Any(i => i.Symbol?.Family == family), out overwrite))
					return family;
			}
			else
			{
				family = new Family(this) { Name = name };
				addElementOutsideTransaction(family);
			}
			family.Category = familyDocument.OwnerFamily.Category;
			family.FamilyPlacementType = familyDocument.OwnerFamily.FamilyPlacementType;
			family.m_source = familyDocument.copy();
			family.m_params.Clear();
			foreach (var kv in familyDocument.OwnerFamily.m_params) family.m_params[kv.Key] = kv.Value.cloneFor(family);
			FamilyManager fm = familyDocument.FamilyManager;
			List<FamilyType> types = fm.m_types.Count > 0 ? fm.m_types : new List<FamilyType> { new FamilyType(name) };
			foreach (FamilyType t in types)
			{
				FamilySymbol s = elements.OfType<FamilySymbol>().FirstOrDefault(x => x.Family == family && x.Name == t.Name);
				// the types of a generic annotation family are annotation symbol types
				if (s == null) { s = family.Category?.Id.IntegerValue == (int)BuiltInCategory.OST_GenericAnnotation ? new AnnotationSymbolType(this, family) : new FamilySymbol(this, family); s.Name = t.Name; addElementOutsideTransaction(s); }
				s.Category = family.Category; s.FamilyName = family.Name;
				foreach (FamilyParameter p in fm.m_params.Where(p => !p.IsInstance))
				{
					Parameter sp = p.elementParameter(s);
					t.m_values.TryGetValue(p, out object v);
					sp.init(v);
				}
			}
			foreach (FamilyInstance i in elements.OfType<FamilyInstance>().Where(i => i.Symbol?.Family == family)) i.addInstanceParameters();
			return family;
		}
		public bool LoadFamily(Document familyDocument, IFamilyLoadOptions options, out Family family) { family = LoadFamily(familyDocument, options); return family != null; }
		public bool LoadFamily(string filename, IFamilyLoadOptions options, out Family family)
		{
			if (!File.Exists(filename)) { family = null; return false; }
			Document fd = DocumentFile.read(Application, filename);
			family = loadFamilyFrom(fd, options);
			fd.Close(false);
			return true;
		}
		public bool LoadFamily(string filename, out Family family) => LoadFamily(filename, null, out family);
		public bool LoadFamily(string filename) => LoadFamily(filename, null, out Family f);
		public bool LoadFamilySymbol(string filename, string symbolName, out FamilySymbol symbol)
		{
			LoadFamily(filename, null, out Family f);
			symbol = f == null ? null : elements.OfType<FamilySymbol>().FirstOrDefault(s => s.Family == f && s.Name == symbolName);
			return symbol != null;
		}

		/// <summary>Gives back the family's document, for editing; loading it again updates the family.</summary>
		public Document EditFamily(Family family)
		{
			if (IsModifiable) throw new Autodesk.Revit.Exceptions.InvalidOperationException("EditFamily cannot be called inside a transaction.");
			if (family?.m_source == null) throw new Autodesk.Revit.Exceptions.ArgumentException("The family cannot be edited.");
			Document d = family.m_source.copy();
			d.OwnerFamily.Name = family.Name;
			Application?.m_documents.Add(d);
			return d;
		}

		private void addElementOutsideTransaction(Element e) => addElement(e);

		/// <summary>A copy of a family document (loaded families keep their own).</summary>
		internal Document copy()
		{
			string tmp = Path.GetTempFileName();
			try { DocumentFile.write(this, tmp); Document d = DocumentFile.read(Application, tmp); d.Application?.m_documents.Remove(d); d.Title = Title; return d; }
			finally { File.Delete(tmp); }
		}
	}

	public partial class FamilyInstance
	{
		/// <summary>Instance parameters of the family, with their values from the family's current type.</summary>
		internal void addInstanceParameters()
		{
			Document src = Symbol?.Family?.m_source;
			if (src == null) return;
			FamilyManager fm = src.FamilyManager;
			FamilyType t = fm.m_types.FirstOrDefault(x => x.Name == Symbol.Name) ?? fm.CurrentType;
			foreach (FamilyParameter p in fm.m_params.Where(p => p.IsInstance))
			{
				if (LookupParameter(p.Definition.Name) != null && base.LookupParameter(p.Definition.Name) != null) continue;
				Parameter ip = p.elementParameter(this);
				object v = null;
				t?.m_values.TryGetValue(p, out v);
				ip.init(v);
			}
		}
	}

	/// <summary>The stand-in's file form of a document: plain XML of its elements and parameters.</summary>
	public static partial class DocumentFile
	{
		private static string str(double d) => d.ToString("R", CultureInfo.InvariantCulture);
		private static string str(XYZ p) => str(p.X) + " " + str(p.Y) + " " + str(p.Z);
		private static XYZ xyz(string s) { double[] v = s.Split(' ').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray(); return new XYZ(v[0], v[1], v[2]); }
		private static string val(object v) => v == null ? null : v is double d ? str(d) : v is ElementId id ? id.IntegerValue.ToString() : Convert.ToString(v, CultureInfo.InvariantCulture);
		private static object parse(StorageType t, string s)
		{
			if (s == null) return null;
			switch (t)
			{
				case StorageType.Double: return double.Parse(s, CultureInfo.InvariantCulture);
				case StorageType.Integer: return int.Parse(s, CultureInfo.InvariantCulture);
				case StorageType.ElementId: return new ElementId(int.Parse(s, CultureInfo.InvariantCulture));
				default: return s;
			}
		}

		private static XElement param(Parameter p) => new XElement("Parameter",
			new XAttribute("name", p.Definition.Name), new XAttribute("storage", p.StorageType),
			p.Definition is InternalDefinition d && d.BuiltInParameter != BuiltInParameter.INVALID ? new XAttribute("builtIn", (int)d.BuiltInParameter) : null,
			p.IsShared ? new XAttribute("guid", p.GUID) : null,
			p.m_associated != null ? new XAttribute("familyParameter", p.m_associated.Definition.Name) : null,
			val(p.AsObject()) != null ? new XAttribute("value", val(p.AsObject())) : null);

		public static void write(Document doc, string path) => new XDocument(toXml(doc)).Save(path);
		internal static XElement toXml(Document doc)
		{
			XElement root = new XElement(doc.IsFamilyDocument ? "FamilyDocument" : "Document", new XAttribute("title", doc.Title));
			if (doc.IsFamilyDocument)
			{
				Family f = doc.OwnerFamily;
				root.Add(new XElement("Family", new XAttribute("name", f.Name),
					f.Category != null ? new XAttribute("category", f.Category.Id.IntegerValue) : null,
					new XAttribute("placement", f.FamilyPlacementType), f.m_params.Values.Select(param)));
				FamilyManager fm = doc.FamilyManager;
				root.Add(new XElement("FamilyParameters", fm.m_params.Select(p => new XElement("FamilyParameter",
					new XAttribute("name", p.Definition.Name), new XAttribute("type", p.Definition.ParameterType), new XAttribute("group", p.Definition.ParameterGroup),
					new XAttribute("instance", p.IsInstance), new XAttribute("storage", p.StorageType),
					((InternalDefinition)p.Definition).BuiltInParameter != BuiltInParameter.INVALID ? new XAttribute("builtIn", (int)((InternalDefinition)p.Definition).BuiltInParameter) : null,
					p.IsShared ? new XAttribute("guid", p.GUID) : null, p.Formula != null ? new XAttribute("formula", p.Formula) : null))));
				root.Add(new XElement("FamilyTypes", fm.CurrentType != null ? new XAttribute("current", fm.CurrentType.Name) : null,
					fm.m_types.Select(t => new XElement("FamilyType", new XAttribute("name", t.Name),
						t.m_values.Where(kv => kv.Value != null && fm.m_params.Contains(kv.Key)).Select(kv => new XElement("Value", new XAttribute("parameter", kv.Key.Definition.Name), new XAttribute("value", val(kv.Value))))))));
			}
			XElement elems = new XElement("Elements");
			foreach (Element e in doc.elements.OrderBy(e => e.Id.IntegerValue))
			{
				if (e is Family && e == doc.OwnerFamily || e is ProjectInfo) continue;
				XElement x = new XElement("Element", new XAttribute("class", e.GetType().Name), new XAttribute("id", e.Id.IntegerValue), new XAttribute("name", e.Name ?? ""),
					e.Category != null ? new XAttribute("category", e.Category.Id.IntegerValue) : null);
				switch (e)
				{
					case ReferencePlane rp: x.Add(new XAttribute("bubbleEnd", str(rp.BubbleEnd)), new XAttribute("freeEnd", str(rp.FreeEnd)), new XAttribute("normal", str(rp.Normal))); break;
					case ConnectorElement ce:
						x.Add(new XAttribute("domain", ce.Domain), new XAttribute("shape", ce.Shape), new XAttribute("origin", str(ce.Origin)), new XAttribute("direction", str(ce.CoordinateSystem.BasisZ)),
							new XAttribute("flow", ce.Direction), new XAttribute("ductSystem", ce.DuctSystemType), new XAttribute("pipeSystem", ce.PipeSystemType), new XAttribute("primary", ce.IsPrimary),
							ce.m_hostId != null ? new XAttribute("host", ce.m_hostId.IntegerValue) : null);
						break;
					case Level l: x.Add(new XAttribute("elevation", str(l.Elevation))); break;
					case View v: x.Add(new XAttribute("viewType", v.ViewType)); break;
				}
				if (e.Location is LocationPoint lp) x.Add(new XAttribute("point", str(lp.Point)));
				if (e.Location is LocationCurve lc) x.Add(new XAttribute("curve", str(lc.Curve.GetEndPoint(0)) + ";" + str(lc.Curve.GetEndPoint(1))));
				writeMore(e, x);
				x.Add(e.m_params.Values.Select(param));
				elems.Add(x);
			}
			root.Add(elems, subcategories(doc));
			return root;
		}

		public static Document read(Autodesk.Revit.ApplicationServices.Application app, string path)
		{
			XElement root;
			try { root = XDocument.Load(path).Root; }
			catch (Exception e) { throw new Autodesk.Revit.Exceptions.InvalidOperationException("The file " + path + " is not a document: " + e.Message); }
			return fromXml(app, root, path);
		}
		internal static Document fromXml(Autodesk.Revit.ApplicationServices.Application app, XElement root, string path)
		{
			bool isFamily = root.Name == "FamilyDocument";
			Document doc = new Document(app, isFamily, (string)root.Attribute("title") ?? Path.GetFileNameWithoutExtension(path)) { PathName = path };
			Dictionary<string, FamilyParameter> fps = new Dictionary<string, FamilyParameter>();
			if (isFamily)
			{
				XElement fx = root.Element("Family");
				Family f = doc.OwnerFamily;
				f.Name = (string)fx?.Attribute("name") ?? doc.Title;
				if (fx?.Attribute("category") != null) f.Category = doc.Settings.Categories.byId(new ElementId(num<BuiltInCategory>(fx.Attribute("category"))));
				if (fx?.Attribute("placement") != null) f.FamilyPlacementType = (FamilyPlacementType)Enum.Parse(typeof(FamilyPlacementType), (string)fx.Attribute("placement"));
				if (fx != null) readParams(f, fx, null);
				foreach (XElement px in root.Element("FamilyParameters")?.Elements() ?? Enumerable.Empty<XElement>())
				{
					ParameterType type = (ParameterType)Enum.Parse(typeof(ParameterType), (string)px.Attribute("type"));
					BuiltInParameter bip = px.Attribute("builtIn") != null ? (BuiltInParameter)num<BuiltInParameter>(px.Attribute("builtIn")) : BuiltInParameter.INVALID;
					FamilyParameter p = new FamilyParameter((string)px.Attribute("name"), type, (BuiltInParameterGroup)Enum.Parse(typeof(BuiltInParameterGroup), (string)px.Attribute("group")), (bool)px.Attribute("instance"), bip)
					{ StorageType = (StorageType)Enum.Parse(typeof(StorageType), (string)px.Attribute("storage")), Formula = (string)px.Attribute("formula") };
					if (px.Attribute("guid") != null) p.GUID = (Guid)px.Attribute("guid");
					doc.FamilyManager.m_params.Add(p);
					fps[p.Definition.Name] = p;
				}
				XElement tx = root.Element("FamilyTypes");
				foreach (XElement t in tx?.Elements() ?? Enumerable.Empty<XElement>())
				{
					FamilyType ft = new FamilyType((string)t.Attribute("name"));
					foreach (XElement v in t.Elements())
						if (fps.TryGetValue((string)v.Attribute("parameter"), out FamilyParameter p)) ft.m_values[p] = parse(p.StorageType, (string)v.Attribute("value"));
					doc.FamilyManager.m_types.Add(ft);
				}
				doc.FamilyManager.CurrentType = doc.FamilyManager.m_types.FirstOrDefault(t => t.Name == (string)tx?.Attribute("current")) ?? doc.FamilyManager.m_types.FirstOrDefault();
			}
			readSubcategories(doc, root);
			foreach (XElement x in root.Element("Elements")?.Elements() ?? Enumerable.Empty<XElement>())
			{
				Element e = make(doc, x);
				e.Id = new ElementId((int)x.Attribute("id"));
				e.Name = (string)x.Attribute("name");
				if (x.Attribute("category") != null) e.Category = doc.Settings.Categories.byId(new ElementId(num<BuiltInCategory>(x.Attribute("category"))));
				if (x.Attribute("point") != null) e.Location = new LocationPoint(xyz((string)x.Attribute("point")));
				if (x.Attribute("curve") != null) { string[] c = ((string)x.Attribute("curve")).Split(';'); e.Location = new LocationCurve(Line.CreateBound(xyz(c[0]), xyz(c[1]))); }
				readParams(e, x, fps);
				doc.addElement(e);
			}
			doc.IsModified = false;
			return doc;
		}

		private static void readParams(Element e, XElement x, Dictionary<string, FamilyParameter> fps)
		{
			foreach (XElement px in x.Elements("Parameter"))
			{
				StorageType st = (StorageType)Enum.Parse(typeof(StorageType), (string)px.Attribute("storage"));
				Parameter p = px.Attribute("builtIn") != null
					? e.AddParameter((BuiltInParameter)num<BuiltInParameter>(px.Attribute("builtIn")), st)
					: e.AddParameter((string)px.Attribute("name"), st);
				if (px.Attribute("guid") != null) p.GUID = (Guid)px.Attribute("guid");
				p.init(parse(st, (string)px.Attribute("value")));
				if (fps != null && px.Attribute("familyParameter") != null && fps.TryGetValue((string)px.Attribute("familyParameter"), out FamilyParameter fp))
				{ p.m_associated = fp; fp.m_associated.Add(p); }
			}
		}

		private static Element make(Document doc, XElement x)
		{
			switch ((string)x.Attribute("class"))
			{
				case "ReferencePlane":
					XYZ b = xyz((string)x.Attribute("bubbleEnd")), f = xyz((string)x.Attribute("freeEnd")), n = xyz((string)x.Attribute("normal"));
					return new ReferencePlane(doc, b, f, f.Subtract(b).Normalize().CrossProduct(n).Negate());
				case "ConnectorElement":
					ConnectorElement ce = new ConnectorElement(doc, (Domain)Enum.Parse(typeof(Domain), (string)x.Attribute("domain")),
						(ConnectorProfileType)Enum.Parse(typeof(ConnectorProfileType), (string)x.Attribute("shape")),
						Connector.frame(xyz((string)x.Attribute("origin")), xyz((string)x.Attribute("direction"))));
					ce.Direction = (FlowDirectionType)Enum.Parse(typeof(FlowDirectionType), (string)x.Attribute("flow"));
					ce.DuctSystemType = (Mechanical.DuctSystemType)Enum.Parse(typeof(Mechanical.DuctSystemType), (string)x.Attribute("ductSystem"));
					ce.PipeSystemType = (Plumbing.PipeSystemType)Enum.Parse(typeof(Plumbing.PipeSystemType), (string)x.Attribute("pipeSystem"));
					ce.IsPrimary = (bool)x.Attribute("primary");
					if (x.Attribute("host") != null) { ce.m_hostId = new ElementId((int)x.Attribute("host")); ce.m_hostFace = Transform.Identity; }
					ce.m_params.Clear();
					return ce;
				case "Level": return new Level(doc) { Elevation = double.Parse((string)x.Attribute("elevation"), CultureInfo.InvariantCulture) };
				case "View": case "ViewPlan": return new View(doc, (ViewType)Enum.Parse(typeof(ViewType), (string)x.Attribute("viewType")), (string)x.Attribute("name"));
				default: return makeMore(doc, x) ?? new Element(doc);
			}
		}
	}

	public partial class Parameter
	{
		internal object AsObject() => value;
	}
}
