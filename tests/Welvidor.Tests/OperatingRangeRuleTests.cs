using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Welvidor.RevitCommonUtils;
using Welvidor.SymbolUtils;
using Xunit;
using RevitApp = Autodesk.Revit.ApplicationServices.Application;

namespace Welvidor.Tests
{
	/// <summary>
	/// CFamilyBuilder.add2DSymbol: it nests the operating range (CFamilyCreator.placeOprTo3DRFA) for part classes 501-654 only,
	/// and a product's 2D file of a generic annotation family as an annotation symbol whose sizes follow the family's.
	/// </summary>
	public unsafe class OperatingRangeRuleTests
	{
		private class RangeProduct : CProductFamily
		{
			private readonly CQbase* m_qbase;
			public RangeProduct(int partClassId, CQbase* qb, string twoDFilename = "")
				: base(partClassId, CQbase.rfaCategory(qb), "DL-18", "", "DL", "DL-18", twoDFilename, null, 100) { m_qbase = qb; }
			public override short oprType => CQbase.oprType(m_qbase);
			public override CFloatArray* oprRadius_mm => CQbase.oprRadius_mm(m_qbase);
			public override CFloatArray* oprAngle_deg => CQbase.oprAngle_deg(m_qbase);
		}

		private class Builder : CFamilyBuilder
		{
			public Builder(Document familyDoc, string templateFolder, CProductFamily product)
				: base(familyDoc.Application, null, null, templateFolder, product) { m_familyDocument = familyDoc; }
			public override bool addType() => true;
			protected override bool runPostHandlings() => true;
		}

		private static CQbase* open(string dir)
		{
			CQbase* qb = CQbase.init((CQbase*)Module1.malloc((ulong)sizeof(CQbase)));
			fixed (char* ddq = Path.Combine(dir, "MagiQpd.ddq"), qpd = Path.Combine(dir, "QpdCatalogue", "lght_acme_dl.qpd"))
				Assert.True(CQbase.open(qb, ddq, qpd));
			return qb;
		}

		private static FamilyParameter addLength(Document doc, string name)
		{
			using (Transaction t = new Transaction(doc, "L2D"))
			{
				t.Start();
				FamilyParameter p = doc.FamilyManager.AddParameter(name, BuiltInParameterGroup.PG_GEOMETRY, ParameterType.Length, false);
				t.Commit();
				return p;
			}
		}

		[Fact]
		public void TwoDFileOfAnAnnotationFamilyIsPlacedAsAnAnnotationSymbol()
		{
			string dir = Path.GetDirectoryName(new Uri(typeof(CFamilyCreator).Assembly.CodeBase).LocalPath);
			string templates = Path.Combine(dir, "FamilyTemplates"), twoD = Path.Combine(Path.GetTempPath(), "TwoD_" + Guid.NewGuid() + ".rfa");
			RevitApp app = new RevitApp();
			Document symbol = app.NewFamilyDocument(Path.Combine(templates, "AnnotTemplate.rfa"));
			addLength(symbol, "L2D");
			symbol.SaveAs(twoD);
			Document family = app.NewFamilyDocument(Path.Combine(templates, "Metric Generic Model.rfa"));
			FamilyParameter length = addLength(family, "L2D");
			// a refusal would show a message box: closed here, so that the test fails instead of waiting
			Timer close = new Timer { Interval = 200 };
			close.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Close(); };
			close.Start();
			try
			{
				Assert.True(new Builder(family, templates, new RangeProduct(502, open(dir), twoD)).add2DSymbol());
			}
			finally
			{
				close.Stop();
				File.Delete(twoD);
			}

			AnnotationSymbol placed = new FilteredElementCollector(family).OfClass(typeof(AnnotationSymbol)).Cast<AnnotationSymbol>().Single();
			Assert.IsType<AnnotationSymbolType>(placed.Symbol);
			using (Transaction t = new Transaction(family, "resize"))
			{
				t.Start();
				family.FamilyManager.Set(length, 300 / 304.8);
				t.Commit();
			}
			Assert.Equal(300 / 304.8, placed.Symbol.LookupParameter("L2D").AsDouble(), 9);
		}

		[Theory]
		[InlineData(502, 1)]
		[InlineData(310, 0)]
		public void OperatingRangeIsPlacedForPartClasses501To654Only(int partClassId, int ranges)
		{
			string dir = Path.GetDirectoryName(new Uri(typeof(CFamilyCreator).Assembly.CodeBase).LocalPath);
			string templates = Path.Combine(dir, "FamilyTemplates");
			CQbase* qb = open(dir);
			Document family = new RevitApp().NewFamilyDocument(Path.Combine(templates, "Metric Generic Model.rfa"));

			Assert.True(new Builder(family, templates, new RangeProduct(partClassId, qb)).add2DSymbol());
			Assert.Equal(ranges, new FilteredElementCollector(family).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
				.Count(i => i.Symbol.Family.Name == "operating_range_all_gen"));
		}
	}
}
