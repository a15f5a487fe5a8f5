using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitCommonUtils;
using Welvidor.RevitQpdUtils.Attributes;
using Xunit;
using RevitApp = Autodesk.Revit.ApplicationServices.Application;

namespace Welvidor.Tests
{
	/// <summary>
	/// Job 14, family from product data: the chain through CPluginFamilyCreator.createFamily (static and parametric), the
	/// product family of a part class, and the family creator's handling of a family already in the project.
	/// </summary>
	[Collection("template database")] // TemplateXMLDB reads its one resource reader once: not from two threads
	public class FamilyCreationTests
	{
		private static readonly string Dir = Path.GetDirectoryName(typeof(FamilyCreationTests).Assembly.Location);

		/// <summary>The CreateFamily XML the add-ins write for a product of the catalogue.</summary>
		private static Stream createFamilyXml(string partClass, string productId, string qpdFile, string qModelParams)
		{
			Stream xml = new MemoryStream();
			using (CXmlParser parser = new CXmlParser())
			{
				parser.createXmlFile("CreateFamily");
				parser.insertStringValue("QPDClass/Name", partClass);
				parser.insertStringValue("ProductID", productId);
				parser.insertStringValue("QPD/Filename", Path.Combine(Dir, "QpdCatalogue", qpdFile));
				parser.insertStringValue("DDQ/Filename", Path.Combine(Dir, "MagiQpd.ddq"));
				parser.insertStringValue("TemplateFolder", Path.Combine(Dir, "FamilyTemplates"));
				parser.insertStringValue("Application/Name", "Tests");
				if (qModelParams != null) parser.insertStringValue("QModelParams", qModelParams);
				parser.saveXmlStream(xml);
			}
			return xml;
		}

		private static FamilySymbol createFamily(RevitApp app, Document project, string productId, string partClass = "FAM_DUSR", string qpdFile = "dusr_pelletix_dsr.qpd", string qModelParams = null)
		{
			using (CPluginFamilyCreator creator = new CPluginFamilyCreator(app, project, createFamilyXml(partClass, productId, qpdFile, qModelParams)))
			{
				return creator.createFamily();
			}
		}

		private static string mm(double feet) => Math.Round(feet * 304.8).ToString(CultureInfo.InvariantCulture);
		private static string vec(XYZ v) => Math.Round(v.X, 3) + "," + Math.Round(v.Y, 3) + "," + Math.Round(v.Z, 3);

		/// <summary>The connectors of an instance of the type (placed at 1000,2000,0 mm) relative to its place: "x,y,z dir size" in mm.</summary>
		private static string[] placedConnectors(Document project, FamilySymbol symbol)
		{
			XYZ at = new XYZ(1000 / 304.8, 2000 / 304.8, 0);
			FamilyInstance instance;
			using (Transaction t = new Transaction(project, "place"))
			{
				t.Start();
				symbol.Activate();
				instance = project.Create.NewFamilyInstance(at, symbol, StructuralType.NonStructural);
				t.Commit();
			}
			return instance.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Select(c => mm(c.Origin.X - at.X) + "," + mm(c.Origin.Y - at.Y) + "," + mm(c.Origin.Z)
				+ " " + vec(c.CoordinateSystem.BasisZ) + (c.Domain == Domain.DomainElectrical ? "" : c.Shape == ConnectorProfileType.Round ? " D" + mm(c.Radius * 2) : " " + mm(c.Width) + "x" + mm(c.Height)))
				.OrderBy(c => c).ToArray();
		}

		/// <summary>The connectors the product data gives the size, in the same form.</summary>
		private static string[] productConnectors(string qpdFile, string productId)
		{
			XElement size = XDocument.Load(Path.Combine(Dir, "QpdCatalogue", qpdFile)).Root.Elements("size").Single(s => (string)s.Attribute("productId") == productId);
			Func<XElement, string, string> v = (c, a) => (string)c.Attribute(a);
			Func<string, double[]> nums = t => t.Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
			return size.Elements("connector").Select(c => v(c, "pos") + " " + vec(new XYZ(nums(v(c, "dir"))[0], nums(v(c, "dir"))[1], nums(v(c, "dir"))[2]))
				+ (v(c, "d") != null ? " D" + v(c, "d") : v(c, "w") != null ? " " + v(c, "w") + "x" + v(c, "h") : "")).OrderBy(c => c).ToArray();
		}

