using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml.Linq;
using Configurators;
using Microsoft.Win32;
using Welvidor.RevitCommonUtils;
using Xunit;

namespace Welvidor.Tests
{
	/// <summary>
	/// The selection-tool stand-ins (stubs/Configurators) give what the add-ins' code reads, in the form
	/// it reads it: each tool answers by itself (its *_CHOOSE setting), the registry holds what the
	/// register step writes (restored afterwards), the local server runs in this process. Run alone:
	/// the wait dialogs keep their search state in static fields that other tests set too.
	/// </summary>
	[CollectionDefinition(nameof(ConfiguratorTests), DisableParallelization = true)]
	[Collection(nameof(ConfiguratorTests))]
	public class ConfiguratorTests : IClassFixture<ConfiguratorTests.Setup>
	{
		public class Setup : IDisposable
		{
			public readonly Server Server;
			private readonly string m_data = Path.Combine(Path.GetTempPath(), "cfgtest" + Guid.NewGuid().ToString("N"));
			private readonly List<Tuple<string, string, object>> m_saved = new List<Tuple<string, string, object>>();

			public Setup()
			{
				Environment.SetEnvironmentVariable("CONFIGURATOR_DATA", m_data);
				Server = new Server(0);
				string dir = Path.GetDirectoryName(typeof(Server).Assembly.Location);
				foreach (Tuple<string, string, string, bool> e in Register.Entries(Server.Port, dir))
				{
					m_saved.Add(Tuple.Create(e.Item1, e.Item2, Registry.GetValue(e.Item1, e.Item2, null)));
					Registry.SetValue(e.Item1, e.Item2, e.Item3);
				}
				flush();
				// IExplore.exe is found on PATH
				Environment.SetEnvironmentVariable("PATH", dir + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
			}

			public void Dispose()
			{
				foreach (Tuple<string, string, object> s in m_saved)
				{
					if (s.Item3 != null)
						Registry.SetValue(s.Item1, s.Item2, s.Item3);
					else
					{
						int i = s.Item1.IndexOf('\\');
						RegistryKey hive = s.Item1.StartsWith("HKEY_LOCAL_MACHINE") ? Registry.LocalMachine : Registry.CurrentUser;
						using (RegistryKey key = hive.OpenSubKey(s.Item1.Substring(i + 1), true))
							key?.DeleteValue(s.Item2, false);
					}
				}
				flush();
				Server.Dispose();
				Environment.SetEnvironmentVariable("CONFIGURATOR_DATA", null);
				if (Directory.Exists(m_data)) Directory.Delete(m_data, true);
			}

			/// <summary>Mono writes registry changes to disk a moment later (or not at all if the process ends first); programs started by the tests read them there.</summary>
			private void flush()
			{
				foreach (string name in m_saved.Select(s => s.Item1).Distinct())
				{
					RegistryKey hive = name.StartsWith("HKEY_LOCAL_MACHINE") ? Registry.LocalMachine : Registry.CurrentUser;
					using (RegistryKey key = hive.OpenSubKey(name.Substring(name.IndexOf('\\') + 1)))
						key?.Flush();
				}
			}
		}

		private readonly Setup m_setup;

		public ConfiguratorTests(Setup setup)
		{
			m_setup = setup;
		}

		private static string text(CXmlParser parser, string xpath)
		{
			string value = string.Empty;
			parser.queryStringValue(xpath, ref value);
			return value;
		}

		private static unsafe string partClassOf(string qpd, string productId)
		{
			string ddq = Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "MagiQpd.ddq");
			CQbase* qb = CQbase.init((CQbase*)C.clnew((ulong)sizeof(CQbase)));
			try
			{
				fixed (char* d = ddq, q = qpd, id = productId)
					return CQbase.open(qb, d, q) && CQbase.selectProduct(qb, id) ? new string(CQbase.partClassName(qb)) : null;
			}
			finally
			{
				CQbase.end(qb);
				C.cldelete(qb);
			}
		}

