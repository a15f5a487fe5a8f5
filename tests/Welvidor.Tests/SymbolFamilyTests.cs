using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Welvidor.RevitCommonUtils;
using Welvidor.SymbolUtils;
using Welvidor.SymbolUtils.Creation;
using Welvidor.SymbolUtils.Geometry;
using Welvidor.SymbolUtils.Utility;
using Xunit;
using RevitApp = Autodesk.Revit.ApplicationServices.Application;

namespace Welvidor.Tests
{
	/// <summary>The 2D parts of product families (004 CFamilyCreator, SymbolUtils) from the stand-in catalogue's product data.</summary>
	public unsafe class SymbolFamilyTests
	{
		private const double MM = 1 / 304.8;
		private static readonly string s_dir = Path.GetDirectoryName(new Uri(typeof(CFamilyCreator).Assembly.CodeBase).LocalPath);
		private static readonly string s_templates = Path.Combine(s_dir, "FamilyTemplates");

		private static CQbase* open(string qpdFile)
		{
			CQbase* qb = CQbase.init((CQbase*)Module1.malloc((ulong)sizeof(CQbase)));
			fixed (char* ddq = Path.Combine(s_dir, "MagiQpd.ddq"), qpd = Path.Combine(s_dir, "QpdCatalogue", qpdFile))
				Assert.True(CQbase.open(qb, ddq, qpd));
			return qb;
		}

		private static T[] all<T>(Document doc) where T : Element => new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().ToArray();

		private static Document familyDocument(RevitApp app) => app.NewFamilyDocument(Path.Combine(s_templates, "Metric Generic Model.rfa"));

		/// <summary>The symbol nested in a new 3D family: the 3D family, the instance placed in it and the symbol's own document.</summary>
		private static Document nestedSymbol(RevitApp app, string qpdFile, out FamilyInstance placed)
		{
			CQbase* qb = open(qpdFile);
			Document family = familyDocument(app);
			Assert.True(CFamilyCreator.placeSymbolTo3DRFA(family, CQbase.partClassId(qb), CQbase.symbol2D(qb), CQbase.gmModel(qb), s_templates, 0.0, 0.0));
			placed = all<FamilyInstance>(family).Single();
			// the symbol is drawn in a generic model nested on the host sketch plane of the static 2D template
			FamilyInstance inner = all<FamilyInstance>(family.EditFamily(placed.Symbol.Family)).Single();
			Assert.Equal(placed.Symbol.Family.Name + "_0", inner.Symbol.Family.Name);
			Assert.IsType<SketchPlane>(inner.Host);
			return inner.Document.EditFamily(inner.Symbol.Family);
		}

		[Fact]
		public void SymbolOfAProductBecomesA2DFamilyNestedInTheFamily()
		{
			RevitApp app = new RevitApp();
			Document symbol = nestedSymbol(app, "dusr_pelletix_dsr.qpd", out FamilyInstance placed);
			Assert.Equal("3-SU-007", placed.Symbol.Family.Name);
			Assert.Equal(81 * MM, ((LocationPoint)placed.Location).Point.Z, 9);   // on top of the GM model
			Curve[] lines = all<ModelCurve>(symbol).Select(c => c.GeometryCurve).ToArray();
			Assert.Equal(6, lines.Length);
			Assert.Contains(lines, c => c.GetEndPoint(0).IsAlmostEqualTo(new XYZ(-150 * MM, 150 * MM, 0), 1e-9) && c.GetEndPoint(1).IsAlmostEqualTo(new XYZ(150 * MM, -150 * MM, 0), 1e-9));
			TextNote text = all<TextNote>(symbol).Single();
			Assert.Equal("SU", text.Text);
			Assert.Equal(0.9 * 75 * MM, text.TextNoteType.get_Parameter(BuiltInParameter.TEXT_SIZE).AsDouble(), 9);

			Arc circle = (Arc)all<ModelCurve>(nestedSymbol(app, "fan_acme_df.qpd", out placed)).Single().GeometryCurve;
			Assert.Equal(120 * MM, circle.Radius, 9);
		}

