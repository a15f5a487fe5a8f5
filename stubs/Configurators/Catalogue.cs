/*
 * Stand-in (stubs/Configurators): the products the selection-tool stand-ins offer, read from the
 * stand-in product data (the QPD catalogue and MagiQpd.ddq of stubs/QpdCore), and the result files
 * the add-ins read back, built from the chosen product and the values given for it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Configurators
{
	/// <summary>One size of a catalogue family: what a tool lists and hands on.</summary>
	public class Product
	{
		public string File;		// the QPD file holding it
		public XElement Qpd, Family, Size;
		public int PartClass, Discipline;
		public string Class, ClassDesc;

		public string Id { get { return (string)Size.Attribute("productId") ?? (string)Size.Attribute("code"); } }
		public string Code { get { return (string)Size.Attribute("code") ?? Id; } }
		public string Desc { get { return (string)Size.Attribute("desc") ?? (string)Family.Attribute("name"); } }

		/// <summary>A named value of the size, else of the family (&lt;value name v&gt; or attribute).</summary>
		public double? Value(string name)
		{
			foreach (XElement holder in new[] { Size, Family })
			{
				XElement v = holder.Elements("value").FirstOrDefault(e => (string)e.Attribute("name") == name);
				string s = v != null ? (string)v.Attribute("v") : (string)holder.Attribute(name);
				double d;
				if (s != null && double.TryParse(s.Split(',')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out d))
					return d;
			}
			return null;
		}
	}

	public static class Catalogue
	{
		/// <summary>Water temperature differences (K) for the water flows computed from the powers.</summary>
		public const double CoolingDeltaT = 3, HeatingDeltaT = 10;

		public static string ExeDir
		{
			get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
		}

		/// <summary>QPD_CATALOGUE if set (as for the product-data core), else QpdCatalogue beside the program.</summary>
		public static string Dir
		{
			get { return Environment.GetEnvironmentVariable("QPD_CATALOGUE") ?? Path.Combine(ExeDir, "QpdCatalogue"); }
		}

		public static List<Product> All()
		{
			Dictionary<int, XElement> classes = new Dictionary<int, XElement>();
			string ddq = Path.Combine(ExeDir, "MagiQpd.ddq");
			if (System.IO.File.Exists(ddq))
				foreach (XElement pc in XDocument.Load(ddq).Descendants("partClass"))
					classes[(int)pc.Attribute("id")] = pc;

			List<Product> all = new List<Product>();
			foreach (string file in Directory.GetFiles(Dir, "*.qpd").OrderBy(f => f, StringComparer.Ordinal))
			{
				XElement qpd = XDocument.Load(file).Root;
				XElement pc;
				int pcId = (int?)qpd.Attribute("partClass") ?? 0;
				classes.TryGetValue(pcId, out pc);
				foreach (XElement size in qpd.Elements("size"))
					all.Add(new Product {
						File = file, Qpd = qpd, Family = qpd.Element("family") ?? new XElement("family"), Size = size,
						PartClass = pcId, Class = (string)qpd.Attribute("class") ?? "",
						Discipline = pc != null ? (int?)pc.Attribute("discipline") ?? 0 : pcId / 100,
						ClassDesc = pc != null ? (string)pc.Attribute("desc") : "" });
			}
			return all;
		}

		public static Product Find(IEnumerable<Product> products, string id)
		{
			return products.FirstOrDefault(p => p.Id == id) ?? products.FirstOrDefault(p => p.Code == id);
		}

		public static string Num(double v)
		{
			return Math.Round(v, 4).ToString(CultureInfo.InvariantCulture);
		}

		public static bool TryNum(string s, out double v)
		{
			return double.TryParse((s ?? "").Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out v);
		}

		/// <summary>Water flow (l/s) that carries the power (W) at the temperature difference (K).</summary>
		public static double WaterFlow(double power, double deltaT)
		{
			return power / (4190.0 * deltaT);
		}

		/// <summary>Adds a warning and an error element when their text is given (a run asks for them).</summary>
		private static void addMessages(XElement root, string warningName, string warning, string errorName, string error)
		{
			if (!string.IsNullOrEmpty(error)) root.Add(new XElement(errorName, error));
			if (!string.IsNullOrEmpty(warning)) root.Add(new XElement(warningName, warning));
		}

		/// <summary>
		/// The Privoza result (DIMsilencer output.xml, LindQST result/&lt;sid&gt;.xml): one device element
		/// whose attributes name the product by its code and give its air flow, powers, water flows and
		/// pressure drops. Given values win; the others come from the product data (water flows from the
		/// powers); pressure drops only when given.
		/// </summary>
		public static XDocument PrivozaResult(Product p, IDictionary<string, double> given, string warning, string error)
		{
			Dictionary<string, double?> v = new Dictionary<string, double?> {
				{ "airflow_ls", p.Value("qvNom") }, { "cooling_power_W", p.Value("coolingPower") }, { "heating_power_W", p.Value("heatingPower") },
				{ "cooling_flow_ls", null }, { "heating_flow_ls", null }, { "cooling_pdrop_pa", null }, { "heating_pdrop_pa", null } };
			foreach (string k in v.Keys.ToList())
				if (given.ContainsKey(k)) v[k] = given[k];
			if (v["cooling_flow_ls"] == null && v["cooling_power_W"] != null) v["cooling_flow_ls"] = WaterFlow(v["cooling_power_W"].Value, CoolingDeltaT);
			if (v["heating_flow_ls"] == null && v["heating_power_W"] != null) v["heating_flow_ls"] = WaterFlow(v["heating_power_W"].Value, HeatingDeltaT);

			XElement device = new XElement("device", new XAttribute("qpdManufacturerProdId", p.Code), new XAttribute("description", p.Desc));
			foreach (KeyValuePair<string, double?> kv in v)
				if (kv.Value != null) device.Add(new XAttribute(kv.Key, Num(kv.Value.Value)));
			XElement root = new XElement("magicad", device);
			addMessages(root, "warning", warning, "error", error);
			return new XDocument(root);
		}

		/// <summary>The DIMsilencer answer when the user cancels: the add-in stops silently on it.</summary>
		public static XDocument PrivozaCancelled()
		{
			return new XDocument(new XElement("magicad", new XElement("warning", "Selection cancelled by the user")));
		}

		/// <summary>The Caldalix export: a device element per chosen product, with flow and installation height.</summary>
		public static XDocument CaldalixResult(IList<KeyValuePair<Product, double[]>> chosen, string warning, string error)
		{
			XElement root = new XElement("caldalix");
			foreach (KeyValuePair<Product, double[]> c in chosen)
				root.Add(new XElement("device",
					new XElement("qpd_class", c.Key.Class), new XElement("product_id", c.Key.Id), new XElement("description", c.Key.Desc),
					new XElement("flow_ls", Num(c.Value[0])), new XElement("installation_height_mm", Num(c.Value[1]))));
			addMessages(root, "warning", warning, "error", error);
			return new XDocument(root);
		}

		/// <summary>
		/// The product data of an export: the catalogue file when every chosen product is in one file;
		/// otherwise a qpd element holding each file's qpd element.
		/// </summary>
		public static byte[] QpdOf(IEnumerable<Product> chosen)
		{
			List<string> files = chosen.Select(p => p.File).Distinct().ToList();
			if (files.Count == 1)
				return System.IO.File.ReadAllBytes(files[0]);
			XElement all = new XElement("qpd", new XAttribute("version", "1"), files.Select(f => XDocument.Load(f).Root));
			using (MemoryStream ms = new MemoryStream())
			{
				new XDocument(all).Save(ms);
				return ms.ToArray();
			}
		}

		/// <summary>
		/// The ExSelAir session result: magicaddata.xml in a zip package. Its family lists the sizes of
		/// the chosen product's family as variants, the chosen one selected, with air flow (Qv, l/s),
		/// cooling and heating power (CnPh, HnPh, W), water flows (CnQv, HnQv, l/s) and, when given,
		/// water pressure drops (CnDp, HnDp, kPa); the product data (the catalogue QPD) follows the
		/// family. With no product it holds only the error the add-in takes for "nothing selected".
		/// </summary>
		public static byte[] ExSelAirResult(string sessionId, Product chosen, IDictionary<string, double> given, string warning, string error)
		{
			XElement root = new XElement("magicaddata", new XAttribute("SessionID", sessionId));
			if (chosen == null)
				root.Add(new XElement("Error", "Could not import session " + sessionId));
			else
			{
				XElement family = new XElement("family", new XElement("Class", chosen.Class), new XElement("Name", (string)chosen.Family.Attribute("name")));
				foreach (Product p in All().Where(q => q.File == chosen.File))
				{
					bool sel = p.Id == chosen.Id;
					XElement variant = new XElement("variant", new XAttribute("selected", sel ? "1" : "0"), new XElement("ProductID", p.Id));
					double? qv = sel && given.ContainsKey("Qv") ? given["Qv"] : p.Value("qvNom");
					double? cp = sel && given.ContainsKey("CnPh") ? given["CnPh"] : p.Value("coolingPower");
					double? hp = sel && given.ContainsKey("HnPh") ? given["HnPh"] : p.Value("heatingPower");
					variant.Add(new XElement("Qv", Num(qv ?? 0)));
					if (cp != null) variant.Add(new XElement("CnPh", Num(cp.Value)), new XElement("CnQv", Num(WaterFlow(cp.Value, CoolingDeltaT))));
					if (hp != null) variant.Add(new XElement("HnPh", Num(hp.Value)), new XElement("HnQv", Num(WaterFlow(hp.Value, HeatingDeltaT))));
					foreach (string k in new[] { "CnDp", "HnDp" })
						if (sel && given.ContainsKey(k)) variant.Add(new XElement(k, Num(given[k])));
					family.Add(variant);
				}
				root.Add(family, XDocument.Load(chosen.File).Root);
				addMessages(root, "Warning", warning, "Error", error);
			}

			using (MemoryStream ms = new MemoryStream())
			{
				using (Package zip = Package.Open(ms, FileMode.Create, FileAccess.ReadWrite))
				{
					PackagePart part = zip.CreatePart(new Uri("/magicaddata.xml", UriKind.Relative), "text/xml", CompressionOption.Normal);
					using (Stream s = part.GetStream())
						new XDocument(root).Save(s);
				}
				return ms.ToArray();
			}
		}
	}
}
