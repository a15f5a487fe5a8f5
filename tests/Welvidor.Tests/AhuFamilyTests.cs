using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using Welvidor.RevitAPI.Document;
using Welvidor.RevitAPI.Utils;
using Welvidor.RevitCommonUtils;
using Xunit;
using RevitApp = Autodesk.Revit.ApplicationServices.Application;

namespace Welvidor.Tests
{
	/// <summary>
	/// Job 15, AHU families: each block of an AHU XML (ahu_unit.xml, as CAhuFamilyCreator.createUnitXmlFile writes it: two
	/// blocks of the catalogue's AHU products) becomes a family; the systems dialog chooses the AHU's mechanical systems.
	/// </summary>
	[Collection("template database")]
	public class AhuFamilyTests
	{
		private static readonly string Dir = Path.GetDirectoryName(typeof(AhuFamilyTests).Assembly.Location);

		private static List<FamilySymbol> createFamilies(RevitApp app, Document project)
		{
			using (CAhuFamilyCreator creator = new CAhuFamilyCreator(app, project, Path.Combine(Dir, "FamilyTemplates"), Path.Combine(Dir, "ahu_unit.xml")))
			{
				return creator.CreateFamilies();
			}
		}

		private static FamilyInstance place(Document project, FamilySymbol symbol)
		{
			using (Transaction t = new Transaction(project, "place"))
			{
				t.Start();
				symbol.Activate();
				FamilyInstance instance = project.Create.NewFamilyInstance(new XYZ(10, 0, 0), symbol, StructuralType.NonStructural);
				t.Commit();
				return instance;
			}
		}

		private static string mm(double feet) => Math.Round(feet * 304.8).ToString();

		[Fact]
		public void EachBlockBecomesAFamilyWithItsConnectorsAndProperties()
		{
			RevitApp app = new RevitApp();
			Document project = RevitHost.DemoProject.create(app);
			List<FamilySymbol> families = createFamilies(app, project);

			Assert.Equal(new[] { "BLK-1_01-01", "BLK-1_01-02" }, families.Select(s => s.Family.Name));
			FamilySymbol unit = families[0];
			Assert.Equal("Rotary", unit.LookupParameter("Heat exchanger type").AsString());
			Assert.Equal("400x300 mm", unit.LookupParameter("Supply Connection size").AsString());
			Assert.Equal(450 / 28.316846592, unit.LookupParameter("Supply Air flow").AsDouble(), 6);   // l/s in ft³/s
			Assert.Equal(180 * 0.3048, unit.LookupParameter("Supply Pressure drop").AsDouble(), 6);
			Assert.Equal("AHU block 2, fans", families[1].LookupParameter("Unit description").AsString());

			// connectors where the XML puts them, of its sizes, by system; each gives its data back from the family
			List<Connector> connectors = place(project, unit).MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();
			Assert.Equal(new[] { "600,200,700 400x300 SupplyAir Out", "-600,200,700 400x300 SupplyAir In", "600,-200,300 400x300 ReturnAir In", "-600,-200,300 400x300 ExhaustAir Out" },
				connectors.Select(c => mm(c.Origin.X - 10) + "," + mm(c.Origin.Y) + "," + mm(c.Origin.Z) + " " + mm(c.Width) + "x" + mm(c.Height) + " " + c.DuctSystemType + " " + c.AssignedFlowDirection));
			string sound = ""; double flow = 0, pressure = 0; int system = 0;
			Assert.True(CAhuFamilyCreator.getConnectorData(connectors[2], ref sound, ref flow, ref pressure, ref system));
			Assert.Equal(new object[] { "66", 0.42, 150.0, 52 }, new object[] { sound, flow, pressure, system });
			Assert.Equal(new[] { "D250", "D250" }, place(project, families[1]).MEPModel.ConnectorManager.Connectors.Cast<Connector>().Select(c => "D" + mm(c.Radius * 2)));

			using (CParameterManager parameters = new CParameterManager(project))
			{
				Assert.True(parameters.parameter(CSharedParamId.ParamsCreated, project.ProjectInformation).bindingExists);
			}
		}