		[Theory]
		[InlineData("DSR-125", "dusr_pelletix_dsr.qpd", "PelleTix_DSR", "DSR", "3-SU-007", "AA-SU-1")]   // static: GM model
		[InlineData("SPV-125", "dusr_mitator_spv.qpd", "Mitator_SPV", "SPV", "3-SU-011", "AA-SU-2")]      // parametric: Q model
		public void ProductBecomesAFamilyInTheProjectWithItsDataAndConnectors(string productId, string qpdFile, string familyName, string familyId, string symbolId, string airArrow)
		{
			RevitApp app = new RevitApp();
			Document project = RevitHost.DemoProject.create(app);
			FamilySymbol symbol = createFamily(app, project, productId, "FAM_DUSR", qpdFile);

			Assert.NotNull(symbol);
			Assert.Equal(productId, symbol.Name);
			Assert.Equal(familyName, symbol.Family.Name);
			Assert.Equal((int)BuiltInCategory.OST_DuctTerminal, symbol.Family.FamilyCategory.Id.IntegerValue);
			Assert.Equal(productId, symbol.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).AsString());
			CMagiProductData data = new CMagiProductData(symbol);
			Assert.Equal(familyId, data.productFamilyId);
			Assert.Equal(airArrow, data.additionalSymbolId);
			Assert.Equal(File.ReadAllBytes(Path.Combine(Dir, "QpdCatalogue", qpdFile)), new CQbDataConverter(data.qpdHex).bytes);
			// the 2D symbol and the air arrows are families nested in it
			Document family = project.EditFamily(symbol.Family);
			string[] nested = new FilteredElementCollector(family).OfClass(typeof(Family)).Select(f => f.Name).ToArray();
			Assert.Contains(symbolId, nested);
			Assert.Contains(airArrow, nested);

			Assert.Equal(productConnectors(qpdFile, productId), placedConnectors(project, symbol));
		}

		/// <summary>Connectors made by other means: on a cube (electrical), the template's holders (radiator), a block (plugin AHU), ducts and pipes.</summary>
		[Theory]
		[InlineData("FAM_LGHT", "DL-18", "lght_acme_dl.qpd")]
		[InlineData("FAM_RADI", "RAD-22-500-1000", "radi_acme_rad.qpd")]
		[InlineData("FAM_AHUB", "BLK-1", "ahub_acme_blk.qpd")]
		[InlineData("FAM_CHBM", "CB-1200", "chbm_pelletix_cb.qpd")]
		public void ConnectorsArePlacedAsTheProductDataSays(string partClass, string productId, string qpdFile)
		{
			RevitApp app = new RevitApp();
			Document project = RevitHost.DemoProject.create(app);
			FamilySymbol symbol = createFamily(app, project, productId, partClass, qpdFile);

			Assert.Equal(productConnectors(qpdFile, productId), placedConnectors(project, symbol));
		}

		/// <summary>
		/// Pipe connectors of sewer families: a sewer point's (floor drain, inspection chamber) are sanitary with a fixture unit each,
		/// a sewer component's and a manifold's global.
		/// </summary>
		[Theory]
		[InlineData("FAM_OUWE", "MH-1000", "ouwe_caldalix_mh.qpd", PipeSystemType.Sanitary, 1)]
		[InlineData("FAM_SECO", "GT-2", "seco_caldalix_gt.qpd", PipeSystemType.Global, 0)]
		[InlineData("FAM_MANI", "MF-4", "mani_acme_mf.qpd", PipeSystemType.Global, 0)]
		public void SewerConnectorsHaveTheirSystemTypeAndParameters(string partClass, string productId, string qpdFile, PipeSystemType systemType, double fixtureUnits)
		{
			RevitApp app = new RevitApp();
			Document project = RevitHost.DemoProject.create(app);
			FamilySymbol symbol = createFamily(app, project, productId, partClass, qpdFile);

			ConnectorElement[] connectors = new FilteredElementCollector(project.EditFamily(symbol.Family)).OfClass(typeof(ConnectorElement)).Cast<ConnectorElement>().ToArray();
			Assert.NotEmpty(connectors);
			Assert.All(connectors, c => Assert.Equal(systemType, c.PipeSystemType));
			Assert.All(connectors, c => Assert.Equal(fixtureUnits, c.get_Parameter(BuiltInParameter.RBS_PIPE_FIXTURE_UNITS_PARAM).AsDouble()));
			Assert.Empty(app.Journal);
		}

