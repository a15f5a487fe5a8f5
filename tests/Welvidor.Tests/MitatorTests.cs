using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using QProductBrowse.QProductBrowserForm;
using Welvidor.Mitator;
using Xunit;
using RevitApp = Autodesk.Revit.ApplicationServices.Application;

namespace Welvidor.Tests
{
	/// <summary>
	/// Jobs 12 and 13 (Mitator): the commands run on the host's demo project as the host runs them. The windows they open
	/// are answered by a timer as a person would (the product browser, the systems dialog; a message box is read and
	/// closed), the placement on standard input. In the browser's collection: its singletons, the clipboard and the
	/// statistics log setting are shared.
	/// </summary>
	[Collection("browser")]
	public class MitatorTests
	{
		private readonly List<string> m_messages = new List<string>();
		private readonly List<string> m_offered = new List<string>();
		private int m_windows;

		private static readonly FieldInfo MessageText = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)?.GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);

		private static T find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true)[0];

		private static IEnumerable<TreeNode> all(TreeNodeCollection nodes) => nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(all(n.Nodes)));

		/// <summary>
		/// Runs the command on doc. The browser picks the manufacturer, group, family and size of pick (null: the first
		/// group's families are noted in m_offered and the browser is cancelled); each OK in the systems dialog is
		/// preceded by answer(dialog, attempt) (no answer: Cancel); message boxes go to m_messages.
		/// </summary>
		private Result run(IExternalCommand command, Document doc, string placement, string[] pick = null, Action<CSystemsDialog, int> answer = null)
		{
			int attempts = 0, ticks = 0;
			Timer timer = new Timer { Interval = 150 };
			timer.Tick += (s, e) =>
			{
				List<Form> forms = Application.OpenForms.Cast<Form>().ToList();
				if (++ticks > 400) { foreach (Form f in forms) f.Controls.Find(f is CSystemsDialog ? "m_buttonCancel" : "m_btnCancel", true).OfType<Button>().FirstOrDefault()?.PerformClick(); return; }   // a minute: no hang
				Form box = forms.FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
				if (box != null) { m_messages.Add((string)MessageText.GetValue(box)); box.Close(); return; }
				CProductBrowserForm browser = forms.OfType<CProductBrowserForm>().FirstOrDefault();
				CSystemsDialog systems = forms.OfType<CSystemsDialog>().FirstOrDefault();
				if (browser != null) browse(browser, pick);
				else if (systems != null)
				{
					m_windows++;
					if (answer == null) { systems.BeginInvoke((Action)(() => find<Button>(systems, "m_buttonCancel").PerformClick())); return; }
					answer(systems, attempts++);
					// clicked once this tick is over: the refusal's message box is answered by the next ticks
					systems.BeginInvoke((Action)(() => find<Button>(systems, "m_buttonOK").PerformClick()));
				}
			};
			TextReader stdin = Console.In;
			Console.SetIn(new StringReader(placement));
			timer.Start();
			try
			{
				string message = "";
				UIApplication uiApp = new UIApplication(doc.Application) { ActiveUIDocument = new UIDocument(doc) };
				return command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
			}
			finally
			{
				timer.Stop();
				Console.SetIn(stdin);
			}
		}

		private void browse(CProductBrowserForm browser, string[] pick)
		{
			TreeView tree = find<TreeView>(browser, "m_tree");
			ListView list = find<ListView>(browser, "m_lstProducts");
			if (tree.Nodes.Count == 0)
				return;
			if (tree.SelectedNode == null)
			{
				m_windows++;
				TreeNode manufacturer = pick == null ? tree.Nodes[0] : tree.Nodes.Cast<TreeNode>().First(n => n.Text == pick[0]);
				tree.SelectedNode = pick == null ? manufacturer.Nodes[0] : manufacturer.Nodes.Cast<TreeNode>().First(n => n.Text == pick[1]);
			}
			else if (pick == null)
			{
				if (list.Items.Count == 0) return;
				m_offered.AddRange(list.Items.Cast<ListViewItem>().Select(i => i.Text));
				find<Button>(browser, "m_btnCancel").PerformClick();
			}
			else if (list.SelectedItems.Count == 0)
			{
				ListViewItem family = list.Items.Cast<ListViewItem>().FirstOrDefault(i => i.Text == pick[2]);
				if (family != null) family.Selected = true;
			}
			else if (browser.sizeTree.SelectedNode == null)
			{
				TreeNode size = all(browser.sizeTree.Nodes).FirstOrDefault(n => n.Text == pick[3]);
				if (size != null) browser.sizeTree.SelectedNode = size;
			}
			else
				find<Button>(browser, "m_btnOk").PerformClick();
		}

		private static FamilyInstance placed(Document doc, string familyName) =>
			new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().SingleOrDefault(i => i.Symbol.FamilyName == familyName);

		private static string systemOf(Connector c) => c.MEPSystem?.Name ?? "-";

		private static string mm(XYZ p) => string.Join(",", new[] { p.X, p.Y, p.Z }.Select(v => Math.Round(v * 304.8).ToString()));

		/// <summary>Job 12: the chilled beam button browses class 206; the product chosen becomes a family, placed and joined to
		/// the systems chosen (the heating systems the dialog proposes are refused for their temperatures); one statistics record.</summary>
		[Fact]
		public void ProductStoragePlacesTheChosenProductInTheChosenSystems()
		{
			string log = Path.Combine(Path.GetTempPath(), "mitator_stats" + Guid.NewGuid().ToString("N") + ".log");
			Environment.SetEnvironmentVariable("MAGICAD_STATS_LOG", log);
			try
			{
				Document doc = RevitHost.DemoProject.create(new RevitApp());
				Result result = run(new CCoolingBeamType(), doc, "1000 500 2700\n", new[] { "PelleTix", "Chilled beams", "CB", "1200" }, (dialog, attempt) =>
				{
					if (attempt == 0)
					{
						// cooling and heating of a coil type 2 product are proposed; supply 14 °C is no heating for return 17 °C
						Assert.Equal(new[] { "Supply Air 1", "Hydronic Supply 1 / 14", "Hydronic Return 1 / 17", "Hydronic Supply 1 / 14", "Hydronic Return 1 / 17" },
							new[] { "m_comboSupplyAir", "m_comboSupplyCooling", "m_comboReturnCooling", "m_comboSupplyHeating", "m_comboReturnHeating" }.Select(c => find<ComboBox>(dialog, c).Text));
						return;
					}
					find<ComboBox>(dialog, "m_comboSupplyHeating").SelectedIndex = 0;
					find<ComboBox>(dialog, "m_comboReturnHeating").SelectedIndex = 0;
				});

				Assert.Equal(Result.Succeeded, result);
				Assert.Equal(new[] { "Heating: invalid system temperatures." }, m_messages);
				FamilyInstance beam = placed(doc, "PelleTix_CB");
				Assert.Equal("CB-1200", beam.Symbol.Name);
				Assert.Equal("1000,500,2700", mm(((LocationPoint)beam.Location).Point));
				// air, heating supply and return, cooling supply and return (the product's connector types 221, 381, 382, 391, 392)
				Assert.Equal(new[] { "Supply Air 1", "-", "-", "Hydronic Supply 1", "Hydronic Return 1" },
					beam.MEPModel.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Id).Select(systemOf));
				Assert.Equal("\tLIVE\tMitator\tRevit\t2019\tMitator Revit Plugin\t1.0.0\tCB-1200\tCB-1200\t", File.ReadAllText(log).Substring(19).TrimEnd('\r', '\n'));
			}
			finally
			{
				Environment.SetEnvironmentVariable("MAGICAD_STATS_LOG", null);
				File.Delete(log);
			}
		}

		/// <summary>Job 13: the CreateFamily XML HIT put on the clipboard (text, so UTF-16 in the stream) becomes a family that is placed
		/// and joined to the supply-air system chosen.</summary>
		[Fact]
		public void AddFromHITPlacesTheProductOnTheClipboard()
		{
			string qpd = Path.Combine(Path.GetDirectoryName(typeof(MitatorTests).Assembly.Location), "QpdCatalogue", "dusr_mitator_spv.qpd");
			Clipboard.SetText("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<CreateFamily><QPDClass><Name>FAM_DUSR</Name></QPDClass><ProductID>SPV-125</ProductID>" +
				"<QPD><Filename>" + qpd + "</Filename></QPD><Application><Name>HIT</Name></Application></CreateFamily>");
			Document doc = RevitHost.DemoProject.create(new RevitApp());
			Result result = run(new CAddFromHIT(), doc, "2000 1000 2700\n", answer: (dialog, attempt) => { });

			Assert.Equal(Result.Succeeded, result);
			Assert.Empty(m_messages);
			FamilyInstance valve = placed(doc, "Mitator_SPV");
			Assert.Equal("SPV-125", valve.Symbol.Name);
			Assert.Equal(new[] { "Supply Air 1" }, valve.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Select(systemOf));
		}

		/// <summary>Both commands refuse a family document, an elevation and a section with a message before anything opens;
		/// HIT refuses an empty clipboard; a cancelled browser (here on class 203, the flow dampers) ends the command quietly.</summary>
		[Fact]
		public void RefusalsAndACancelledBrowserEndTheCommands()
		{
			const string familyDoc = "Command not allowed in family document", view = "This type of component cannot be placed in elevation or section view";
			foreach (Func<IExternalCommand> command in new Func<IExternalCommand>[] { () => new CdSupplyType(), () => new CAddFromHIT() })
			{
				Assert.Equal(Result.Failed, run(command(), RevitHost.DemoProject.familyDocument(new RevitApp()), ""));
				foreach (string viewName in new[] { "South", "Section 1" })
				{
					Document doc = RevitHost.DemoProject.create(new RevitApp());
					doc.ActiveView = new FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.View)).Cast<Autodesk.Revit.DB.View>().Single(v => v.Name == viewName);
					Assert.Equal(Result.Failed, run(command(), doc, ""));
				}
			}
			Assert.Equal(new[] { familyDoc, view, view, familyDoc, view, view }, m_messages);

			Clipboard.Clear();
			Assert.Equal(Result.Failed, run(new CAddFromHIT(), RevitHost.DemoProject.create(new RevitApp()), ""));
			Assert.Equal("The clipboard holds no product data", m_messages.Last());
			Assert.Equal(0, m_windows);

			m_messages.Clear();
			Document project = RevitHost.DemoProject.create(new RevitApp());
			Assert.Equal(Result.Failed, run(new CdFlowDamperType(), project, ""));
			Assert.Equal(new[] { "IRD" }, m_offered);
			Assert.Empty(m_messages);
			Assert.DoesNotContain(new FilteredElementCollector(project).OfClass(typeof(Family)).Cast<Family>(), f => f.Name.StartsWith("Mitator"));
		}

		/// <summary>In a project without pipe systems the systems dialog's OK takes them all as undefined.</summary>
		[Fact]
		public void SystemsDialogTakesOKWithoutPipeSystems()
		{
			List<PipeSystem> none = new List<PipeSystem>();
			Exception error = null;
			using (CSystemsDialog dialog = new CSystemsDialog("2", new List<AirSystem>(), none, none, none, none))
			{
				int step = 0;
				Timer timer = new Timer { Interval = 100 };
				timer.Tick += (s, e) =>
				{
					Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
					if (box != null) { m_messages.Add((string)MessageText.GetValue(box)); box.Close(); return; }
					if (++step == 1)
						dialog.BeginInvoke((Action)(() => { try { find<Button>(dialog, "m_buttonOK").PerformClick(); } catch (Exception x) { error = x; } }));
					else { timer.Stop(); find<Button>(dialog, "m_buttonCancel").PerformClick(); }
				};
				timer.Start();
				dialog.ShowDialog();
				timer.Stop();
				Assert.Null(error);
				Assert.Empty(m_messages);
				Assert.Equal(DialogResult.OK, dialog.DialogResult);
				Assert.Equal(new[] { "Undefined", "Undefined", "Undefined", "Undefined" },
					new[] { dialog.m_selSupplyCoolingSystem, dialog.m_selReturnCoolingSystem, dialog.m_selSupplyHeatingSystem, dialog.m_selReturnHeatingSystem });
			}
		}

		/// <summary>The systems dialog refuses one system chosen for cooling and heating, and takes two supplies whose returns
		/// are both left undefined.</summary>
		[Fact]
		public void SystemsDialogRefusesTheSameSystemTwice()
		{
			Document doc = RevitHost.DemoProject.create(new RevitApp());
			Func<string, PipingSystem> system = name => new FilteredElementCollector(doc).OfClass(typeof(PipingSystem)).Cast<PipingSystem>().Single(p => p.Name == name);
			PipingSystem heating;
			using (Transaction t = new Transaction(doc, "heating"))
			{
				t.Start();
				heating = PipingSystem.Create(doc, system("Hydronic Supply 1").GetTypeId(), "Heating Supply 1");
				heating.get_Parameter(BuiltInParameter.RBS_PIPE_FLUID_TEMPERATURE_PARAM).Set(UnitUtils.ConvertToInternalUnits(55, DisplayUnitType.DUT_CELSIUS));
				t.Commit();
			}
			List<PipeSystem> supplies = new List<PipeSystem> { new PipeSystem { SystemName = "Heating Supply 1 / 55", System = heating }, new PipeSystem { SystemName = "Hydronic Supply 1 / 14", System = system("Hydronic Supply 1") } };
			List<PipeSystem> returns = new List<PipeSystem> { new PipeSystem { SystemName = "Hydronic Return 1 / 17", System = system("Hydronic Return 1") } };

			using (CSystemsDialog dialog = new CSystemsDialog("2", new List<AirSystem>(), supplies, returns, supplies, returns))
			{
				int step = 0;
				Action<string, string> choose = (name, text) => { ComboBox c = find<ComboBox>(dialog, name); c.SelectedIndex = c.FindStringExact(text); };
				Timer timer = new Timer { Interval = 100 };
				timer.Tick += (s, e) =>
				{
					Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
					if (box != null) { m_messages.Add((string)MessageText.GetValue(box)); box.Close(); return; }
					if (++step == 1)
					{
						// cooling 14 / 17 °C, heating 55 / 17 °C: the temperatures hold, the return is the same system
						choose("m_comboSupplyCooling", "Hydronic Supply 1 / 14");
						choose("m_comboSupplyHeating", "Heating Supply 1 / 55");
					}
					else if (step == 2)
					{
						choose("m_comboReturnCooling", "Undefined");
						choose("m_comboReturnHeating", "Undefined");
					}
					else { timer.Stop(); find<Button>(dialog, "m_buttonCancel").PerformClick(); return; }
					dialog.BeginInvoke((Action)(() => find<Button>(dialog, "m_buttonOK").PerformClick()));
				};
				timer.Start();
				dialog.ShowDialog();
				timer.Stop();
				Assert.Equal(new[] { "Selected cooling and heating system are the same." }, m_messages);
				Assert.Equal(new[] { "Hydronic Supply 1 / 14", "Undefined", "Heating Supply 1 / 55", "Undefined" },
					new[] { dialog.m_selSupplyCoolingSystem, dialog.m_selReturnCoolingSystem, dialog.m_selSupplyHeatingSystem, dialog.m_selReturnHeatingSystem });
				Assert.Equal(DialogResult.OK, dialog.DialogResult);
			}
		}
	}
}