		/// <summary>The dialog offers supply-air systems to the supply and outdoor connectors, return-air ones to extract and
		/// exhaust-air ones to exhaust; OK is refused while supply and outdoor have the same system.</summary>
		[Fact]
		public void SystemsDialogRefusesTheSameSystemTwice()
		{
			RevitApp app = new RevitApp();
			Document project = RevitHost.DemoProject.create(app);
			using (Transaction t = new Transaction(project, "systems"))
			{
				t.Start();
				foreach (string name in new[] { "Supply Air", "Return Air", "Exhaust Air" })
					MechanicalSystem.Create(project, new FilteredElementCollector(project).OfClass(typeof(MechanicalSystemType)).First(s => s.Name == name).Id, name + " 2");
				t.Commit();
			}
			CAhuSystems systems = new CAhuSystems(place(project, createFamilies(app, project)[0]));
			Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { systems.supplyConnectors.Count, systems.outdoorConnectors.Count, systems.extractConnectors.Count, systems.exhaustConnectors.Count });

			bool refused = false;
			using (CAhuSystemDialog dialog = new CAhuSystemDialog("AHU systems", null))
			{
				dialog.init(systems);
				Func<string, ComboBox> combo = name => (ComboBox)dialog.Controls.Find(name, true)[0];
				Assert.Equal(new[] { "Return Air 2", "Undefined" }, combo("m_comboExtract").Items.Cast<string>());   // sorted
				int step = 0;
				Timer timer = new Timer { Interval = 100 };
				timer.Tick += (s, e) =>
				{
					Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != dialog && f.Text == dialog.Text);
					if (box != null) { refused = true; box.Close(); return; }   // the refusal: a message box with the dialog's title
					if (++step == 1)
					{
						combo("m_comboSupply").SelectedItem = "Supply Air 1";
						combo("m_comboOutdoor").SelectedItem = "Supply Air 1";
					}
					else if (step == 2)
					{
						combo("m_comboOutdoor").SelectedItem = "Supply Air 2";
						combo("m_comboExtract").SelectedItem = "Return Air 2";
						combo("m_comboExhaust").SelectedItem = "Exhaust Air 2";
					}
					else { timer.Stop(); dialog.Close(); return; }
					// clicked once this tick is over: the timer does not tick again while its handler runs (the refusal's message box)
					dialog.BeginInvoke((Action)(() => ((Button)dialog.Controls.Find("m_buttonOK", true)[0]).PerformClick()));
				};
				timer.Start();
				Assert.Equal(DialogResult.OK, dialog.ShowDialog());
				timer.Stop();
			}
			Assert.True(refused);
			Assert.Equal(new[] { "Supply Air 1", "Supply Air 2", "Return Air 2", "Exhaust Air 2" },
				new[] { systems.selectedSupplySystem, systems.selectedOutdoorSystem, systems.selectedExtractSystem, systems.selectedExhaustSystem }.Select(m => m.Name));
		}

		/// <summary>Connections without air flow and pressure drop of their own, in a block without supply and extract air
		/// flows: their data is read with no flow.</summary>
		[Fact]
		public void ConnectionWithoutAirFlowInABlockWithoutOneHasNoFlow()
		{
			System.Xml.Linq.XDocument xml = System.Xml.Linq.XDocument.Load(Path.Combine(Dir, "ahu_unit.xml"));
			xml.Descendants("Connection").SelectMany(c => c.Elements("prop")).Where(p => (string)p.Attribute("id") == "AirFlow" || (string)p.Attribute("id") == "PressureDrop")
				.ToList().ForEach(p => p.Remove());
			string path = Path.Combine(Path.GetTempPath(), "ahu_unit_" + Guid.NewGuid().ToString("N") + ".xml");
			xml.Save(path);
			try
			{
				RevitApp app = new RevitApp();
				Document project = RevitHost.DemoProject.create(app);
				List<FamilySymbol> families;
				using (CAhuFamilyCreator creator = new CAhuFamilyCreator(app, project, Path.Combine(Dir, "FamilyTemplates"), path))
				{
					families = creator.CreateFamilies();
				}
				List<Connector> connectors = place(project, families[0]).MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();
				foreach (int i in new[] { 0, 2 })   // supply, extract
				{
					string sound = ""; double flow = -1, pressure = -1; int system = 0;
					Assert.True(CAhuFamilyCreator.getConnectorData(connectors[i], ref sound, ref flow, ref pressure, ref system));
					Assert.Equal(new object[] { 0.0, 0.0, i == 0 ? 51 : 52 }, new object[] { flow, pressure, system });
				}
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
