using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Welvidor.RevitCommonUtils;
using Xunit;

namespace Welvidor.Tests
{
	/// <summary>
	/// The PelleTix commands (jobs 6-10) on the host's demo project, with the selection-tool stand-ins, the local
	/// server of this process and the registry entries of the register step (ConfiguratorTests.Setup). The ExSelAir
	/// commands run in the host program, the ExSelAir client choosing by itself; the DXF commands and the error paths
	/// run in this process, where their dialogs are answered: every modal form that opens is recorded (a message
	/// box by its text) and handed to the answer. Not in parallel with ConfiguratorTests: same registry, env, server.
	/// </summary>
	[Collection(nameof(ConfiguratorTests))]
	public class PelletixTests : IClassFixture<ConfiguratorTests.Setup>
	{
		private const string Beam = "chilled_beam_1200x600";
		private const string Settings = @"HKEY_CURRENT_USER\Software\Quavevel Woods Group\Quavevel Woods Revit plugin\General\Settings";
		private readonly string m_site;
		private readonly string m_statsLog = Path.Combine(Path.GetTempPath(), "pelletix" + Guid.NewGuid().ToString("N") + ".log");
		private readonly List<string> m_shown = new List<string>();

		public PelletixTests(ConfiguratorTests.Setup setup)
		{
			m_site = "http://127.0.0.1:" + setup.Server.Port + "/";
		}

		private string stats => File.Exists(m_statsLog) ? File.ReadAllText(m_statsLog) : "";

		private static void press(Form form, string button) => form.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();

