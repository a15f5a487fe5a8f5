using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using View = Autodesk.Revit.DB.View;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitHost;
using Welvidor.Privoza;
using Xunit;

namespace Welvidor.Tests
{
	/// <summary>
	/// Jobs 2 and 3, Privoza's DIMsilencer and LindQST commands, on the host's demo project: through the host
	/// itself where only the console asks (picks, placements), in this process where a dialog or a message box
	/// must be answered (the LindQST dialog's browser shows nothing under Mono: the server answers for the page,
	/// LINDQST_CHOOSE, and the test presses the dialog's OK). The selection tools answer by their settings; the
	/// registry and the server come from ConfiguratorTests' setup. Run alone: process-wide settings, the console.
	/// </summary>
	[CollectionDefinition(nameof(PrivozaTests), DisableParallelization = true)]
	[Collection(nameof(PrivozaTests))]
	public class PrivozaTests : IClassFixture<ConfiguratorTests.Setup>, IDisposable
	{
		private readonly string m_stats = Path.GetTempFileName();

		public PrivozaTests(ConfiguratorTests.Setup setup)
		{
			Environment.SetEnvironmentVariable("LINDQST_URL", "http://127.0.0.1:" + setup.Server.Port + "/lindqst/");
			Environment.SetEnvironmentVariable("MAGICAD_STATS_LOG", m_stats);
		}

		public void Dispose()
		{
			foreach (string name in new[] { "LINDQST_URL", "MAGICAD_STATS_LOG", "LINDQST_CHOOSE", "DIMSILENCER_CHOOSE", "CONFIGURATOR_WARNING", "CONFIGURATOR_ERROR" })
				Environment.SetEnvironmentVariable(name, null);
			File.Delete(m_stats);
		}

		/// <summary>Runs the command on the host, answering each console question from what the host printed before it.</summary>
		private static string runHost(string command, string choose, Func<List<string>, string, string> answer)
		{
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(RibbonTests.Root, "stubs/RevitHost/bin/Debug/RevitHost.exe") + "\" \""
				+ Path.Combine(RibbonTests.Root, "002_WelvidorPrivoza/bin/Debug/Welvidor.Privoza.addin") + "\" " + command)
			{ UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			psi.EnvironmentVariables["DIMSILENCER_CHOOSE"] = choose;
			List<string> lines = new List<string>();
			using (Process p = Process.Start(psi))
			{
				Task<string> errors = p.StandardError.ReadToEndAsync();
				string line;
				while ((line = p.StandardOutput.ReadLine()) != null)
				{
					lines.Add(line);
					if (line.StartsWith("? "))
						p.StandardInput.WriteLine(answer(lines, line));
				}
				p.WaitForExit();
				return string.Join("\n", lines) + errors.Result;
			}
		}

		/// <summary>The ids the host listed for a pick, of the elements named so.</summary>
		private static List<string> listed(List<string> lines, string name)
		{
			return lines.Select(l => Regex.Match(l, @"^  (\d+)  " + name + "$")).Where(m => m.Success).Select(m => m.Groups[1].Value).ToList();
		}

		/// <summary>
		/// Runs the command in this process on the document, the console answered by the input; a person presses the
		/// LindQST dialog's button and the given button of each message box, whose texts are kept.
		/// </summary>
		private static Result execute<T>(Document doc, string input, string dialogButton, string messageButton, List<string> messages) where T : IExternalCommand, new()
		{
			UIApplication uiApp = new UIApplication(doc.Application) { ActiveUIDocument = new UIDocument(doc) };
			TextReader console = Console.In;
			Console.SetIn(new StringReader(input));
			System.Windows.Forms.Timer person = new System.Windows.Forms.Timer { Interval = 200 };
			Form dialog = null;
			person.Tick += (s, e) =>
			{
				foreach (Form f in Application.OpenForms.Cast<Form>().Where(x => x.Visible).ToList())
				{
					if (f is CLindQSTDlg)
						((Button)(dialog = f).Controls.Find(dialogButton, true)[0]).PerformClick();
					else if (f.GetType().Name == "MessageBoxForm")
					{
						messages.Add((string)f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(f));
						(f.Controls.OfType<Button>().FirstOrDefault(b => b.Text == messageButton) ?? f.Controls.OfType<Button>().First()).PerformClick();
					}
				}
			};
			person.Start();
			// Mono's WebBrowser engine here (its NullBrowser) keeps one flag for all WebBrowsers and clears it when any one
			// is disposed: a dialog left earlier, disposed by the finalizer thread while the command's new dialog opens its
			// first page, leaves that page without navigation (NullReferenceException in the dialog's constructor). So the
			// earlier ones are finalized now, and this one is disposed below.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			try
			{
				string message = "";
				return new T().Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
			}
			finally
			{
				person.Stop();
				person.Dispose();
				if (dialog != null)
					dialog.Dispose();
				Console.SetIn(console);
			}
		}

