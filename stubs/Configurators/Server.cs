/*
 * Stand-in (stubs/Configurators): the local web server (http://127.0.0.1:<port>/) of the selection
 * tools the add-ins reach by address: the LindQST selector pages and results, the Caldalix results,
 * the ExSelAir sessions and results, and DXF drawings. Every choice can also be made by a plain
 * HTTP GET, so a run or a test can choose while an add-in waits. Results are files under
 * CONFIGURATOR_DATA (default <temp>/WelvidorConfigurators). Routes (README.md):
 *   /lindqst/default.aspx?mcsid=&platform=&pluginVer=   products with a choose link
 *   /lindqst/choose?mcsid=&product=[&airflow_ls=&cooling_power_W=...&warning=&error=]
 *   /lindqst/result/<sid>.xml|.qpd                       404 until chosen
 *   /caldalix/configurator.aspx?mcsid=                   sewer products, a form to export
 *   /caldalix/export?mcsid=&product=<id>[:flow[:height]]... [&warning=&error=]
 *   /caldalix/result/<sid>.xml|.qpd                      404 until exported
 *   /ClickOnce/<name>.application                        what IExplore.exe opens
 *   /ExSelAir/select?SessionID=&ProductID=[&Qv=&CnPh=&HnPh=&CnDp=&HnDp=&Warning=&Error=]
 *   /ExSelAir/IMagiCadExportService/IMagiCadExportService.svc/GetSessionProductXMLZIP?sessionID=
 *   /dxf/ and /dxf/<name>.dxf
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace Configurators
{
	public class Server : IDisposable
	{
		private readonly HttpListener m_listener = new HttpListener();
		private readonly string m_data;

		public static string DataDir
		{
			get { return Environment.GetEnvironmentVariable("CONFIGURATOR_DATA") ?? Path.Combine(Path.GetTempPath(), "WelvidorConfigurators"); }
		}

		/// <summary>Starts serving on 127.0.0.1:port (0: a free port, see Port) on a background thread.</summary>
		public Server(int port)
		{
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			m_data = DataDir;
			m_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			m_listener.Start();
			new Thread(serve) { IsBackground = true }.Start();
		}

		public int Port { get; private set; }

		public static int Run(int port)
		{
			using (Server s = new Server(port))
			{
				Console.WriteLine("Configurator stand-in server on http://127.0.0.1:" + s.Port + "/ (data in " + s.m_data + "); Ctrl+C stops it");
				Thread.Sleep(Timeout.Infinite);
			}
			return 0;
		}

		public void Dispose()
		{
			m_listener.Close();
		}

		private void serve()
		{
			while (m_listener.IsListening)
			{
				HttpListenerContext c;
				try { c = m_listener.GetContext(); }
				catch (Exception) { return; }
				try { handle(c); }
				catch (Exception e) { reply(c, 500, "text/plain", e.Message); }
			}
		}

		private static void reply(HttpListenerContext c, int status, string type, string text)
		{
			reply(c, status, type, Encoding.UTF8.GetBytes(text));
		}

		private static void reply(HttpListenerContext c, int status, string type, byte[] body)
		{
			try
			{
				c.Response.StatusCode = status;
				c.Response.ContentType = type;
				c.Response.ContentLength64 = body.Length;
				c.Response.OutputStream.Write(body, 0, body.Length);
				c.Response.Close();
			}
			catch (Exception) { }
		}

		private static string safe(string id)
		{
			return new string((id ?? "").Where(ch => char.IsLetterOrDigit(ch) || ch == '-' || ch == '_').ToArray());
		}

		private static Dictionary<string, double> numbers(NameValueCollection q, params string[] names)
		{
			Dictionary<string, double> d = new Dictionary<string, double>();
			double v;
			foreach (string n in names)
				if (Catalogue.TryNum(q[n], out v)) d[n] = v;
			return d;
		}

		private static string html(string title, string body)
		{
			return "<html><head><title>" + HttpUtility.HtmlEncode(title) + "</title></head><body><h3>" + HttpUtility.HtmlEncode(title) + "</h3>" + body + "</body></html>";
		}

		private static string productTable(IEnumerable<Product> products, Func<Product, string> cell)
		{
			return "<table border='1'><tr><th>Product</th><th>Description</th><th>Class</th><th></th></tr>" + string.Concat(products.Select(p =>
				"<tr><td>" + HttpUtility.HtmlEncode(p.Id) + "</td><td>" + HttpUtility.HtmlEncode(p.Desc) + "</td><td>" + HttpUtility.HtmlEncode(p.Class) + "</td><td>" + cell(p) + "</td></tr>")) + "</table>";
		}

		private void store(string tool, string sid, XDocument xml, byte[] qpd)
		{
			string dir = Path.Combine(m_data, tool, "result");
			Directory.CreateDirectory(dir);
			File.WriteAllBytes(Path.Combine(dir, sid + ".qpd"), qpd);
			xml.Save(Path.Combine(dir, sid + ".xml"));
		}

		/// <summary>
		/// LINDQST_CHOOSE (product[:airflow_ls[:cooling_power_W[:heating_power_W[:cooling_flow_ls[:heating_flow_ls[:cooling_pdrop_pa[:heating_pdrop_pa]]]]]]],
		/// values empty = from the product data; "cancel" = nothing): the automatic answer of the LindQST page, for
		/// a browser that shows nothing (Mono's). A session asked for its result with no choice made gets this one
		/// first, with CONFIGURATOR_WARNING / CONFIGURATOR_ERROR as its warning / error.
		/// </summary>
		private void chooseLindQst(string sid)
		{
			string auto = Environment.GetEnvironmentVariable("LINDQST_CHOOSE");
			if (string.IsNullOrEmpty(auto) || auto == "cancel" || sid == "") return;
			string[] parts = auto.Split(':');
			Product p = Catalogue.Find(Catalogue.All(), parts[0]);
			if (p == null) return;
			string[] names = { "airflow_ls", "cooling_power_W", "heating_power_W", "cooling_flow_ls", "heating_flow_ls", "cooling_pdrop_pa", "heating_pdrop_pa" };
			Dictionary<string, double> given = new Dictionary<string, double>();
			double v;
			for (int i = 1; i < parts.Length && i <= names.Length; i++)
				if (Catalogue.TryNum(parts[i], out v)) given[names[i - 1]] = v;
			store("lindqst", sid, Catalogue.PrivozaResult(p, given, Environment.GetEnvironmentVariable("CONFIGURATOR_WARNING"),
				Environment.GetEnvironmentVariable("CONFIGURATOR_ERROR")), File.ReadAllBytes(p.File));
		}

		private void handle(HttpListenerContext c)
		{
			NameValueCollection q = c.Request.QueryString;
			string path = c.Request.Url.AbsolutePath;
			string[] seg = path.Trim('/').Split('/');
			string head = seg[0].ToLowerInvariant(), tail = seg.Length > 1 ? seg[seg.Length - 1] : "";

			if ((head == "lindqst" || head == "caldalix") && seg.Length == 3 && seg[1].ToLowerInvariant() == "result")
			{
				string file = Path.Combine(m_data, head, "result", safe(Path.GetFileNameWithoutExtension(tail)) + Path.GetExtension(tail).ToLowerInvariant());
				if (head == "lindqst" && !File.Exists(file))
					chooseLindQst(safe(Path.GetFileNameWithoutExtension(tail)));
				if (File.Exists(file))
					reply(c, 200, tail.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) ? "text/xml" : "application/octet-stream", File.ReadAllBytes(file));
				else
					reply(c, 404, "text/plain", "Not Found");
				return;
			}

			switch (head + "/" + tail.ToLowerInvariant())
			{
				case "lindqst/default.aspx":
				{
					string sid = safe(q["mcsid"]);
					List<Product> products = Catalogue.All().Where(p => (p.Discipline == 1 || p.Discipline == 2) && p.Class != "FAM_AHUB").ToList();
					reply(c, 200, "text/html", html("LindQST quick selection (session " + sid + ")",
						productTable(products, p => "<a href='choose?mcsid=" + sid + "&amp;product=" + HttpUtility.UrlEncode(p.Id) + "'>choose</a>")));
					return;
				}
				case "lindqst/choose":
				{
					string sid = safe(q["mcsid"]);
					Product p = Catalogue.Find(Catalogue.All(), q["product"]);
					if (sid == "" || p == null) { reply(c, 400, "text/plain", "mcsid and a catalogue product are needed"); return; }
					store("lindqst", sid, Catalogue.PrivozaResult(p, numbers(q, "airflow_ls", "cooling_power_W", "heating_power_W",
						"cooling_flow_ls", "heating_flow_ls", "cooling_pdrop_pa", "heating_pdrop_pa"), q["warning"], q["error"]), File.ReadAllBytes(p.File));
					reply(c, 200, "text/html", html("Exported " + p.Id, "<p>Press OK in the plugin's dialog.</p>"));
					return;
				}
				case "caldalix/configurator.aspx":
				{
					string sid = safe(q["mcsid"]);
					List<Product> sewer = Catalogue.All().Where(p => p.Discipline == 3).ToList();
					reply(c, 200, "text/html", html("Caldalix (session " + sid + ")", "<form action='export'><input type='hidden' name='mcsid' value='" + sid + "'/>" +
						productTable(sewer, p => "<input type='checkbox' name='product' value='" + HttpUtility.HtmlAttributeEncode(p.Id) + "'/>") +
						"<input type='submit' value='Export'/></form>"));
					return;
				}
				case "caldalix/export":
				{
					string sid = safe(q["mcsid"]);
					List<Product> all = Catalogue.All();
					List<KeyValuePair<Product, double[]>> chosen = new List<KeyValuePair<Product, double[]>>();
					foreach (string one in (q.GetValues("product") ?? new string[0]).SelectMany(v => v.Split(',')))
					{
						string[] parts = one.Split(':');
						Product p = Catalogue.Find(all, parts[0]);
						if (p == null) { reply(c, 400, "text/plain", "no product " + parts[0]); return; }
						double flow = p.Value("qvNom") ?? 0, height = 0;
						if (parts.Length > 1 && parts[1] != "") Catalogue.TryNum(parts[1], out flow);
						if (parts.Length > 2 && parts[2] != "") Catalogue.TryNum(parts[2], out height);
						chosen.Add(new KeyValuePair<Product, double[]>(p, new[] { flow, height }));
					}
					if (sid == "" || chosen.Count == 0) { reply(c, 400, "text/plain", "mcsid and at least one product are needed"); return; }
					store("caldalix", sid, Catalogue.CaldalixResult(chosen, q["warning"], q["error"]), Catalogue.QpdOf(chosen.Select(k => k.Key)));
					reply(c, 200, "text/plain", "exported " + chosen.Count + " product(s) for session " + sid);
					return;
				}
				case "exselair/select":
				{
					string sid = safe(q["SessionID"]);
					Product p = Catalogue.Find(Catalogue.All(), q["ProductID"]);
					if (sid == "" || p == null) { reply(c, 400, "text/plain", "SessionID and a catalogue ProductID are needed"); return; }
					byte[] zip = Catalogue.ExSelAirResult(sid, p, numbers(q, "Qv", "CnPh", "HnPh", "CnDp", "HnDp"), q["Warning"], q["Error"]);
					Directory.CreateDirectory(Path.Combine(m_data, "exselair"));
					File.WriteAllBytes(Path.Combine(m_data, "exselair", sid + ".zip"), zip);
					reply(c, 200, "text/plain", "selected " + p.Id + " for session " + sid);
					return;
				}
				case "exselair/getsessionproductxmlzip":
				{
					string sid = safe(q["sessionID"]);
					string file = Path.Combine(m_data, "exselair", sid + ".zip");
					reply(c, 200, "application/zip", File.Exists(file) && sid != "" ? File.ReadAllBytes(file) : Catalogue.ExSelAirResult(sid, null, null, null, null));
					return;
				}
			}

			if (head == "clickonce")
			{
				reply(c, 200, "text/plain", "ClickOnce deployment of the ExSelAir client stand-in: IExplore.exe starts ExSelAirClient with this address.");
				return;
			}
			if (head == "dxf")
			{
				string dir = Path.Combine(Catalogue.ExeDir, "dxf");
				string file = Path.Combine(dir, Path.GetFileName(tail));
				if (tail != "" && File.Exists(file))
					reply(c, 200, "application/dxf", File.ReadAllBytes(file));
				else if (tail == "")
					reply(c, 200, "text/html", html("DXF drawings", string.Concat(Directory.GetFiles(dir, "*.dxf").OrderBy(f => f, StringComparer.Ordinal)
						.Select(f => "<a href='" + Path.GetFileName(f) + "'>" + Path.GetFileName(f) + "</a><br/>"))));
				else
					reply(c, 404, "text/plain", "Not Found");
				return;
			}
			reply(c, 404, "text/plain", "Not Found");
		}
	}
}