		/// <summary>Runs the action while answering the modal forms it opens.</summary>
		private T answering<T>(Action<Form> answer, Func<T> action)
		{
			List<Form> seen = new List<Form>();
			using (Timer timer = new Timer { Interval = 200 })
			{
				timer.Tick += delegate
				{
					foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !seen.Contains(f)).ToList())
					{
						seen.Add(form);
						m_shown.Add(form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) as string ?? form.GetType().Name);
						answer(form);
					}
				};
				timer.Start();
				return action();
			}
		}

		/// <summary>Runs a PelleTix command as the host does, on its demo project, in this process.</summary>
		private Result run(string command, string input, Action<Form> answer, out Document doc, string view = null, bool familyDocument = false)
		{
			Autodesk.Revit.ApplicationServices.Application app = new Autodesk.Revit.ApplicationServices.Application();
			Document project = familyDocument ? RevitHost.DemoProject.familyDocument(app) : RevitHost.DemoProject.create(app);
			if (view != null)
				project.ActiveView = new FilteredElementCollector(project).OfClass(typeof(Autodesk.Revit.DB.View)).Cast<Autodesk.Revit.DB.View>().First(v => v.Name == view);
			doc = project;
			ExternalCommandData data = new ExternalCommandData(new UIApplication(app) { ActiveUIDocument = new UIDocument(project) });
			IExternalCommand cmd = (IExternalCommand)Activator.CreateInstance(typeof(Welvidor.Pelletix.CMcConn).Assembly.GetType("Welvidor.Pelletix." + command));
			TextReader stdin = Console.In;
			Console.SetIn(new StringReader(input));
			Environment.SetEnvironmentVariable("MAGICAD_STATS_LOG", m_statsLog);
			try
			{
				string message = "";
				return answering(answer, () => cmd.Execute(data, ref message, new ElementSet()));
			}
			finally
			{
				Console.SetIn(stdin);
				Environment.SetEnvironmentVariable("MAGICAD_STATS_LOG", null);
			}
		}

		private static Family familyOf(Document doc, string name) =>
			new FilteredElementCollector(doc).OfClass(typeof(Family)).Cast<Family>().FirstOrDefault(f => f.Name == name);

		/// <summary>Jobs 6 and 7: selection, result zip, QPD, family created, loaded and placed with the chosen flows; statistics.</summary>
		[Theory]
		[InlineData("CExtAirTerminal", "DSR-160:70", "PelleTix_DSR : DSR-160", "Flow=2.472]")] // 70 l/s in ft³/s
		// 42 l/s of air; water: 1080 W cooling at 3 K (0.086 l/s), 720 W heating at 10 K (0.017 l/s)
		[InlineData("CExtCoolingBeam", "CB-2400:42", "PelleTix_CB : CB-2400", "magi_ducting_qv=1.483; magi_piping_qv=0.001; magi_cooling_qv=0.003;")]
		public void ExSelAirProductBecomesAPlacedFamilyWithItsFlows(string command, string choice, string type, string values)
		{
			Environment.SetEnvironmentVariable("EXSELAIR_CHOOSE", choice);
			Environment.SetEnvironmentVariable("MAGICAD_STATS_LOG", m_statsLog);
			try
			{
				string output = RibbonTests.RunHost("005_WelvidorPelletix/bin/Debug/Welvidor.Pelletix.addin", command, "1000 500 2700\n");
				Assert.Contains("Result: Succeeded", output);
				string instance = output.Split('\n').Single(l => l.Contains("FamilyInstance") && l.Contains(type));
				Assert.Contains(" at (1000, 500, 2700) mm", instance);
				Assert.Contains(values, instance);
				Assert.Contains("\tPelleTixRevit\tRevit\t2019\tPelleTix Revit Plugin\t1.0.0\t" + choice.Split(':')[0] + "\t", stats);
			}
			finally
			{
				Environment.SetEnvironmentVariable("EXSELAIR_CHOOSE", null);
				Environment.SetEnvironmentVariable("MAGICAD_STATS_LOG", null);
				File.Delete(m_statsLog);
			}
		}

		/// <summary>
		/// The result's checks: an Error ends the run with its text shown, but silently for "Could not import session"
		/// (nothing chosen, or the tool cancelled); a Warning asks whether to go on.
		/// </summary>
		[Theory]
		[InlineData("&Error=Selected+size+is+out+of+range", "OK", false, "Selected size is out of range")]
		[InlineData(null, "OK", false, null)]
		[InlineData("&Warning=Sound+level+too+high", "No", false, "Sound level too high\n\nContinue?")]
		[InlineData("&Warning=Sound+level+too+high", "Yes", true, "Sound level too high\n\nContinue?")]
		public void ResultErrorsAndWarnings(string selection, string button, bool goesOn, string shown)
		{
			using (Welvidor.Pelletix.CMcConn conn = new Welvidor.Pelletix.CMcConn())
			{
				Assert.True(conn.initialize("FAM_DUSR"));
				if (selection != null)
					using (WebClient client = new WebClient())
						client.DownloadString(m_site + "ExSelAir/select?SessionID=" + conn.sessionID() + "&ProductID=DSR-125" + selection);
				Assert.Equal(goesOn, answering(f => press(f, button), () => conn.getResultsFromConfigurator()));
				Assert.Equal(shown == null ? new string[0] : new[] { shown }, m_shown);
			}
		}

		/// <summary>Results fetched again in the same session, shorter than the first (no warning now): read as they are.</summary>
		[Fact]
		public void ResultsFetchedAgainAreReadAnew()
		{
			using (Welvidor.Pelletix.CMcConn conn = new Welvidor.Pelletix.CMcConn())
			{
				Assert.True(conn.initialize("FAM_DUSR"));
				foreach (string selection in new[] { "&Warning=Sound+level+too+high", "" })
				{
					using (WebClient client = new WebClient())
						client.DownloadString(m_site + "ExSelAir/select?SessionID=" + conn.sessionID() + "&ProductID=DSR-125" + selection);
					Assert.True(answering(f => press(f, selection == "" ? "OK" : "Yes"), () => conn.getResultsFromConfigurator()));
				}
				Assert.Equal(new[] { "Sound level too high\n\nContinue?" }, m_shown);
			}
		}

		/// <summary>Jobs 8-10: the drawing, chosen or downloaded, becomes a family of its curves, placed; the user's file is kept, a download deleted.</summary>
		[Theory]
		[InlineData("CExtAconOpenLocal")]
		[InlineData("CExtAconOpenUrl")]
		[InlineData("CExtAconOpenServer")]
		public void DxfDrawingBecomesAPlacedFamily(string command)
		{
			string folder = Path.Combine(Path.GetTempPath(), "dxf" + Guid.NewGuid().ToString("N"));
			string local = Path.Combine(folder, Beam + ".dxf"), download = Path.Combine(Path.GetTempPath(), Beam + ".dxf");
			Directory.CreateDirectory(folder);
			File.Copy(Path.Combine(Path.GetDirectoryName(typeof(Configurators.Server).Assembly.Location), "dxf", Beam + ".dxf"), local);
			Environment.SetEnvironmentVariable("PELLETIX_DXF_SERVER", m_site + "dxf/");
			try
			{
				Document doc;
				Result result = run(command, "1000 2000 2700\n", form =>
				{
					if (command == "CExtAconOpenLocal")
					{
						form.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && !c.Text.Contains("*.")).Text = local;
						press(form, "Open");
						return;
					}
					TextBox url = form.Controls.OfType<TextBox>().Single();
					if (command == "CExtAconOpenServer")
						Assert.Equal(m_site + "dxf/", url.Text);
					url.Text = m_site + "dxf/" + Beam + ".dxf";
					press(form, "OK");
				}, out doc);

				Assert.Equal(Result.Succeeded, result);
				Family family = familyOf(doc, Beam);
				FamilyInstance instance = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Single(i => i.Symbol.Family == family);
				Assert.Equal(Beam, instance.Symbol.Name);
				Assert.True(new XYZ(1000, 2000, 2700).Divide(304.8).IsAlmostEqualTo(((LocationPoint)instance.Location).Point, 1e-6));
				// the drawing's 12 lines (outline, two coil slots) and the collar's half circle, in mm
				Document familyDoc = doc.EditFamily(family);
				ModelCurve[] curves = new FilteredElementCollector(familyDoc).OfClass(typeof(ModelCurve)).Cast<ModelCurve>().ToArray();
				Assert.Equal(12, curves.OfType<ModelLine>().Count());
				Assert.True(new XYZ(-600, 300, 0).Divide(304.8).IsAlmostEqualTo(curves[2].GeometryCurve.GetEndPoint(1), 1e-6));
				Arc collar = (Arc)curves.OfType<ModelArc>().Single().GeometryCurve;
				Assert.Equal(62.5, collar.Radius * 304.8, 6);
				Assert.True(new XYZ(0, 237.5, 0).Divide(304.8).IsAlmostEqualTo(collar.Evaluate(0.5, true), 1e-6));
				Assert.Contains("\tPelleTix Revit Plugin\t1.0.0\t" + Beam + "\t", stats);
				Assert.True(File.Exists(local));
				Assert.False(File.Exists(download));
			}
			finally
			{
				Environment.SetEnvironmentVariable("PELLETIX_DXF_SERVER", null);
				Directory.Delete(folder, true);
				File.Delete(m_statsLog);
			}
		}

		/// <summary>
		/// Refusals and cancellations end the command before anything is added: the view check (a family document, an
		/// elevation), a cancelled file dialog, a URL that cannot be downloaded (which is not kept as the last URL), Cancel
		/// in the wait dialog while the ExSelAir client's window is open (which ends the client).
		/// </summary>
		[Theory]
		[InlineData("CExtAirTerminal", null, true, null, "Command not allowed in family document")]
		[InlineData("CExtAconOpenUrl", "South", false, null, "This type of component cannot be placed in elevation or section view")]
		[InlineData("CExtAconOpenLocal", null, false, "Cancel", "DialogForm")]
		[InlineData("CExtAconOpenUrl", null, false, "dxf/missing.dxf", "CAconOpenUrlDlg", "File download failed. Please check that the URL is valid.")]
		[InlineData("CExtAirTerminal", null, false, null, "ExSelAirDialog")]
		public void RefusedOrCancelledCommandAddsNothing(string command, string view, bool familyDocument, string answer, params string[] shown)
		{
			string lastUrl = (string)Microsoft.Win32.Registry.GetValue(Settings, "DXF_FileURL", null);
			Document doc;
			int client = 0;
			Result result = run(command, "", form =>
			{
				// the ExSelAir wait dialog: Cancel once the client's window is open and the dialog's timer has found its process
				for (; form is Welvidor.Pelletix.ExSelAirDialog && (client == 0 || (int)form.GetType().GetField("m_exSelAirProcessId", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) == 0);
					Application.DoEvents(), System.Threading.Thread.Sleep(100))
					NativeMethods.EnumWindows((hWnd, lParam) =>
					{
						StringBuilder text = new StringBuilder(256);
						NativeMethods.GetWindowText(hWnd, text, text.Capacity);
						if (text.ToString().StartsWith("ExSelAir - "))
							NativeMethods.GetWindowThreadProcessId(hWnd, out client);
						return client == 0;
					}, 0);
				TextBox url = form.Controls.OfType<TextBox>().FirstOrDefault();
				if (url != null)
					url.Text = m_site + answer;
				press(form, url != null ? "OK" : form.Controls.OfType<Button>().Any(b => b.Text == "OK" && b.Enabled) ? "OK" : "Cancel");
			}, out doc, view, familyDocument);

			Assert.Equal(Result.Failed, result);
			Assert.Equal(shown, m_shown);
			Assert.DoesNotContain(new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>(), i => i.Symbol.FamilyName != "Stand-in Elbow");
			Assert.Equal(lastUrl, (string)Microsoft.Win32.Registry.GetValue(Settings, "DXF_FileURL", null));
			Assert.Equal("", stats);
			Assert.True(System.Threading.SpinWait.SpinUntil(() => Process.GetProcesses().All(p => p.Id != client), 10000));
		}
	}
}
