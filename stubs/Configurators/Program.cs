/*
 * Stand-in (stubs/Configurators): small working replacements of the outside selection tools the
 * add-ins start or call. One program, chosen by the name it is started under (or, as
 * Configurators.exe, by its first argument):
 *   DIMsilencer_NE.exe -magicad "<folder>"        silencer selection: writes output.xml and output.qpd
 *   CaldalixMagi_x64.exe Caldalix "<url>" "<title>" "<export>"   sewer products, exported to the server
 *   IExplore.exe <url>                            opens a ClickOnce address: starts the ExSelAir client
 *   ExSelAirClient <url>                          air terminal / chilled beam selection for a session
 *   Configurators.exe server [--port N]           the local web server (Server.cs)
 *   Configurators.exe register [--port N]         writes the add-ins' registry settings (Register)
 * Settings: CONFIGURATOR_PORT, CONFIGURATOR_DATA, QPD_CATALOGUE, the automatic answers
 * DIMSILENCER_CHOOSE, CALDALIX_CHOOSE, EXSELAIR_CHOOSE, and CONFIGURATOR_WARNING / CONFIGURATOR_ERROR
 * (text put into the result as its warning / error). See README.md.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Web;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Configurators
{
	public static class Program
	{
		public const int DefaultPort = 8642;

		[STAThread]
		public static int Main(string[] args)
		{
			string tool = Path.GetFileName(Assembly.GetEntryAssembly().Location);
			if (tool.Equals("Configurators.exe", StringComparison.OrdinalIgnoreCase) && args.Length > 0)
			{
				tool = args[0];
				args = args.Skip(1).ToArray();
			}
			switch (Path.GetFileNameWithoutExtension(tool).ToLowerInvariant())
			{
				case "dimsilencer_ne": return dimSilencer(args);
				case "caldalixmagi_x64": return caldalix(args);
				case "iexplore": return iexplore(args);
				case "exselairclient": return exSelAir(args);
				case "server": return Server.Run(port(args));
				case "register": return Register.Run(port(args));
			}
			Console.Error.WriteLine("usage: Configurators.exe server|register [--port N]  (the tools run under their own names: see README.md)");
			return 2;
		}

		public static int port(string[] args)
		{
			int i = Array.IndexOf(args, "--port");
			string s = i >= 0 && i + 1 < args.Length ? args[i + 1] : Environment.GetEnvironmentVariable("CONFIGURATOR_PORT");
			return string.IsNullOrEmpty(s) ? DefaultPort : int.Parse(s);
		}

		private static string env(string name)
		{
			return Environment.GetEnvironmentVariable(name);
		}

		private static List<KeyValuePair<Product, double[]>> choose(string title, IList<Product> products, Field[] fields, bool multi, string okText, string auto)
		{
			Application.EnableVisualStyles();
			using (ChooserForm form = new ChooserForm(title, products, fields, multi, okText, auto))
				return form.ShowDialog() == DialogResult.OK ? form.Chosen : null;
		}

		private static double qvNom(Product p) { return p.Value("qvNom") ?? 0; }

		/// <summary>DIMsilencer: the silencers of the catalogue; OK writes output.xml and output.qpd into the folder.</summary>
		private static int dimSilencer(string[] args)
		{
			int i = Array.IndexOf(args, "-magicad");
			if (i < 0 || i + 1 >= args.Length)
			{
				Console.Error.WriteLine("usage: DIMsilencer_NE.exe -magicad \"<folder>\"");
				return 2;
			}
			string folder = args[i + 1];
			List<Product> silencers = Catalogue.All().Where(p => p.Class == "FAM_DUSI").ToList();
			List<KeyValuePair<Product, double[]>> chosen = choose("MagiCAD Select component", silencers,
				new[] { new Field("airflow_ls", "Air flow (l/s)", qvNom) }, false, "OK", env("DIMSILENCER_CHOOSE"));

			Directory.CreateDirectory(folder);
			if (chosen == null)
			{
				Catalogue.PrivozaCancelled().Save(Path.Combine(folder, "output.xml"));
				return 0;
			}
			Product p = chosen[0].Key;
			Catalogue.PrivozaResult(p, new Dictionary<string, double> { { "airflow_ls", chosen[0].Value[0] } },
				env("CONFIGURATOR_WARNING"), env("CONFIGURATOR_ERROR")).Save(Path.Combine(folder, "output.xml"));
			File.Copy(p.File, Path.Combine(folder, "output.qpd"), true);
			return 0;
		}

		/// <summary>
		/// Caldalix: the sewer products; Export sends the checked ones with their flow and installation
		/// height to the server's export address beside the configurator address it was given. Exit
		/// code 0 = nothing exported (the add-in's "cancelled"), 1 = exported.
		/// </summary>
		private static int caldalix(string[] args)
		{
			if (args.Length < 4)
			{
				Console.Error.WriteLine("usage: CaldalixMagi_x64.exe Caldalix \"<url>\" \"<title>\" \"<export button text>\"");
				return 0;
			}
			Uri url = new Uri(args[1]);
			string sid = HttpUtility.ParseQueryString(url.Query)["mcsid"];
			List<Product> sewer = Catalogue.All().Where(p => p.Discipline == 3).ToList();
			List<KeyValuePair<Product, double[]>> chosen = choose(args[2], sewer,
				new[] { new Field("flow_ls", "Flow (l/s)", qvNom), new Field("installation_height_mm", "Installation height (mm)", p => 0) },
				true, args[3], env("CALDALIX_CHOOSE"));
			if (chosen == null)
				return 0;

			string query = "?mcsid=" + Uri.EscapeDataString(sid ?? "") + messages("warning", "error") + string.Concat(chosen.Select(c =>
				"&product=" + Uri.EscapeDataString(c.Key.Id + ":" + Catalogue.Num(c.Value[0]) + ":" + Catalogue.Num(c.Value[1]))));
			return send(new Uri(url, "export" + query), "Caldalix") ? 1 : 0;
		}

		/// <summary>
		/// The program started as IExplore.exe: for a ClickOnce address (.application) it starts the
		/// application it deploys, the ExSelAir client beside it, with the address and its query, and
		/// stays (hidden) until the client ends. As its parent it reaps it: where nothing reaps
		/// orphans (a container's first process may not), an ended client would stay a zombie that
		/// still answers to its process id.
		/// </summary>
		private static int iexplore(string[] args)
		{
			string url = string.Join(" ", args);
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !uri.AbsolutePath.EndsWith(".application", StringComparison.OrdinalIgnoreCase))
			{
				Console.Error.WriteLine("IExplore stand-in: opens only ClickOnce (.application) addresses: " + url);
				return 1;
			}
			using (Process client = Process.Start(new ProcessStartInfo(Path.Combine(Catalogue.ExeDir, "ExSelAirClient"), "\"" + url + "\"") { UseShellExecute = false }))
				client.WaitForExit();
			return 0;
		}

		/// <summary>ExSelAir client: the products of the session's ProductCategory; OK sends the choice to the server.</summary>
		private static int exSelAir(string[] args)
		{
			Uri url = new Uri(string.Join(" ", args));
			System.Collections.Specialized.NameValueCollection q = HttpUtility.ParseQueryString(url.Query);
			string category = q["ProductCategory"] ?? "";
			List<Product> products = Catalogue.All().Where(p => p.Class.Equals(category, StringComparison.OrdinalIgnoreCase)).ToList();
			string desc = products.Count > 0 ? products[0].ClassDesc : category;
			List<KeyValuePair<Product, double[]>> chosen = choose("ExSelAir - " + desc, products,
				new[] { new Field("Qv", "Air flow (l/s)", qvNom) }, false, "OK", env("EXSELAIR_CHOOSE"));
			if (chosen == null)
				return 0;
			string query = "?SessionID=" + Uri.EscapeDataString(q["SessionID"] ?? "") + "&ProductID=" + Uri.EscapeDataString(chosen[0].Key.Id)
				+ "&Qv=" + Catalogue.Num(chosen[0].Value[0]) + messages("Warning", "Error");
			return send(new Uri(url, "/ExSelAir/select" + query), "ExSelAir") ? 0 : 1;
		}

		private static string messages(string warningName, string errorName)
		{
			string s = "";
			if (!string.IsNullOrEmpty(env("CONFIGURATOR_WARNING"))) s += "&" + warningName + "=" + Uri.EscapeDataString(env("CONFIGURATOR_WARNING"));
			if (!string.IsNullOrEmpty(env("CONFIGURATOR_ERROR"))) s += "&" + errorName + "=" + Uri.EscapeDataString(env("CONFIGURATOR_ERROR"));
			return s;
		}

		private static bool send(Uri address, string tool)
		{
			try
			{
				using (WebClient client = new WebClient())
					client.DownloadString(address);
				return true;
			}
			catch (WebException e)
			{
				string text = tool + ": the choice could not be sent to " + address.GetLeftPart(UriPartial.Path) + "\n" + e.Message;
				Console.Error.WriteLine(text);
				if (string.IsNullOrEmpty(env(tool.ToUpperInvariant() + "_CHOOSE")))
					MessageBox.Show(text, tool);
				return false;
			}
		}
	}

	/// <summary>
	/// The registry settings the add-ins read, pointing at these stand-ins: DIMsilencer's install
	/// folder (this program's folder), the Caldalix and ExSelAir addresses on the local server, and
	/// (unless set) the last DXF file and URL the PelleTix DXF commands offer.
	/// </summary>
	public static class Register
	{
		public const string Privoza = @"HKEY_LOCAL_MACHINE\SOFTWARE\Privoza\DIMsilencer";
		public const string Caldalix = @"HKEY_LOCAL_MACHINE\SOFTWARE\Caldalix\Revit plugin\General";
		public const string PelleTix = @"HKEY_CURRENT_USER\Software\Quavevel Woods Group\Quavevel Woods Revit plugin\General\Settings";

		/// <summary>(key, value name, value, only when not set yet)</summary>
		public static List<Tuple<string, string, string, bool>> Entries(int port, string toolDir)
		{
			string server = "http://127.0.0.1:" + port + "/";
			string dxf = Directory.GetFiles(Path.Combine(toolDir, "dxf"), "*.dxf").OrderBy(f => f, StringComparer.Ordinal).First();
			return new List<Tuple<string, string, string, bool>> {
				Tuple.Create(Privoza, "CurVer", "1.0", false),
				Tuple.Create(Privoza + @"\1.0", "MainDir", toolDir, false),
				Tuple.Create(Caldalix, "ConfiguratorUrl", server + "caldalix/configurator.aspx", false),
				Tuple.Create(Caldalix, "ConfiguratorResponseUrl", server + "caldalix/result/", false),
				Tuple.Create(PelleTix, "ExSelAirConfiguratorURL", server + "ClickOnce/Fle.ExSelAir.Client.application", false),
				Tuple.Create(PelleTix, "ExSelAirConfiguratorResponseURL", server + "ExSelAir/IMagiCadExportService/IMagiCadExportService.svc/GetSessionProductXMLZIP", false),
				Tuple.Create(PelleTix, "DXF_FileName", dxf, true),
				Tuple.Create(PelleTix, "DXF_FileURL", server + "dxf/" + Path.GetFileName(dxf), true) };
		}

		public static int Run(int port)
		{
			foreach (Tuple<string, string, string, bool> e in Entries(port, Catalogue.ExeDir))
			{
				if (e.Item4 && Registry.GetValue(e.Item1, e.Item2, null) != null)
					continue;
				Registry.SetValue(e.Item1, e.Item2, e.Item3);
				Console.WriteLine(e.Item1 + " " + e.Item2 + " = " + e.Item3);
			}
			return 0;
		}
	}
}
