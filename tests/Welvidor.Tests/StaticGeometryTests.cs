using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Welvidor.RevitCommonUtils;
using Xunit;
using RevitApp = Autodesk.Revit.ApplicationServices.Application;

namespace Welvidor.Tests
{
	/// <summary>
	/// Static family geometry: a GM model's primitives become forms in a family document (GmModelToRfa and the QMD* classes).
	/// </summary>
	public unsafe class StaticGeometryTests
	{
		private static double mm(double feet) => Math.Round(feet * 304.8, 3);

		private static Document build(string gm, out GmModelToRfa conv, out bool ok)
		{
			CReadQmd* reader = CReadQmd.create();
			fixed (char* text = gm) Assert.True(CReadQmd.readText(reader, text));
			return build(CReadQmd.createGmModel(reader), out conv, out ok);
		}

		private static Document build(CGmModel* gm, out GmModelToRfa conv, out bool ok)
		{
			RevitApp app = new RevitApp();
			Document doc = RevitHost.DemoProject.familyDocument(app);
			conv = new GmModelToRfa();
			using (Transaction t = new Transaction(doc, "geometry"))
			{
				t.Start();
				ok = conv.createGeometry(app, doc, gm);
				t.Commit();
			}
			return doc;
		}

		private static T[] forms<T>(Document doc, bool solid) where T : GenericForm =>
			new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().Where(f => f.IsSolid == solid).ToArray();

		private static double radius(Sketch sketch) => mm(((Arc)sketch.Profile[0][0]).Radius);

		[Fact]
		public void CatalogueProductBecomesFormsAndConnectors()
		{
			CQbase* qb = (CQbase*)Module1.malloc((ulong)sizeof(CQbase));
			CQbase.init(qb);
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			fixed (char* ddq = Path.Combine(dir, "MagiQpd.ddq"))
			fixed (char* qpd = Path.Combine(dir, "QpdCatalogue", "dusr_pelletix_dsr.qpd"))
			fixed (char* size = "DSR-125")
				Assert.True(CQbase.open(qb, ddq, qpd) && CQbase.selectProduct(qb, size));

			Document doc = build(CQbase.gmModel(qb), out GmModelToRfa conv, out bool ok);
			Assert.True(ok, conv.errInfo);

			// face4: the 350 x 350 plate, 1 mm thick
			Extrusion plate = forms<Extrusion>(doc, true).Single(e => e.Sketch.Profile[0].Size == 4);
			Assert.Equal(new[] { -0.5, 0.5 }, new[] { mm(plate.StartOffset), mm(plate.EndOffset) });
			// cone: d 185 -> 125 over 30 mm from z = 1, hollowed by a void blend
			Blend cone = forms<Blend>(doc, true).Single();
			Assert.Equal(new[] { 92.5, 62.5, 30, 1 }, new[] { radius(cone.BottomSketch), radius(cone.TopSketch), mm(cone.TopOffset), mm(cone.BottomSketch.SketchPlane.GetPlane().Origin.Z) });
			Assert.Equal(new[] { 91.5, 61.5 }, forms<Blend>(doc, false).Select(v => new[] { radius(v.BottomSketch), radius(v.TopSketch) }).Single());
			// cylinder: d 125, 50 mm high from z = 31, a 1 mm wall
			Extrusion tube = forms<Extrusion>(doc, true).Single(e => e != plate);
			Extrusion bore = forms<Extrusion>(doc, false).Single();
			Assert.Equal(new[] { 62.5, 31, 50, 61.5, 50 }, new[] { radius(tube.Sketch), mm(tube.Sketch.SketchPlane.GetPlane().Origin.Z), mm(tube.EndOffset), radius(bore.Sketch), mm(bore.EndOffset) });
			Assert.Equal(2, new FilteredElementCollector(doc).OfClass(typeof(GeomCombination)).GetElementCount());

			CMagiConnector con = conv.ConList.Single();
			Assert.Equal(221, con.ConTypeID);
			Assert.Equal(new[] { 0, 0, 81.0 }, new[] { mm(con.Origin.X), mm(con.Origin.Y), mm(con.Origin.Z) });
			Assert.True(con.Direction.IsAlmostEqualTo(XYZ.BasisZ));
			Assert.Equal(new[] { 125.0, 81, 0 }, new[] { con.Dim1, con.ConLocR, con.ConcDirTheta });
		}