		[Theory]
		[InlineData(0, TextAlignFlags.TEF_ALIGN_LEFT, TextAlignFlags.TEF_ALIGN_MIDDLE)]
		[InlineData(6, TextAlignFlags.TEF_ALIGN_CENTER, TextAlignFlags.TEF_ALIGN_MIDDLE)]
		[InlineData(9, TextAlignFlags.TEF_ALIGN_RIGHT, TextAlignFlags.TEF_ALIGN_BOTTOM)]
		[InlineData(18, TextAlignFlags.TEF_ALIGN_CENTER, TextAlignFlags.TEF_ALIGN_TOP)]
		[InlineData(32, TextAlignFlags.TEF_ALIGN_RIGHT, TextAlignFlags.TEF_ALIGN_BOTTOM)]
		public void TextAlignmentCodeGivesHorizontalAndVerticalAlignment(short code, TextAlignFlags horizontal, TextAlignFlags vertical)
		{
			CText2D texts = new CText2D();
			CTextAttribute2D attributes = new CTextAttribute2D();
			Assert.True(texts.newTextNote("T", 2.5, XYZ.Zero, XYZ.BasisX, XYZ.BasisY, code));
			Assert.True(attributes.newTextAttribute("T", "Tag", 2.5, XYZ.Zero, XYZ.BasisX, XYZ.BasisY, code));
			Assert.Equal(horizontal, texts.textNoteDataList[0].textAlign);
			Assert.Equal(horizontal, attributes.textAttributeList[0].hAlign);
			Assert.Equal(vertical, attributes.textAttributeList[0].vAlign);
		}

		[Fact]
		public void LabelsAreRenamedToTheTagsAndTheUnusedOnesRemoved()
		{
			Document labels = new CCreate2D(new RevitApp(), s_templates).newSymbolWithLabels2D();
			CTextAttribute2D attributes = new CTextAttribute2D();
			attributes.newTextAttribute("DSR-125", "Product", 2.5, new XYZ(0, 5, 0), XYZ.BasisX, XYZ.BasisY, 2);
			attributes.newTextAttribute("18.4 l/s", "Flow", 2.5, new XYZ(0, -5, 0), XYZ.BasisX, XYZ.BasisY, 0);
			Assert.True(new CAnnotation2D(labels, false, 1).createLabels(attributes.textAttributeList));

			FamilyManager fm = labels.FamilyManager;
			Assert.Equal("DSR-125", fm.CurrentType.AsString(fm.get_Parameter("Product")));
			Assert.Equal("18.4 l/s", fm.CurrentType.AsString(fm.get_Parameter("Flow")));
			Assert.Equal(new[] { "Flow", "Product" }, fm.GetParameters().Select(p => p.Definition.Name).OrderBy(n => n));
			TextElement product = all<TextElement>(labels).Single(t => t.Text == "Product");
			Assert.True(product.Coord.IsAlmostEqualTo(attributes.textAttributeList[0].origin));
			Assert.Equal((int)TextAlignFlags.TEF_ALIGN_CENTER, product.get_Parameter(BuiltInParameter.TEXT_ALIGN_HORZ).AsInteger());
		}

		[Fact]
		public void OperatingRangeIsNestedWithItsRadiiAndAngles()
		{
			CQbase* qb = open("lght_acme_dl.qpd");
			Document family = familyDocument(new RevitApp());
			Assert.True(CFamilyCreator.placeOprTo3DRFA(family, Path.Combine(s_dir, "Design", "operating_range_all_gen.rfa"), CQbase.oprType(qb),
				CQbase.oprRadius_mm(qb), CQbase.oprAngle_deg(qb), CQbase.hostType(qb), BuiltInCategory.OST_LightingFixtures));
			FamilyInstance range = all<FamilyInstance>(family).Single();
			Assert.Equal("operating_range_all_gen", range.Symbol.Family.Name);
			Assert.Equal((int)BuiltInCategory.OST_LightingFixtures, range.Symbol.Family.FamilyCategory.Id.IntegerValue);
			Assert.Equal(1, range.LookupParameter("OprType").AsInteger());
			Assert.Equal(2500 * MM, range.LookupParameter("R2").AsDouble(), 9);
			Assert.Equal(2 * Math.PI, range.LookupParameter("A2").AsDouble(), 6);
		}