		/// <summary>Started and waited for as Privoza's executeDIMsilencer / executeConfigurator do; output.xml read as getResultsFromConfigurator does.</summary>
		[Fact]
		public void DIMsilencer()
		{
			string curVer = null, mainDir = null;
			Assert.True(StaticUtils.readStringFromRegistry(@"HKEY_LOCAL_MACHINE\SOFTWARE\Privoza\DIMsilencer", "CurVer", ref curVer));
			Assert.True(StaticUtils.readStringFromRegistry(@"HKEY_LOCAL_MACHINE\SOFTWARE\Privoza\DIMsilencer\" + curVer, "MainDir", ref mainDir));
			string folder = Path.Combine(Path.GetTempPath(), "lnd" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			Environment.SetEnvironmentVariable("DIMSILENCER_CHOOSE", "SRC-250-900:140");
			try
			{
				using (Process p = new Process())
				using (Welvidor.Privoza.CFakeDialog wait = new Welvidor.Privoza.CFakeDialog())
				{
					p.StartInfo.UseShellExecute = false;
					p.StartInfo.FileName = mainDir + @"\DIMsilencer_NE.exe";
					p.StartInfo.Arguments = "-magicad " + "\"" + folder + "\"";
					p.EnableRaisingEvents = true;
					p.Exited += new EventHandler(wait.configuratorExited);
					p.Start();
					wait.init(p, "DIMsilencer", "MagiCAD Select component");
					wait.ShowDialog();
				}
				using (CXmlParser parser = new CXmlParser())
				{
					Assert.True(parser.openXmlForRead(folder + @"\output.xml"), parser.errorDesc());
					Assert.Equal("", text(parser, "//error") + text(parser, "//warning"));
					Assert.NotNull(parser.navigatorToElement("//device"));
					Assert.Equal("SRC-250-900", text(parser, "//device/@qpdManufacturerProdId"));
					Assert.Equal(140.0, StaticUtils.StringToDouble(text(parser, "//device/@airflow_ls")));
				}
				Assert.Equal("FAM_DUSI", partClassOf(folder + "/output.qpd", "SRC-250-900"));
			}
			finally
			{
				Environment.SetEnvironmentVariable("DIMSILENCER_CHOOSE", null);
				Directory.Delete(folder, true);
			}
		}

		/// <summary>The LindQST pages: 404 until a product is chosen (by a plain request), then the result the Privoza code reads.</summary>
		[Fact]
		public void LindQST()
		{
			string site = "http://127.0.0.1:" + m_setup.Server.Port + "/lindqst/", sid = Guid.NewGuid().ToString("N").ToUpperInvariant();
			string xml = Path.GetTempFileName(), qpd = Path.GetTempFileName();
			using (WebClient client = new WebClient())
			{
				Assert.Contains("choose?mcsid=" + sid + "&amp;product=CB-1800", client.DownloadString(site + "default.aspx?mcsid=" + sid + "&platform=Revit&pluginVer=20160501"));
				WebException notYet = Assert.Throws<WebException>(() => client.DownloadFile(site + "result/" + sid + ".xml", xml));
				Assert.Contains("Not Found", notYet.Message);

				client.DownloadString(site + "choose?mcsid=" + sid + "&product=CB-1800&cooling_pdrop_pa=12000");
				client.DownloadFile(site + "result/" + sid + ".xml", xml);
				client.DownloadFile(site + "result/" + sid + ".qpd", qpd);
			}
			using (CXmlParser parser = new CXmlParser())
			{
				Assert.True(parser.openXmlForRead(xml), parser.errorDesc());
				Assert.Equal("CB-1800", text(parser, "//device/@qpdManufacturerProdId"));
				Assert.Equal(30.0, StaticUtils.StringToDouble(text(parser, "//device/@airflow_ls")));
				Assert.Equal(810.0, StaticUtils.StringToDouble(text(parser, "//device/@cooling_power_W")));
				Assert.Equal(12000.0, StaticUtils.StringToDouble(text(parser, "//device/@cooling_pdrop_pa")));
				Assert.Equal(0.0644, StaticUtils.StringToDouble(text(parser, "//device/@cooling_flow_ls")));
			}
			Assert.Equal("FAM_CHBM", partClassOf(qpd, "CB-1800"));
			File.Delete(xml);
			File.Delete(qpd);
		}

		/// <summary>Caldalix's own connection: registry, the program beside the DLL, its exit code, the download and the checks.</summary>
		[Fact]
		public void Caldalix()
		{
			Environment.SetEnvironmentVariable("CALDALIX_CHOOSE", "FD-110:1.5:-300,GT-2");
			try
			{
				using (Welvidor.Caldalix.CMcConn conn = new Welvidor.Caldalix.CMcConn(null, null))
				{
					Assert.True(conn.initialize());
					Assert.True(conn.executeWebConfigurator("CaldalixMagi_x64.exe", "Caldalix",
						conn.configuratorUrl + "?mcsid=" + conn.sessionId + "&cad=R&version=20150400", "Caldalix Revit Plugin 1.0.0.0", "Export"));
					Assert.True(conn.getResultsFromConfigurator());

					FieldInfo xmlPath = typeof(Welvidor.Caldalix.CMcConn).GetField("m_xmlFilePath", BindingFlags.NonPublic | BindingFlags.Instance);
					using (CXmlParser parser = new CXmlParser())
					{
						Assert.True(parser.openXmlForRead((string)xmlPath.GetValue(conn)));
						Assert.Equal(2, parser.navigatorToElement("/").Select("//device").Count);
						Assert.Equal("-300", text(parser, "//installation_height_mm"));
						object[] args = { parser, new MemoryStream() };
						Assert.True((bool)typeof(Welvidor.Caldalix.CMcConn).GetMethod("createXmlForFamilyCreator", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(conn, args));
						((Stream)args[1]).Position = 0;
						XElement family = XDocument.Load((Stream)args[1]).Root;
						Assert.Equal("FAM_SEPT", (string)family.Element("QPDClass").Element("Name"));
						Assert.Equal("FD-110", (string)family.Element("ProductID"));
					}
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("CALDALIX_CHOOSE", null);
			}
		}

		/// <summary>
		/// PelleTix's own connection: IExplore.exe, the ExSelAir client it starts, the session zip and the
		/// values read from it. Under Mono, Process.GetProcessById keeps finding a process that has ended
		/// while Process objects of it are not disposed: the wait dialog disposes its own, so it sees the
		/// client end without waiting for a garbage collection.
		/// </summary>
		[Fact]
		public void ExSelAir()
		{
			Environment.SetEnvironmentVariable("EXSELAIR_CHOOSE", "CB-2400:42");
			try
			{
				using (Welvidor.Pelletix.CMcConn conn = new Welvidor.Pelletix.CMcConn())
				{
					Assert.True(conn.initialize("FAM_CHBM"));
					Assert.True(conn.runExSelAir());
					Assert.True(conn.getResultsFromConfigurator());
					Stream stream = new MemoryStream();
					double flow = 0, cP = 0, hP = 0, cDp = 0, hDp = 0, cQ = 0, hQ = 0;
					Assert.True(conn.createXmlForFamilyCreator(ref stream, ref flow, ref cP, ref hP, ref cDp, ref hDp, ref cQ, ref hQ));
					Assert.Equal(42.0, flow);
					Assert.Equal(1080.0, cP);
					Assert.Equal(Math.Round(1080.0 / (4190 * 3), 4), cQ);
					stream.Position = 0;
					XElement family = XDocument.Load(stream).Root;
					Assert.Equal("FAM_CHBM", (string)family.Element("QPDClass").Element("Name"));
					Assert.Equal("CB-2400", (string)family.Element("ProductID"));
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("EXSELAIR_CHOOSE", null);
			}
		}
	}
}