		[Theory]
		[InlineData(0, 0, 50)]
		[InlineData(0x10, 2, 50)]
		[InlineData(0x20, 0, 48)]
		[InlineData(0x110, 2, 50)]
		public void CylinderEndTypeClosesItsEnds(int end, double voidStart, double voidEnd)
		{
			Document doc = build("<cylinder base='0,0,0' normal='0,0,1' d='100' h='50' t='2' end='" + end + "'/>", out GmModelToRfa conv, out bool ok);
			Assert.True(ok, conv.errInfo);
			Assert.Equal(50, mm(forms<Extrusion>(doc, true).Single().EndOffset));
			Extrusion bore = forms<Extrusion>(doc, false).Single();
			Assert.Equal(new[] { 48, voidStart, voidEnd }, new[] { radius(bore.Sketch), mm(bore.StartOffset), mm(bore.EndOffset) });
		}

		[Fact]
		public void CylinderClosedAtBothEndsIsSolid()
		{
			Document doc = build("<cylinder base='0,0,0' normal='0,0,1' d='100' h='50' t='2' end='48'/>", out GmModelToRfa conv, out bool ok);
			Assert.True(ok);
			Assert.Single(forms<Extrusion>(doc, true));
			Assert.Empty(forms<Extrusion>(doc, false));
		}

		[Fact]
		public void ElbowBelowItsMinimumRadiusIsSkipped()
		{
			Document doc = build("<elbow base='0,0,0' normal='0,0,1' d='100' start='200,0,0' end='0,200,0' mid='141.421356,141.421356,0' t='1'/>"
				+ "<elbow base='0,0,0' normal='0,0,1' d='100' start='50,0,0' end='0,50,0' mid='35.355339,35.355339,0' t='1'/>", out GmModelToRfa conv, out bool ok);
			Assert.True(ok, conv.errInfo);
			Sweep sweep = forms<Sweep>(doc, true).Single();
			Assert.Equal(200, mm(((Arc)sweep.PathSketch.Profile[0][0]).Radius));
			Assert.Equal(new[] { 50, 49.0 }, sweep.ProfileSketch.Profile.Cast<CurveArray>().Select(l => mm(((Arc)l[0]).Radius)));
		}

		[Fact]
		public void BallHasAMinimumRadius()
		{
			Document doc = build("<ball base='0,0,0' normal='0,0,1' r='5'/><ball base='0,0,100' normal='0,0,1' r='40'/>", out GmModelToRfa conv, out bool ok);
			Assert.True(ok, conv.errInfo);
			Assert.Equal(new[] { 15, 40.0 }, forms<Revolution>(doc, true).Select(r => mm(r.Sketch.Profile[0].Cast<Curve>().OfType<Arc>().Single().Radius)));
		}

		[Fact]
		public void RectangularConnectionHasWidthAndHeight()
		{
			build("<connection type='231' pos='100,0,0' dir='1,0,0' w='400' h='200' normal='0,0,1'/>", out GmModelToRfa conv, out bool ok);
			CMagiConnector con = conv.ConList.Single();
			Assert.Equal(new[] { 1, 400, 200, 100, Math.PI / 2, 0 }, new[] { con.ConcTypeCode, con.Dim1, con.Dim2, con.ConLocR, con.ConcDirTheta, con.ConcDirPhi });
			Assert.True(con.Normal.IsAlmostEqualTo(XYZ.BasisZ));
		}

		/// <summary>A converter that read its model from a file, disposed by a call and again by its using block, frees that model once.</summary>
		[Fact]
		public void ConverterDisposedTwiceFreesItsModelOnce()
		{
			string qmd = Path.Combine(Path.GetTempPath(), "gm-" + Guid.NewGuid().ToString("N") + ".qmd");
			File.WriteAllText(qmd, "<gm><cylinder base='0,0,0' normal='0,0,1' d='100' h='50' t='2'/></gm>");
			RevitApp app = new RevitApp();
			Document doc = RevitHost.DemoProject.familyDocument(app);
			using (GmModelToRfa conv = new GmModelToRfa())
			{
				using (Transaction t = new Transaction(doc, "geometry"))
				{
					t.Start();
					Assert.True(conv.createGeometry(app, doc, qmd), conv.errInfo);
					t.Commit();
				}
				conv.Dispose();
			}
			Assert.Single(forms<Extrusion>(doc, true));
			File.Delete(qmd);
		}

		[Fact]
		public void FailedPrimitiveIsReported()
		{
			Document doc = build("<face3 points='0,0,0;100,0,0;0,100,0' t='1'/><arcCornerFace points='0,0,0;100,0,0;50,50,0;0,100,0' t='1'/>", out GmModelToRfa conv, out bool ok);
			Assert.False(ok);
			Assert.Contains("QMDArcCornerFaceZeroWidth", conv.errInfo);
			Assert.Single(forms<Extrusion>(doc, true));
		}
	}
}