		[Fact]
		public void AirArrowsAreDetailItemsPlacedInEachDirection()
		{
			CQbase* qb = open("dusr_pelletix_dsr.qpd");
			Document family = familyDocument(new RevitApp());
			Assert.True(CFamilyCreator.placeAirArrowsTo3DRFA(family, CQbase.airArrowSymbol(qb), s_templates, new double[] { 0, 90, 180, 270 }));
			FamilyInstance[] arrows = all<FamilyInstance>(family);
			Assert.Equal(new[] { 0.0, 90, 180, 270 }, arrows.Select(a => Math.Round(((LocationPoint)a.Location).Rotation * 180 / Math.PI)));
			Document arrow = family.EditFamily(arrows[0].Symbol.Family);
			Assert.Equal((int)BuiltInCategory.OST_DetailComponents, arrow.OwnerFamily.FamilyCategory.Id.IntegerValue);
			// drawn 2 ft out from the terminal's centre
			Assert.Contains(all<DetailLine>(arrow), l => l.GeometryCurve.GetEndPoint(0).IsAlmostEqualTo(new XYZ(2 - 200 * MM, 0, 0), 1e-9));
		}

		[Fact]
		public void ArcEndingPastAFullTurnKeepsItsSweep()
		{
			CBase2D base2D = new CBase2D();
			Assert.True(base2D.newArc(XYZ.Zero, 100, 1, 2 * Math.PI + 0.1, XYZ.BasisX, XYZ.BasisY));
			Assert.Equal(100 * MM * (2 * Math.PI - 0.9), base2D.curves.Cast<Curve>().Single().Length, 9);
		}

		[Fact]
		public void ObtuseTriangleIsNotAcute()
		{
			Assert.False(new CTriangle().isAcuteTriangle(XYZ.Zero, new XYZ(4, 0, 0), new XYZ(-1, 1, 0)));
			Assert.True(new CTriangle().isAcuteTriangle(XYZ.Zero, new XYZ(4, 0, 0), new XYZ(2, 3, 0)));
		}

		[Fact]
		public void StaticSymbolTakesTheIdOfAFullSymbolName()
		{
			CCreate2D create2D = new CCreate2D(new RevitApp(), s_templates);
			Document symbol = create2D.newStatic2D(create2D.newGeneric2D(), "3-SU-007;existing_installation;basic;Symbol_3/6,7");
			FamilySymbol type = all<FamilyInstance>(symbol).Single().Symbol;
			Assert.Equal(new[] { "3-SU-007_0", "3-SU-007_0" }, new[] { type.Family.Name, type.Name });
			Assert.Equal("3-SU-007", new CStatic2D(symbol).setSymbolName("3-SU-007;existing_installation;basic;Symbol_3/6,7").OwnerFamily.Name);
		}

		[Fact]
		public void LabelIsTurnedToItsBaseDirection()
		{
			Document labels = new CCreate2D(new RevitApp(), s_templates).newSymbolWithLabels2D();
			CTextAttribute2D attributes = new CTextAttribute2D();
			attributes.newTextAttribute("DSR-125", "Product", 2.5, XYZ.Zero, XYZ.BasisY.Negate(), XYZ.BasisX, 0);
			Assert.True(new CAnnotation2D(labels, false, 1).createLabels(attributes.textAttributeList));
			Assert.True(all<TextElement>(labels).Single(t => t.Text == "Product").BaseDirection.IsAlmostEqualTo(XYZ.BasisY.Negate()));
		}
	}
}
