using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Configurators;
using Microsoft.Win32;
using Welvidor.Caldalix;
using Welvidor.RevitCommonUtils;
using Xunit;
using RevitApp = Autodesk.Revit.ApplicationServices.Application;
using View = Autodesk.Revit.DB.View;

namespace Welvidor.Tests
{
	/// <summary>
	/// Caldalix Addsewer (job 4) and the product data its export hands on. The Caldalix program and the
	/// local server are the stand-ins of stubs/Configurators, set up as for ConfiguratorTests and not run
	/// beside them (registry, environment).
	/// </summary>
	[Collection(nameof(ConfiguratorTests))]
	public class CaldalixTests : IClassFixture<ConfiguratorTests.Setup>
	{
		/// <summary>Two products from two catalogue files: each placed where the user says, with its own flow and height.</summary>
		[Fact]
		public void EveryExportedProductIsPlacedWithItsFlowAndHeight()
		{
			string log = Path.GetTempFileName();
			Environment.SetEnvironmentVariable("CALDALIX_CHOOSE", "FD-110:1.5:300,GT-2:0.8:-150");
			Environment.SetEnvironmentVariable("MAGICAD_STATS_LOG", log);
			try
			{
				// Mono writes its registry files a moment after a change; the host reads them now
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Caldalix\Revit plugin\General"))
					key.Flush();
				string output = RibbonTests.RunHost("003_Welvidor/bin/Debug/Welvidor.Caldalix.addin", "CExtAddsewer", "1000 0 0\n3000 0 0\n");
				Assert.True(output.Contains("Result: Succeeded"), output);
				Assert.Contains("\"FD-110\" of Caldalix_FD : FD-110 at (1000, 0, 300) mm [INSTANCE_ELEVATION_PARAM=0.984; Flow_Sewer=0.053]", output);
				// the second device's own product and height; a sewer component has no flow parameter
				Assert.Contains("\"GT-2\" of Caldalix_GT : GT-2 at (3000, 0, -150) mm [INSTANCE_ELEVATION_PARAM=-0.492]", output);
				Assert.Equal(new[] { "FD-110", "GT-2" }, File.ReadAllLines(log).Select(l => l.Split('\t')[7]));
			}
			finally
			{
				Environment.SetEnvironmentVariable("CALDALIX_CHOOSE", null);
				Environment.SetEnvironmentVariable("MAGICAD_STATS_LOG", null);
				File.Delete(log);
			}
		}

