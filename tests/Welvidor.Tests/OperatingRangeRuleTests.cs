using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Welvidor.RevitCommonUtils;
using Welvidor.SymbolUtils;
using Xunit;
using RevitApp = Autodesk.Revit.ApplicationServices.Application;

namespace Welvidor.Tests
{
	/// <summary>
	/// CFamilyBuilder.add2DSymbol nests the operating range (CFamilyCreator.placeOprTo3DRFA) for part classes 501-654 only.
	/// Out of the test build (see the test project) until CFamilyBuilder and CProductFamily are in the build.
	/// </summary>
	public unsafe class OperatingRangeRuleTests
	{
		private class RangeProduct : CProductFamily
		{
			private readonly CQbase* m_qbase;
			public RangeProduct(int partClassId, CQbase* qb)
				: base(partClassId, CQbase.rfaCategory(qb), "DL-18", "", "DL", "DL-18", "", null, 100) { m_qbase = qb; }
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

		[Theory]
		[InlineData(502, 1)]
		[InlineData(310, 0)]
		public void OperatingRangeIsPlacedForPartClasses501To654Only(int partClassId, int ranges)
		{
			string dir = Path.GetDirectoryName(new Uri(typeof(CFamilyCreator).Assembly.CodeBase).LocalPath);
			string templates = Path.Combine(dir, "FamilyTemplates");
			CQbase* qb = CQbase.init((CQbase*)Module1.malloc((ulong)sizeof(CQbase)));
			fixed (char* ddq = Path.Combine(dir, "MagiQpd.ddq"), qpd = Path.Combine(dir, "QpdCatalogue", "lght_acme_dl.qpd"))
				Assert.True(CQbase.open(qb, ddq, qpd));
			Document family = new RevitApp().NewFamilyDocument(Path.Combine(templates, "Metric Generic Model.rfa"));

			Assert.True(new Builder(family, templates, new RangeProduct(partClassId, qb)).add2DSymbol());
			Assert.Equal(ranges, new FilteredElementCollector(family).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
				.Count(i => i.Symbol.Family.Name == "operating_range_all_gen"));
		}
	}
}