		/// <summary>QModelParams of the CreateFamily XML override the catalogue's values of the parametric model (SPV-125: D=125, L=60).</summary>
		[Fact]
		public void QModelParamsShapeTheFamily()
		{
			RevitApp app = new RevitApp();
			Document project = RevitHost.DemoProject.create(app);
			FamilySymbol symbol = createFamily(app, project, "SPV-125", "FAM_DUSR", "dusr_mitator_spv.qpd", "D=150;L=75");

			Assert.Equal(new[] { "0,0,75 0,0,1 D150" }, placedConnectors(project, symbol));
			Assert.Equal(new[] { "150", "75" }, new[] { "D", "L" }.Select(n => mm(symbol.LookupParameter(n).AsDouble())));
		}

		/// <summary>A second size of a product becomes a second type of its family, with its own connector sizes and places.</summary>
		[Theory]
		[InlineData("FAM_DUSR", "dusr_pelletix_dsr.qpd", "DSR-100", "DSR-160")]   // static: the family is edited and gets a type
		[InlineData("FAM_DUFL", "dufl_mitator_ird.qpd", "IRD-125", "IRD-200")]    // parametric: the first type is duplicated (IRD-200 is longer)
		public void NextSizeIsANewTypeOfTheFamily(string partClass, string qpdFile, string firstSize, string nextSize)
		{
			RevitApp app = new RevitApp();
			Document project = RevitHost.DemoProject.create(app);
			FamilySymbol first = createFamily(app, project, firstSize, partClass, qpdFile);
			FamilySymbol next = createFamily(app, project, nextSize, partClass, qpdFile);

			Assert.Equal(first.Family.Id, next.Family.Id);
			Assert.Equal(new[] { firstSize, nextSize }, first.Family.Symbols().Select(s => s.Name).OrderBy(n => n));
			Assert.Equal(productConnectors(qpdFile, nextSize), placedConnectors(project, next));
			Assert.Equal(productConnectors(qpdFile, firstSize), placedConnectors(project, first));
		}

		[Fact]
		public unsafe void SupplyTerminalProductGivesAnAirTerminalFamilyWithItsProductData()
		{
			CQbase* qb = CQbase.init((CQbase*)C.clnew((ulong)sizeof(CQbase)));
			try
			{
				Assert.True(QpdUtils.openQb(qb, Path.Combine(Dir, "MagiQpd.ddq"), Path.Combine(Dir, "QpdCatalogue", "dusr_pelletix_dsr.qpd"), false));
				using (CProductFamily family = CProductFamily.createProductFamily(qb, 201, "DSR-125", "", "DSR-125"))
				{
					Assert.True(family.init(qb));
					CAirTerminalFamily terminal = Assert.IsType<CAirTerminalFamily>(family);
					Assert.Equal(BuiltInCategory.OST_DuctTerminal, terminal.builtInCategory);
					Assert.Equal("PelleTix_DSR", terminal.familyName);
					Assert.Equal("DSR-125", terminal.symbolName);
					Assert.Equal("MC_R=62.5", terminal.rfaParams);
					Assert.True(terminal.isStatic && terminal.gmModel != null && terminal.mcs2Dsymbol != null);
					Assert.Equal(125f, terminal.ductSize->diameter);
					Assert.Equal("AA-SU-1", new string(terminal.airArrowSymbol->symbolId));
				}
			}
			finally
			{
				CQbase.end(qb);
				C.cldelete(qb);
			}
		}