		/// <summary>Runs the action, closing each message box it shows (Mono's); returns their texts.</summary>
		private static List<string> messageBoxes(Action action)
		{
			List<string> texts = new List<string>();
			FieldInfo text = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
			using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
			{
				timer.Tick += (s, e) =>
				{
					foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().DeclaringType == typeof(MessageBox)).ToList())
					{
						texts.Add((string)text.GetValue(box));
						box.Close();
					}
				};
				timer.Start();
				action();
			}
			return texts;
		}

		/// <summary>The command on the demo project (or a family document), in this process; the project's families after it.</summary>
		private static Result execute(string view, bool familyDocument, out List<string> boxes, out int families)
		{
			RevitApp app = new RevitApp();
			Document doc = familyDocument ? RevitHost.DemoProject.familyDocument(app) : RevitHost.DemoProject.create(app);
			if (view != null)
				doc.ActiveView = new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>().Single(v => v.Name == view);
			int before = new FilteredElementCollector(doc).OfClass(typeof(Family)).GetElementCount();
			ExternalCommandData data = new ExternalCommandData(new UIApplication(app) { ActiveUIDocument = new UIDocument(doc) });
			string message = "";
			Result result = Result.Cancelled;
			boxes = messageBoxes(() => result = new CExtAddsewer().Execute(data, ref message, new ElementSet()));
			families = new FilteredElementCollector(doc).OfClass(typeof(Family)).GetElementCount() - before;
			return result;
		}

		[Theory]
		[InlineData(null, true, "Command not allowed in family document")]
		[InlineData("South", false, "This type of component cannot be placed in elevation or section view")]
		[InlineData("Section 1", false, "This type of component cannot be placed in elevation or section view")]
		public void FamilyDocumentsElevationsAndSectionsAreRefused(string view, bool familyDocument, string refusal)
		{
			List<string> boxes;
			int families;
			Assert.Equal(Result.Succeeded, execute(view, familyDocument, out boxes, out families));
			Assert.Equal(new[] { refusal }, boxes);
		}

		/// <summary>The Caldalix program closed without export (exit code 0): the command ends, silently.</summary>
		[Fact]
		public void CancelledProgramEndsTheCommand()
		{
			Environment.SetEnvironmentVariable("CALDALIX_CHOOSE", "cancel");
			try
			{
				List<string> boxes;
				int families;
				Assert.Equal(Result.Failed, execute(null, false, out boxes, out families));
				Assert.Empty(boxes);
				Assert.Equal(0, families);
			}
			finally
			{
				Environment.SetEnvironmentVariable("CALDALIX_CHOOSE", null);
			}
		}

		/// <summary>An export that carries an error or a warning is shown and nothing is created.</summary>
		[Theory]
		[InlineData("CONFIGURATOR_ERROR", "Product FD-110 is not available")]
		[InlineData("CONFIGURATOR_WARNING", "Flow exceeds the nominal flow")]
		public void ExportWithAnErrorOrAWarningCreatesNothing(string setting, string text)
		{
			Environment.SetEnvironmentVariable("CALDALIX_CHOOSE", "FD-110");
			Environment.SetEnvironmentVariable(setting, text);
			try
			{
				List<string> boxes;
				int families;
				Assert.Equal(Result.Failed, execute(null, false, out boxes, out families));
				Assert.Equal(new[] { text }, boxes);
				Assert.Equal(0, families);
			}
			finally
			{
				Environment.SetEnvironmentVariable("CALDALIX_CHOOSE", null);
				Environment.SetEnvironmentVariable(setting, null);
			}
		}

		/// <summary>Nothing exported for the session: the server answers 404.</summary>
		[Fact]
		public void NoExportIsNoProducts()
		{
			using (CMcConn conn = new CMcConn(null, null))
			{
				Assert.True(conn.initialize());
				bool results = true;
				Assert.Equal(new[] { "No products were exported" }, messageBoxes(() => results = conn.getResultsFromConfigurator()));
				Assert.False(results);
			}
		}

		/// <summary>
		/// An export of products from two catalogue files is one qpd wrapping both: a product is selected
		/// across them, and its own family gives the class, the family and the bytes kept on the type.
		/// </summary>
		[Fact]
		public unsafe void WrappedQpdSelectsTheProductInItsOwnFamily()
		{
			string qpd = Path.GetTempFileName(), ddq = Path.Combine(Catalogue.ExeDir, "MagiQpd.ddq");
			File.WriteAllBytes(qpd, Catalogue.QpdOf(new[] { "FD-110", "GT-2" }.Select(id => Catalogue.All().First(p => p.Id == id))));
			CQbase* qb = CQbase.init((CQbase*)C.clnew((ulong)sizeof(CQbase)));
			try
			{
				fixed (char* d = ddq, q = qpd, gt = "GT-2", none = "NONE-1")
				{
					Assert.True(CQbase.open(qb, d, q));
					Assert.Equal("FD-75", new string(CQbase.productId(qb)));
					Assert.True(CQbase.selectProduct(qb, gt));
					Assert.Equal("FAM_SECO", new string(CQbase.partClassName(qb)));
					Assert.Equal("GT", new string(CQbase.familyId(qb)));
					XElement stored = XDocument.Parse(Encoding.UTF8.GetString(Enumerable.Range(0, CQbase.qpdSize(qb)).Select(i => CQbase.qpdData(qb)[i]).ToArray())).Root;
					Assert.Equal("FAM_SECO", (string)stored.Attribute("class"));
					Assert.Empty(stored.Elements("qpd"));
					Assert.False(CQbase.selectProduct(qb, none));
				}
			}
			finally
			{
				CQbase.end(qb);
				C.cldelete(qb);
				File.Delete(qpd);
			}
		}
	}
}