		private static List<FamilyInstance> instancesOf(Document doc, string familyName)
		{
			return new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(i => i.Symbol.FamilyName == familyName).ToList();
		}

		private static double litresPerSecond(FamilyInstance instance, string parameter)
		{
			return Math.Round(UnitUtils.ConvertFromInternalUnits(instance.LookupParameter(parameter).AsDouble(), DisplayUnitType.DUT_LITERS_PER_SECOND), 4);
		}

		[Fact]
		public void DIMsilencerInsertsTheChosenSilencerIntoThePickedDuct()
		{
			string output = runHost("CExtDIMsilencer", "SRC-200-900:95", (lines, question) =>
				question.Contains("Select a duct or a bend") ? listed(lines, "Duct Curves : Round Duct")[0] : "2000 0 2700");

			Assert.Contains("Result: Succeeded", output);
			Assert.Matches(@"Family \d+ ""Privoza_SRC"" category Duct Accessory", output);
			// the duct broken at the point and cut back to the silencer's ends, 900 mm apart about it
			Assert.Matches(@"Duct \d+ ""Round Duct"" from \(0, 0, 2700\) mm to \(1550, 0, 2\d{3}(\.\d)?\) mm", output);
			Assert.Matches(@"Duct \d+ ""Round Duct"" from \(2450, 0, 2\d{3}(\.\d)?\) mm to \(3750, 0, 2700\) mm", output);
			// the 200 mm silencer joined to the 250 mm duct through a transition fitting at each end
			string[] lines = output.Split('\n');
			int at = Array.FindIndex(lines, l => l.Contains("of Privoza_SRC : SRC-200-900"));
			Assert.True(at > 0, output);
			Assert.Contains("D=200 mm", lines[at + 1]);
			Assert.Contains("connected to", lines[at + 1]);
			Assert.Contains("connected to", lines[at + 2]);
			Assert.Equal(2, lines.Count(l => l.Contains("of Stand-in Transition : Transition")));
			Assert.Contains("\tPrivoza\tRevit\t2019\tPrivoza Revit Plugin\t", File.ReadAllText(m_stats));
			Assert.Contains("\tSRC-200-900\t", File.ReadAllText(m_stats));
		}

		[Fact]
		public void DIMsilencerReplacesThePickedBendWithABendSilencerWhoseLongerLegFacesThePickedDuct()
		{
			string output = runHost("CExtDIMsilencer", "SRB-250-600x400", (lines, question) =>
				question.Contains("Select a duct or a bend") ? listed(lines, "Duct Fitting : Elbow")[0]
				: question.Contains("flow direction") ? listed(lines, "Duct Curves : Round Duct")[1] : "");

			Assert.Contains("Result: Succeeded", output);
			Assert.DoesNotContain("of Stand-in Elbow", output);
			string[] lines = output.Split('\n');
			int at = Array.FindIndex(lines, l => l.Contains("of Privoza_SRB : SRB-250-600x400 at (4000, 0, 2700) mm"));
			Assert.True(at > 0, output);
			// the 600 mm leg towards the second duct (picked for the flow direction), the 400 mm one towards the first
			Assert.Contains("at (4000, 600, 2700) mm, direction (0, 1, 0), connected to", lines[at + 1]);
			Assert.Contains("at (3600, 0, 2700) mm, direction (-1, 0, 0), connected to", lines[at + 2]);
			Assert.Contains("from (0, 0, 2700) mm to (3600, 0, 2700) mm", output);
			Assert.Contains("from (4000, 600, 2700) mm to (4000, 3000, 2700) mm", output);
			Assert.Contains("\tSRB-250-600x400\t", File.ReadAllText(m_stats));
		}