		/// <summary>A connector made on a holder instance (the moving method) where the holder family has no end-cap parameter, as a family instance has none.</summary>
		[Fact]
		public void MovingConnectorIsMadeOnAHolderWithoutAnEndCapParameter()
		{
			string holder = Path.Combine(Path.GetTempPath(), "holder-" + Guid.NewGuid().ToString("N") + ".rfa");
			File.WriteAllLines(holder, File.ReadAllLines(Path.Combine(Dir, "FamilyTemplates", "XYZconnectorHolder.rfa")).Where(l => !l.Contains("EXTRUSION_END_CAP")));
			RevitApp app = new RevitApp();
			Document doc = RevitHost.DemoProject.familyDocument(app);
			using (Transaction t = new Transaction(doc, "holder"))
			{
				t.Start();
				Assert.True(doc.LoadFamily(holder, out Family family));
				t.Commit();
			}
			CRevFamilyConnector connector = new CRevFamilyConnector
			{
				revApplication = app, familyDocument = doc, creationMethod = CConnectorCreationMethod.MOVING, mepDiscipline = CMepDiscipline.MEP_DUCT,
				dSystemType = Autodesk.Revit.DB.Mechanical.DuctSystemType.SupplyAir, holderFamilyName = "XYZconnectorHolder", holderSymbolName = "XYZconnectorHolder",
			};
			foreach (string name in new[] { "concLocR", "concLocTheta", "concLocPhi", "concDirTheta", "concDirPhi" })
				connector.holderParamsAdd(name, name, name == "concLocR" ? ParameterType.Length : ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, false);

			Assert.True(connector.create(), string.Join("\n", app.Journal));
			Assert.NotNull(connector.connectorElement);
			File.Delete(holder);
		}

		/// <summary>A product family disposed by a call and again by its using block frees its GM model and 2D symbol once
		/// (a chilled beam its duct size and air arrow too).</summary>
		[Theory]
		[InlineData("ahub_acme_blk.qpd", 221, "BLK-1")]
		[InlineData("chbm_pelletix_cb.qpd", 206, "CB-1200")]
		public unsafe void ProductFamilyDisposedTwiceFreesItsModelsOnce(string qpdFile, int partClassId, string productId)
		{
			CQbase* qb = CQbase.init((CQbase*)C.clnew((ulong)sizeof(CQbase)));
			try
			{
				Assert.True(QpdUtils.openQb(qb, Path.Combine(Dir, "MagiQpd.ddq"), Path.Combine(Dir, "QpdCatalogue", qpdFile), false));
				using (CProductFamily family = CProductFamily.createProductFamily(qb, partClassId, productId, "", productId))
				{
					Assert.True(family.init(qb) && family.gmModel != null && family.mcs2Dsymbol != null);
					family.Dispose();
				}
			}
			finally
			{
				CQbase.end(qb);
				C.cldelete(qb);
			}
		}

		[Fact]
		public void SameProductAgainReusesItsType()
		{
			RevitApp app = new RevitApp();
			Document project = RevitHost.DemoProject.create(app);
			FamilySymbol first = createFamily(app, project, "DSR-125");
			Assert.Equal("PelleTix_DSR", first.Family.Name);
			Assert.Equal("DSR", new CMagiProductData(first).productFamilyId);

			Assert.Same(first, createFamily(app, project, "DSR-125"));
			Assert.Single(CElementIter.findFamilies(project, "PelleTix_DSR"));
		}

