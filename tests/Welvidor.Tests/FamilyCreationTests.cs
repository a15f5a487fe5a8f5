using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitCommonUtils;
using Welvidor.RevitQpdUtils.Attributes;
using Xunit;
using RevitApp = Autodesk.Revit.ApplicationServices.Application;

namespace Welvidor.Tests
{
	/// <summary>
	/// The product family of a part class, and the family creator's handling of a family already in the project.
	/// </summary>
	[Collection("template database")] // TemplateXMLDB reads its one resource reader once: not from two threads
	public class FamilyCreationTests
	{
		private static readonly string Dir = Path.GetDirectoryName(typeof(FamilyCreationTests).Assembly.Location);

		/// <summary>The CreateFamily XML the add-ins write for a product of the catalogue.</summary>
		private static Stream createFamilyXml(string partClass, string productId, string qpdFile)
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
				parser.saveXmlStream(xml);
			}
			return xml;
		}

		private static FamilySymbol createFamily(RevitApp app, Document project, string productId)
		{
			using (CPluginFamilyCreator creator = new CPluginFamilyCreator(app, project, createFamilyXml("FAM_DUSR", productId, "dusr_pelletix_dsr.qpd")))
			{
				return creator.createFamily();
			}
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
	}
}
