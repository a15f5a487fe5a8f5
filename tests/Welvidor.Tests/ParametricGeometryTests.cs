using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Welvidor.Revit;
using Welvidor.RevitCommonUtils;
using Xunit;
using RevitApp = Autodesk.Revit.ApplicationServices.Application;

namespace Welvidor.Tests
{
	/// <summary>
	/// Parametric family geometry: a product's Q model becomes family parameters and solids with labelled dimensions (CQmd2013ToRfa).
	/// </summary>
	public unsafe class ParametricGeometryTests
	{
		private static double mm(double feet) => Math.Round(feet * 304.8, 3);

		[Fact]
		public void QmodelBecomesSolidsThatFollowTheirParameters()
		{
			CQbase* qb = (CQbase*)Module1.malloc((ulong)sizeof(CQbase));
			CQbase.init(qb);
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			fixed (char* ddq = Path.Combine(dir, "MagiQpd.ddq"))
			fixed (char* qpd = Path.Combine(dir, "QpdCatalogue", "dusr_mitator_spv.qpd"))
			fixed (char* size = "SPV-125")
				Assert.True(CQbase.open(qb, ddq, qpd) && CQbase.selectProduct(qb, size));

			RevitApp app = new RevitApp();
			Document doc = RevitHost.DemoProject.familyDocument(app);
			using (Transaction t = new Transaction(doc, "template"))
			{
				t.Start();
				doc.FamilyCreate.NewReferencePlane(new XYZ(0, -1, 0), new XYZ(0, 1, 0), XYZ.BasisZ, null).Name = "Center (Left/Right)";
				doc.FamilyCreate.NewReferencePlane(new XYZ(-1, 0, 0), new XYZ(1, 0, 0), XYZ.BasisZ, null).Name = "Center (Front/Back)";
				t.Commit();
			}
			using (CQmd2013ToRfa qmdToRfa = new CQmd2013ToRfa(app, doc, null, CQbase.qmodel(qb), null))
				Assert.True(qmdToRfa.createGeometry(), string.Join("\n", app.Journal));

			// plate: circle PR = (D + 80) / 2 from 0 to T, shown by PlateVisible; neck: circle R = D / 2 from T to L
			Extrusion[] solids = new FilteredElementCollector(doc).OfClass(typeof(Extrusion)).Cast<Extrusion>().ToArray();
			Func<Extrusion, double[]> shape = e => new[] { mm(((Arc)e.Sketch.Profile[0][0]).Radius), mm(e.StartOffset), mm(e.EndOffset) };
			Assert.Equal(new[] { new[] { 102.5, 0, 5 }, new[] { 62.5, 5, 60 } }, solids.Select(shape));
			Dimension[] labelled = new FilteredElementCollector(doc).OfClass(typeof(Dimension)).Cast<Dimension>().Where(d => d.FamilyLabel != null).ToArray();
			Assert.Equal(new[] { "PR=102.5", "R=62.5" }, labelled.Select(d => d.FamilyLabel.Definition.Name + "=" + mm(d.Value.Value)));
			Assert.Equal("D+80 mm", doc.FamilyManager.get_Parameter("P").Formula);

			FamilyManager fm = doc.FamilyManager;
			using (Transaction t = new Transaction(doc, "resize"))
			{
				t.Start();
				fm.Set(fm.get_Parameter("D"), 200 / 304.8);
				fm.Set(fm.get_Parameter("L"), 100 / 304.8);
				fm.Set(fm.get_Parameter("PlateVisible"), 0);
				t.Commit();
			}
			Assert.Equal(new[] { new[] { 140.0, 0, 5 }, new[] { 100.0, 5, 100 } }, solids.Select(shape));
			Assert.Equal(new[] { false, true }, solids.Select(e => e.Visible));
		}

		[Fact]
		public void TranslatedCircleLeavesTheOriginalInPlace()
		{
			CRfaCircle circle = new CRfaCircle(new Plane(XYZ.BasisZ, XYZ.Zero), new CRfaProfilePoint(new CRfaReference[0], XYZ.Zero, 3, null), 1, false, 0);
			CRfaCircle moved = (CRfaCircle)circle.getTranslatedCurve(new XYZ(2, 0, 0));
			Assert.True(moved.center.rfaPoint.IsAlmostEqualTo(new XYZ(2, 0, 0)) && moved.isEqual(moved.rfaCurve));
			Assert.True(circle.center.rfaPoint.IsAlmostEqualTo(XYZ.Zero) && circle.isEqual(circle.rfaCurve));
		}

		/// <summary>
		/// A profile loop of a line and a short arc (10 ft radius, 1 to 1.5 rad about the origin) offset 1 ft to its left: the arc stays
		/// an arc, of radius 9, only the short way from where the offset line meets it to its end.
		/// </summary>
		[Fact]
		public void OffsetProfileKeepsItsArcs()
		{
			Arc arc = Arc.Create(XYZ.Zero, 10, 1.0, 1.5, XYZ.BasisX, XYZ.BasisY);
			CurveArray profile = new CurveArray();
			profile.Append(Line.CreateBound(arc.GetEndPoint(0).Subtract(new XYZ(0, 5, 0)), arc.GetEndPoint(0)));
			profile.Append(arc);

			CurveArray offset = CQmdToRfaUtils.getOffsetedCurves(profile, XYZ.BasisZ, 1);
			Arc offsetArc = Assert.IsType<Arc>(offset[0]);
			Line offsetLine = Assert.IsType<Line>(offset[1]);
			Assert.Equal(9, Math.Round(offsetArc.Radius, 6));
			Assert.True(offsetArc.Length < 9 * 0.5, offsetArc.Length.ToString());
			Assert.True(offsetArc.GetEndPoint(1).IsAlmostEqualTo(offsetLine.GetEndPoint(0)));
		}
	}
}