		[Fact]
		public void DIMsilencerReplacesABendWithAnOpenEndJoiningItsOneDuct()
		{
			Environment.SetEnvironmentVariable("DIMSILENCER_CHOOSE", "SRB-250-600x400");
			Document doc = DemoProject.create(new Autodesk.Revit.ApplicationServices.Application());
			FamilyInstance elbow = instancesOf(doc, "Stand-in Elbow").Single();
			List<Element> ducts = new FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.Mechanical.Duct)).ToList();
			// the second duct taken off the bend: that end of the bend is open
			using (Transaction t = new Transaction(doc, "Open end"))
			{
				t.Start();
				foreach (Connector end in elbow.MEPModel.ConnectorManager.Connectors)
					foreach (Connector duct in end.AllRefs.Cast<Connector>().Where(c => c.Owner.Id == ducts[1].Id).ToList())
						end.DisconnectFrom(duct);
				t.Commit();
			}
			List<string> messages = new List<string>();

			Assert.Equal(Result.Succeeded, execute<CExtDIMsilencer>(doc, elbow.Id + "\n\n" + ducts[0].Id + "\n", "m_buttonOK", "OK", messages));

			Assert.Empty(messages);
			Assert.Null(doc.GetElement(elbow.Id));
			Connector[] joined = instancesOf(doc, "Privoza_SRB").Single().MEPModel.ConnectorManager.Connectors.Cast<Connector>().Where(c => c.IsConnected).ToArray();
			Assert.Equal(new[] { ducts[0].Id }, joined.SelectMany(c => c.AllRefs.Cast<Connector>()).Select(c => c.Owner.Id).Distinct());
		}

		[Theory]
		// a chilled beam: 42 l/s of air, the cooling water for its 810 W at 3 K (0.0644 l/s)
		[InlineData("CB-1800:42", "PelleTix_CB", new[] { "magi_ducting_qv", "magi_cooling_qv" }, new[] { 42, 0.0644 })]
		// a fan coil: the air flow on its Flow, the cooling and heating water flows as chosen
		[InlineData("FC-900:120:1500:800:0.12:0.05", "Acme Air_FC", new[] { "Flow", "magi_cooling_qv", "magi_piping_qv" }, new[] { 120, 0.12, 0.05 })]
		public void LindQSTPlacesTheChosenProductWithItsFlows(string choice, string family, string[] parameters, double[] flows)
		{
			Environment.SetEnvironmentVariable("LINDQST_CHOOSE", choice);
			Document doc = DemoProject.create(new Autodesk.Revit.ApplicationServices.Application());
			List<string> messages = new List<string>();

			Assert.Equal(Result.Succeeded, execute<CExtLindQST>(doc, "3000 1500 2700\n", "m_buttonOK", "OK", messages));

			Assert.Empty(messages);
			FamilyInstance placed = instancesOf(doc, family).Single();
			string product = choice.Split(':')[0];
			Assert.Equal(product, placed.Symbol.Name);
			Assert.True(((LocationPoint)placed.Location).Point.IsAlmostEqualTo(new XYZ(3000 / 304.8, 1500 / 304.8, 2700 / 304.8), 1e-9));
			Assert.Equal(flows, parameters.Select(p => litresPerSecond(placed, p)));
			Assert.Contains("\t" + product + "\t" + product + "\t", File.ReadAllText(m_stats));
		}

		[Theory]
		[InlineData(typeof(CExtDIMsilencer), null, "Command not allowed in family document")]
		[InlineData(typeof(CExtLindQST), null, "Command not allowed in family document")]
		[InlineData(typeof(CExtDIMsilencer), "South", "This type of component cannot be placed in elevation or section view")]
		[InlineData(typeof(CExtLindQST), "Section 1", "This type of component cannot be placed in elevation or section view")]
		public void CommandsRefuseFamilyDocumentsAndElevationOrSectionViews(Type command, string view, string refusal)
		{
			Autodesk.Revit.ApplicationServices.Application app = new Autodesk.Revit.ApplicationServices.Application();
			Document doc = view == null ? DemoProject.familyDocument(app) : DemoProject.create(app);
			if (view != null)
				doc.ActiveView = new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>().Single(v => v.Name == view);
			List<string> messages = new List<string>();

			Result result = (Result)typeof(PrivozaTests).GetMethod(nameof(execute), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
				.MakeGenericMethod(command).Invoke(null, new object[] { doc, "", "m_buttonOK", "OK", messages });

			Assert.Equal(Result.Succeeded, result);
			Assert.Equal(new[] { refusal }, messages);
			Assert.Empty(new FilteredElementCollector(doc).OfClass(typeof(Family)).Cast<Family>().Where(f => f.Name.StartsWith("Privoza") || f.Name.StartsWith("PelleTix")));
		}

		/// <summary>
		/// What stops a command before anything is inserted: DIMsilencer cancelled, a result with an error, one with a
		/// warning not accepted, LindQST with no product exported (HTTP 404) and its dialog cancelled, a straight
		/// silencer for a bend and one that would reach past the picked duct's start.
		/// </summary>
		[Fact]
		public void StoppedSelectionsInsertNothing()
		{
			Autodesk.Revit.ApplicationServices.Application app = new Autodesk.Revit.ApplicationServices.Application();
			Func<Document, string> duct = d => new FilteredElementCollector(d).OfClass(typeof(Autodesk.Revit.DB.Mechanical.Duct)).FirstElement().Id + "\n\n";
			Func<Document, string> elbow = d => new FilteredElementCollector(d).OfClass(typeof(FamilyInstance)).FirstElement().Id + "\n\n";
			var cases = new[] {
				new { command = "DIMsilencer", choose = "cancel", warning = (string)null, error = (string)null, pick = duct, expected = new string[0] },
				new { command = "DIMsilencer", choose = "SRC-250-900", warning = (string)null, error = "No silencer meets the requirements", pick = duct,
					expected = new[] { "No silencer meets the requirements" } },
				new { command = "DIMsilencer", choose = "SRC-250-900", warning = "Sound level above the target", error = (string)null, pick = duct,
					expected = new[] { "Sound level above the target\n\nContinue?" } },
				new { command = "DIMsilencer", choose = "SRC-250-900", warning = (string)null, error = (string)null, pick = elbow,
					expected = new[] { "The selected silencer cannot be inserted into a bend" } },
				// 900 mm long about a point 200 mm from the duct's start
				new { command = "DIMsilencer", choose = "SRC-200-900", warning = (string)null, error = (string)null, pick = (Func<Document, string>)(d => duct(d).Trim() + "\n200 0 2700\n"),
					expected = new[] { "The selected silencer does not fit into the duct there" } },
				new { command = "LindQST", choose = (string)null, warning = (string)null, error = (string)null, pick = (Func<Document, string>)(d => ""),
					expected = new[] { "No products were exported" } },
				new { command = "LindQST", choose = "CB-1800", warning = (string)null, error = (string)null, pick = (Func<Document, string>)(d => ""),
					expected = new string[0] } };

			foreach (var c in cases)
			{
				Environment.SetEnvironmentVariable("DIMSILENCER_CHOOSE", c.command == "DIMsilencer" ? c.choose : null);
				Environment.SetEnvironmentVariable("LINDQST_CHOOSE", c.command == "LindQST" ? c.choose : null);
				Environment.SetEnvironmentVariable("CONFIGURATOR_WARNING", c.warning);
				Environment.SetEnvironmentVariable("CONFIGURATOR_ERROR", c.error);
				Document doc = DemoProject.create(app);
				List<string> messages = new List<string>();
				Result result = c.command == "DIMsilencer"
					? execute<CExtDIMsilencer>(doc, c.pick(doc), "m_buttonOK", "No", messages)
					// the last case: the dialog cancelled
					: execute<CExtLindQST>(doc, "", c.choose == null ? "m_buttonOK" : "m_buttonCancel", "OK", messages);

				Assert.True(Result.Failed == result, c.command + " " + c.choose + ": " + result);
				Assert.Equal(c.expected, messages);
				Assert.Empty(new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(i => i.Symbol.FamilyName.StartsWith("Privoza") || i.Symbol.FamilyName.StartsWith("PelleTix")));
				Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(i => i.Symbol.FamilyName == "Stand-in Elbow"));
			}
			Assert.Equal("", File.ReadAllText(m_stats));
		}
	}
}