		[Fact]
		public void TypeOfTheSameNameForAnotherProductIsNotReusedAndTheNewOneIsRenamed()
		{
			RevitApp app = new RevitApp();
			Document project = RevitHost.DemoProject.create(app);
			FamilySymbol first = createFamily(app, project, "DSR-125");
			using (Transaction t = new Transaction(project, "another product"))
			{
				t.Start();
				first.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).Set("DSR-125-OLD");
				first.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK).Set("DSR-125-OLD");
				t.Commit();
			}

			FamilySymbol second = createFamily(app, project, "DSR-125");
			Assert.Equal("DSR-125-1", second.Name);
			Assert.Same(first.Family, second.Family);
			Assert.Equal("DSR-125", second.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).AsString());
		}

		/// <summary>A chilled beam's family holds the air arrows of its product data, as an air terminal's does.</summary>
		[Fact]
		public void ChilledBeamFamilyHoldsItsAirArrows()
		{
			RevitApp app = new RevitApp();
			Document project = RevitHost.DemoProject.create(app);
			FamilySymbol symbol = createFamily(app, project, "CB-1200", "FAM_CHBM", "chbm_pelletix_cb.qpd");

			Assert.Contains("AA-CB-1", new FilteredElementCollector(project.EditFamily(symbol.Family)).OfClass(typeof(Family)).Select(f => f.Name));
		}

		/// <summary>A gas device's connector takes the gas in: its flow preset (the piping flow of the instance), its direction in.</summary>
		[Fact]
		public void GasDeviceConnectorTakesItsPresetFlowIn()
		{
			RevitApp app = new RevitApp();
			Document project = RevitHost.DemoProject.create(app);
			FamilySymbol symbol = createFamily(app, project, "GB-24", "FAM_GADV", "gadv_acme_gb.qpd");

			ConnectorElement connector = Assert.Single(new FilteredElementCollector(project.EditFamily(symbol.Family)).OfClass(typeof(ConnectorElement)).Cast<ConnectorElement>());
			Assert.Equal(PipeSystemType.Igas, connector.PipeSystemType);
			Assert.Equal(1, connector.get_Parameter(BuiltInParameter.RBS_PIPE_FLOW_CONFIGURATION_PARAM).AsInteger());   // preset
			Assert.Equal(FlowDirectionType.In, connector.Direction);
		}

		/// <summary>A sprinkler type gets the K-factor, temperature rating and response time of its product data (SPK-K80-68).</summary>
		[Fact]
		public unsafe void SprinklerTypeGetsItsKFactorAndTemperatureRating()
		{
			RevitApp app = new RevitApp();
			Document doc = RevitHost.DemoProject.familyDocument(app);
			doc.OwnerFamily.Name = "SPK";
			doc.OwnerFamily.FamilyCategory = Category.GetCategory(doc, BuiltInCategory.OST_Sprinklers);
			new WelvidorRevitAPI151.CRevFamilyParam(doc, Welvidor.RevitAPI.Utils.CSharedParamId.response_time);
			BuiltInParameter kFactor = (BuiltInParameter)(-1140264), temperature = BuiltInParameter.RBS_FP_SPRINKLER_TEMPERATURE_RATING_PARAM;
			using (Transaction t = new Transaction(doc, "type"))
			{
				t.Start();
				doc.FamilyManager.addBuiltIn(kFactor, ParameterType.Number, false);
				doc.FamilyManager.addBuiltIn(temperature, ParameterType.PipingTemperature, false);
				doc.FamilyManager.NewType("SPK-K80-68");
				t.Commit();
			}
			Document project = app.NewProjectDocument("Project");
			FamilySymbol symbol = doc.LoadFamily(project).Symbols().Single();

			CQbase* qb = CQbase.init((CQbase*)C.clnew((ulong)sizeof(CQbase)));
			try
			{
				Assert.True(QpdUtils.openQb(qb, Path.Combine(Dir, "MagiQpd.ddq"), Path.Combine(Dir, "QpdCatalogue", "spri_acme_spk.qpd"), false));
				using (CProductFamily family = CProductFamily.createProductFamily(qb, QpdUtils.partClassNameToId("FAM_SPRI"), "SPK-K80-68", "", "SPK-K80-68"))
				using (Transaction t = new Transaction(project, "type"))
				{
					Assert.True(family.init(qb));
					t.Start();
					Assert.True(family.setSymbolParameters(symbol));
					t.Commit();
				}
			}
			finally
			{
				CQbase.end(qb);
				C.cldelete(qb);
			}
			Assert.Equal(80, symbol.get_Parameter(kFactor).AsDouble());
			Assert.Equal(68 + 273.15, symbol.get_Parameter(temperature).AsDouble(), 6);   // °C in internal units
			Assert.Equal("Standard", symbol.LookupParameter("magi_response_time").AsString());
		}
	}
}
