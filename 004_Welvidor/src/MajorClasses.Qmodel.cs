using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Welvidor.Revit;
using Welvidor.Revit.Qmodel;

namespace Welvidor
{
    namespace RevitCommonUtils
    {
        # region Rfa Profile Point

        /// <summary>
        /// Kind of a curve loop of a profile sketch.
        /// </summary>
        internal enum CurveLoopType
        {
            Circle,
            Polygon,
            Profile,
            Path
        }

        /// <summary>
        /// A standard reference plane that a profile point lies on (CRfaReferencePlane: 1 Left/Right, 2 Front/Back, 3 XY).
        /// </summary>
        internal class CRfaReference
        {
            private int m_referenceId;

            public CRfaReference(int referenceId)
            {
                m_referenceId = referenceId;
            }

            public int referenceId
            {
                get { return m_referenceId; }
            }
        }

        /// <summary>
        /// A point of a profile (feet) with the reference planes it lies on and the variable that drives it.
        /// </summary>
        internal class CRfaProfilePoint
        {
            private List<CRfaReference> m_rfaDimensions;
            private XYZ m_rfaPoint;
            private int m_curveType;
            private string m_variableName;

            public CRfaProfilePoint(IEnumerable<CRfaReference> rfaDimensions, XYZ rfaPoint, int curveType, string variableName)
            {
                m_rfaDimensions = new List<CRfaReference>(rfaDimensions);
                m_rfaPoint = rfaPoint;
                m_curveType = curveType;
                m_variableName = variableName;
            }

            public IEnumerable<CRfaReference> rfaDimensions
            {
                get { return m_rfaDimensions; }
            }

            public XYZ rfaPoint
            {
                get { return m_rfaPoint; }
            }

            public int curveType
            {
                get { return m_curveType; }
            }

            public string variableName
            {
                get { return m_variableName; }
            }

            /// <summary>
            /// The point moved; it keeps the reference planes it moves along.
            /// </summary>
            public CRfaProfilePoint getTranslatedPoint(XYZ moveVector)
            {
                return new CRfaProfilePoint(m_rfaDimensions.Where(r => Math.Abs(moveVector[r.referenceId - 1]) < 1e-9),
                    m_rfaPoint.Add(moveVector), m_curveType, m_variableName);
            }
        }

        # endregion Rfa Profile Point


        # region Rfa View and Reference Plane

        internal partial class CRfaView
        {
            public CRfaView()
            {
            }

            public CRfaView(Document familyDoc)
            {
                m_familyDoc = familyDoc;

                foreach (View view in new FilteredElementCollector(familyDoc).OfClass(typeof(View)))
                {
                    if (view.ViewType == ViewType.FloorPlan && (m_refLevelVw == null || view.Name == "Ref. Level"))
                        m_refLevelVw = view;
                    else if (view.ViewType == ViewType.Elevation && view.Name == "Front")
                        m_frontVw = view;
                    else if (view.ViewType == ViewType.Elevation && view.Name == "Left")
                        m_leftVw = view;
                    else if (view.ViewType == ViewType.ThreeD && m_3dVw == null)
                        m_3dVw = view;
                }
            }

            /// <summary>
            /// The view that shows a sketch of this normal: plan (Z), front (Y) or left (X), else the 3D view.
            /// </summary>
            public View viewOf(XYZ normal)
            {
                if (Math.Abs(normal.Z) > 1 - 1e-9) return m_refLevelVw;
                if (Math.Abs(normal.Y) > 1 - 1e-9) return m_frontVw;
                if (Math.Abs(normal.X) > 1 - 1e-9) return m_leftVw;
                return m_3dVw;
            }
        }

        partial class CRfaReferencePlane
        {
            /// <summary>
            /// The template's center planes; the XY plane is added (in the open transaction) when there is none.
            /// </summary>
            public void getReferencePlanes()
            {
                m_LR_refPlane = CQmdToRfaUtils.getRefPlane(leftRightNameString, m_familyDoc);
                m_FB_refPlane = CQmdToRfaUtils.getRefPlane(frontBackNameString, m_familyDoc);
                m_XY_refPlane = CQmdToRfaUtils.getRefPlane(xyPlaneNameString, m_familyDoc);

                if (m_XY_refPlane == null && m_familyDoc.IsModifiable)
                {
                    m_XY_refPlane = m_familyDoc.FamilyCreate.NewReferencePlane(XYZ.Zero, XYZ.BasisX, XYZ.BasisY, null);
                    m_XY_refPlane.Name = xyPlaneNameString;
                }
            }

            /// <summary>
            /// The plane of a CRfaReference id.
            /// </summary>
            public ReferencePlane referencePlane(int referenceId)
            {
                switch (referenceId)
                {
                    case 1: return m_LR_refPlane;
                    case 2: return m_FB_refPlane;
                    case 3: return m_XY_refPlane;
                    default: return null;
                }
            }
        }

        # endregion Rfa View and Reference Plane


        #region CQmdToRfaProfile

        partial class CQmdToRfaProfile
        {
            unsafe private CRfaProfilePoint profilePoint(double* p, int curveType, string variable, Plane plane, XYZ sketchNormal)
            {
                List<CRfaReference> refs = new List<CRfaReference>();
                XYZ point = CQmdToRfaUtils.MmToFeetXYZ(p[0], p[1], p[2]);

                if (plane != null)
                {
                    point = CQmdToRfaUtils.projectToPlane(plane, point);
                }
                for (int i = 0; i < 3; i++)
                {
                    if (Math.Abs(sketchNormal[i]) < 1e-9 && Math.Abs(point[i]) < 1e-9)
                        refs.Add(new CRfaReference(i + 1));
                }
                return new CRfaProfilePoint(refs, point, curveType, variable);
            }

            /// <summary>
            /// The curves of a profile of the solid (0 base, 1 top, 2 path or axis) as loops of RFA curves: a circle is a
            /// loop of its own, lines and arcs follow each other until they close. Projected onto the plane if one is given.
            /// </summary>
            unsafe public List<List<CRfaCurve>> getCurveLoops(CQmrSolid* sd, short profileType, Plane plane, XYZ sketchNormal)
            {
                List<List<CRfaCurve>> loops = new List<List<CRfaCurve>>();
                List<CRfaCurve> loop = null;
                CRfaProfilePoint first = null;
                CRfaProfilePoint start = null;
                CRfaProfilePoint end = null;
                string variable = null;

                for (CQmrCurve* cv = CQmrSolid.firstCurve(sd); cv != null; cv = cv->next)
                {
                    if (cv->profile != profileType) continue;

                    variable = (cv->variable != null) ? new string(cv->variable) : null;
                    if (cv->kind == 3)
                    {
                        start = profilePoint(cv->p0, cv->kind, variable, plane, sketchNormal);
                        loops.Add(new List<CRfaCurve> { new CRfaCircle(plane ?? new Plane(sketchNormal, start.rfaPoint), start,
                            CQmdToRfaUtils.MmToFeet(cv->radius), false, profileType) });
                        continue;
                    }

                    start = profilePoint(cv->p0, cv->kind, null, plane, sketchNormal);
                    end = profilePoint(cv->p1, cv->kind, null, plane, sketchNormal);
                    if (loop == null)
                    {
                        loop = new List<CRfaCurve>();
                        loops.Add(loop);
                        first = start;
                    }
                    if (cv->kind == 1)
                        loop.Add(new CRfaLine(start, end));
                    else
                        loop.Add(new CRfaArc(start, end, profilePoint(cv->p2, cv->kind, variable, plane, sketchNormal)));

                    if (end.rfaPoint.DistanceTo(first.rfaPoint) < 1e-9) loop = null;
                }
                return loops;
            }

            /// <summary>
            /// The plane through the points of the given profiles of the solid (in that order).
            /// </summary>
            unsafe public Plane getPlane(CQmrSolid* sd, params short[] profileTypes)
            {
                List<XYZ> points = new List<XYZ>();

                foreach (short profileType in profileTypes)
                    for (CQmrCurve* cv = CQmrSolid.firstCurve(sd); cv != null; cv = cv->next)
                        if (cv->profile == profileType)
                        {
                            points.Add(CQmdToRfaUtils.MmToFeetXYZ(cv->p0[0], cv->p0[1], cv->p0[2]));
                            if (cv->kind != 3) points.Add(CQmdToRfaUtils.MmToFeetXYZ(cv->p1[0], cv->p1[1], cv->p1[2]));
                            if (cv->kind == 2) points.Add(CQmdToRfaUtils.MmToFeetXYZ(cv->p2[0], cv->p2[1], cv->p2[2]));
                        }

                foreach (XYZ b in points)
                    foreach (XYZ c in points)
                    {
                        XYZ normal = b.Subtract(points[0]).CrossProduct(c.Subtract(points[0]));
                        if (normal.GetLength() > 1e-9) return new Plane(normal, points[0]);
                    }
                return new Plane(XYZ.BasisZ, XYZ.Zero);
            }
        }

        #endregion CQmdToRfaProfile


        # region Revit Solids

        internal partial class CRfaSolid
        {
            /// <summary>
            /// The design plane moved to the origin: its sketch plane, the offsets measured along its normal.
            /// </summary>
            unsafe protected Plane zeroPlane(int plnId)
            {
                double* n = stackalloc double[3];
                CQmrDsgPlane* pl = Module1.gqd(m_qmdRfaMdl, plnId);

                if (pl == null) return new Plane(XYZ.BasisZ, XYZ.Zero);
                CQmrDsgPlane.normal(pl, n);
                return new Plane(new XYZ(n[0], n[1], n[2]), XYZ.Zero);
            }

            unsafe protected double planeOffset(int plnId)
            {
                CQmrDsgPlane* pl = Module1.gqd(m_qmdRfaMdl, plnId);

                return (pl == null) ? 0.0 : CQmdToRfaUtils.MmToFeet(CQmrDsgPlane.offset(pl));
            }

            /// <summary>
            /// Lets the family parameter of the design plane's offset variable drive an offset of the solid.
            /// </summary>
            unsafe protected void associateOffset(Parameter offsetParam, int plnId)
            {
                FamilyParameter famParam = null;

                if (offsetParam == null || Module1.gqd(m_qmdRfaMdl, plnId) == null) return;
                famParam = m_familyDoc.FamilyManager.get_Parameter(CQmdToRfaUtils.getDesignPlaneOffsetVariable(m_qmdRfaMdl, plnId));
                if (famParam != null)
                    m_familyDoc.FamilyManager.AssociateElementParameterToFamilyParameter(offsetParam, famParam);
            }

            protected CurveArray curveArray(List<List<CRfaCurve>> curveLstList)
            {
                CurveArray crvArr = new CurveArray();

                foreach (List<CRfaCurve> curveLst in curveLstList)
                    foreach (CRfaCurve rfaCurve in curveLst)
                        crvArr.Append(rfaCurve.rfaCurve);
                return crvArr;
            }

            protected CurveArrArray curveArrArray(List<List<CRfaCurve>> curveLstList)
            {
                CurveArrArray crvArrArr = new CurveArrArray();

                foreach (List<CRfaCurve> curveLst in curveLstList)
                    crvArrArr.Append(curveArray(new List<List<CRfaCurve>> { curveLst }));
                return crvArrArr;
            }

            /// <summary>
            /// The profile curves moved to the XY plane, as a sweep profile placed where the path starts (or ends).
            /// </summary>
            protected SweepProfile sweepProfile(List<List<CRfaCurve>> curveLstList, Curve path, bool atEnd, XYZ pathPlaneNormal)
            {
                CurveArrArray crvArrArr = new CurveArrArray();
                XYZ origin = path.GetEndPoint(atEnd ? 1 : 0);
                Transform toXY = CQmdToRfaUtils.curveTransform(origin, tangent(path, atEnd), pathPlaneNormal);

                foreach (List<CRfaCurve> curveLst in curveLstList)
                {
                    CurveArray crvArr = new CurveArray();
                    foreach (CRfaCurve rfaCurve in curveLst)
                        crvArr.Append(rfaCurve.rfaCurve.CreateTransformed(toXY));
                    crvArrArr.Append(crvArr);
                }
                return m_familyDoc.Application.Create.NewCurveLoopsProfile(crvArrArr);
            }

            protected static XYZ tangent(Curve path, bool atEnd)
            {
                return atEnd ? path.GetEndPoint(1).Subtract(path.Evaluate(1 - 1e-4, true)).Normalize()
                    : path.Evaluate(1e-4, true).Subtract(path.GetEndPoint(0)).Normalize();
            }

            protected static CurveLoopType loopType(List<List<CRfaCurve>> curveLstList)
            {
                return curveLstList.TrueForAll(l => l.Count == 1 && l[0] is CRfaCircle) ? CurveLoopType.Circle : CurveLoopType.Profile;
            }
        }

        internal partial class CRfaExtrusions
        {
            /// <summary>
            /// Extrusion of the base profile from the solid's design plane to its end plane.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U1)]
            unsafe public override bool create()
            {
                int plnId = CQmrSolid.planeId(m_sd);
                Plane plane = zeroPlane(plnId);
                List<List<CRfaCurve>> curveLstList = m_qmdToRfaProfile.getCurveLoops(m_sd, 0, plane, plane.Normal);
                SketchPlane sketchPlane = SketchPlane.Create(m_familyDoc, plane);
                Extrusion extrusion = m_familyCreator.NewExtrusion(!isVoid, curveArrArray(curveLstList), sketchPlane, planeOffset(CQmrSolid.endPlaneId(m_sd)));

                extrusion.StartOffset = planeOffset(plnId);
                m_profile = new CRfaSketch(extrusion.Sketch, curveLstList, loopType(curveLstList), plnId == m_rotating_CsId, plnId);
                m_solidElement = extrusion;
                return true;
            }

            [return: MarshalAs(UnmanagedType.U1)]
            unsafe public override bool addConstraints()
            {
                associateOffset(m_solidElement.get_Parameter(BuiltInParameter.EXTRUSION_START_PARAM), CQmrSolid.planeId(m_sd));
                associateOffset(m_solidElement.get_Parameter(BuiltInParameter.EXTRUSION_END_PARAM), CQmrSolid.endPlaneId(m_sd));
                m_ConsMgr.addConstraintsToSketch(m_profile, m_profile.isRotatable);
                return true;
            }
        }

        internal partial class CRfaRevolution
        {
            /// <summary>
            /// Full revolution of the base profile around the solid's axis (profile 2), in the plane of both.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U1)]
            unsafe public override bool create()
            {
                Plane plane = m_qmdToRfaProfile.getPlane(m_sd, 0, 2);
                List<List<CRfaCurve>> curveLstList = m_qmdToRfaProfile.getCurveLoops(m_sd, 0, null, plane.Normal);
                SketchPlane sketchPlane = SketchPlane.Create(m_familyDoc, plane);
                Revolution revolution = null;

                m_axisRfaLine = (CRfaLine)m_qmdToRfaProfile.getCurveLoops(m_sd, 2, null, plane.Normal)[0][0];
                revolution = m_familyCreator.NewRevolution(!isVoid, curveArrArray(curveLstList), sketchPlane, (Line)m_axisRfaLine.rfaCurve, 0.0, 2 * Math.PI);
                m_axis = revolution.Axis;
                m_profile = new CRfaSketch(revolution.Sketch, curveLstList, loopType(curveLstList), CQmrSolid.planeId(m_sd));
                m_solidElement = revolution;
                return true;
            }

            [return: MarshalAs(UnmanagedType.U1)]
            public override bool addConstraints()
            {
                m_ConsMgr.addConstraintsToSketch(m_profile, false);
                m_ConsMgr.addConstraintsToProfileCurves_Lines(m_axis, m_axisRfaLine, m_ConsMgr.profileView(m_profile.normal), false);
                return true;
            }
        }

        internal partial class CRfaSweep
        {
            /// <summary>
            /// Sweep of the base profile (lying across the path's start) along the path (profile 2).
            /// </summary>
            [return: MarshalAs(UnmanagedType.U1)]
            unsafe public override bool create()
            {
                int plnId = CQmrSolid.planeId(m_sd);
                Plane plane = m_qmdToRfaProfile.getPlane(m_sd, 2, 0);
                List<List<CRfaCurve>> pathLstList = m_qmdToRfaProfile.getCurveLoops(m_sd, 2, null, plane.Normal);
                CurveArray path = curveArray(pathLstList);
                List<List<CRfaCurve>> curveLstList = m_qmdToRfaProfile.getCurveLoops(m_sd, 0, null, tangent(path[0], false));
                Sweep sweep = m_familyCreator.NewSweep(!isVoid, path, SketchPlane.Create(m_familyDoc, plane),
                    sweepProfile(curveLstList, path[0], false, plane.Normal), 0, ProfilePlaneLocation.Start);

                m_profilePath = new CRfaSketch(sweep.PathSketch, pathLstList, CurveLoopType.Path, plnId);
                m_profile = new CRfaSketch(sweep.ProfileSketch, curveLstList, loopType(curveLstList), plnId == m_rotating_CsId, plnId);
                m_solidElement = sweep;
                return true;
            }

            [return: MarshalAs(UnmanagedType.U1)]
            public override bool addConstraints()
            {
                m_ConsMgr.addConstraintsToSketch(m_profilePath, false);
                m_ConsMgr.addConstraintsToSketch(m_profile, m_profile.isRotatable);
                return true;
            }
        }

        internal partial class CRfaBlend
        {
            /// <summary>
            /// Blend from the base profile on the solid's design plane to the top profile (1) on its end plane.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U1)]
            unsafe public override bool create()
            {
                int plnId = CQmrSolid.planeId(m_sd);
                int endPlnId = CQmrSolid.endPlaneId(m_sd);
                Plane plane = zeroPlane(plnId);
                List<List<CRfaCurve>> bottomLstList = m_qmdToRfaProfile.getCurveLoops(m_sd, 0, plane, plane.Normal);
                List<List<CRfaCurve>> topLstList = m_qmdToRfaProfile.getCurveLoops(m_sd, 1, null, plane.Normal);
                Blend blend = m_familyCreator.NewBlend(!isVoid, curveArray(topLstList), curveArray(bottomLstList), SketchPlane.Create(m_familyDoc, plane));

                blend.BottomOffset = planeOffset(plnId);
                blend.TopOffset = planeOffset(endPlnId);
                m_bottomProfile = new CRfaSketch(blend.BottomSketch, bottomLstList, loopType(bottomLstList), plnId == m_rotating_CsId, plnId);
                m_topProfile = CQmdToRfaUtils.projectToSketchPlaneBlendTopProfile(
                    new CRfaSketch(blend.TopSketch, topLstList, loopType(topLstList), plnId == m_rotating_CsId, endPlnId));
                m_solidElement = blend;
                return true;
            }

            [return: MarshalAs(UnmanagedType.U1)]
            unsafe public override bool addConstraints()
            {
                associateOffset(m_solidElement.LookupParameter("First End"), CQmrSolid.planeId(m_sd));
                associateOffset(m_solidElement.LookupParameter("Second End"), CQmrSolid.endPlaneId(m_sd));
                m_ConsMgr.addConstraintsToSketch(m_bottomProfile, m_bottomProfile.isRotatable);
                m_ConsMgr.addConstraintsToSketch(m_topProfile, m_topProfile.isRotatable);
                return true;
            }
        }

        internal partial class CRfaSweptBlend
        {
            /// <summary>
            /// Swept blend along the path (profile 2) from the base profile at its start to the top profile (1) at its end.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U1)]
            unsafe public override bool create()
            {
                int plnId = CQmrSolid.planeId(m_sd);
                Plane plane = m_qmdToRfaProfile.getPlane(m_sd, 2, 0, 1);
                List<List<CRfaCurve>> pathLstList = m_qmdToRfaProfile.getCurveLoops(m_sd, 2, null, plane.Normal);
                Curve path = pathLstList[0][0].rfaCurve;
                List<List<CRfaCurve>> bottomLstList = m_qmdToRfaProfile.getCurveLoops(m_sd, 0, null, tangent(path, false));
                List<List<CRfaCurve>> topLstList = m_qmdToRfaProfile.getCurveLoops(m_sd, 1, null, tangent(path, true));
                SweptBlend sweptBlend = m_familyCreator.NewSweptBlend(!isVoid, path, SketchPlane.Create(m_familyDoc, plane),
                    sweepProfile(bottomLstList, path, false, plane.Normal), sweepProfile(topLstList, path, true, plane.Normal));

                m_profilePath = new CRfaSketch(sweptBlend.PathSketch, pathLstList, CurveLoopType.Path, plnId);
                m_bottomProfile = new CRfaSketch(sweptBlend.BottomSketch, bottomLstList, loopType(bottomLstList), plnId == m_rotating_CsId, plnId);
                m_topProfile = new CRfaSketch(sweptBlend.TopSketch, topLstList, loopType(topLstList), plnId == m_rotating_CsId, plnId);
                m_solidElement = sweptBlend;
                return true;
            }

            [return: MarshalAs(UnmanagedType.U1)]
            public override bool addConstraints()
            {
                m_ConsMgr.addConstraintsToSketch(m_profilePath, false);
                m_ConsMgr.addConstraintsToSketch(m_bottomProfile, m_bottomProfile.isRotatable);
                m_ConsMgr.addConstraintsToSketch(m_topProfile, m_topProfile.isRotatable);
                return true;
            }
        }

        # endregion Revit Solids


        #region CQmd2013ToRfa

        partial class CQmd2013ToRfa
        {
            unsafe public CQmd2013ToRfa(Application revit, Document familyDoc, Document projectDoc, CQmodel* qm, CProductFamily productFamily)
                : this()
            {
                m_revit = revit;
                m_familyDoc = familyDoc;
                m_projectDoc = projectDoc;
                m_familyCreator = familyDoc.FamilyCreate;
                m_currentFamily = familyDoc.OwnerFamily;
                m_qm = qm;
                m_qmr = CQmodel.rfaModel(qm);
                m_productFamily = productFamily;
                m_familyTypeName = (productFamily != null) ? productFamily.symbolName : null;
            }

            /// <summary>
            /// The family's parameters from the model's variables (values, formulas), then one solid per solid of the
            /// model with its labelled dimensions and visibility; each step in its own transaction.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U1)]
            unsafe public bool createGeometry()
            {
                Transaction tr = null;

                try
                {
                    using (tr = new Transaction(m_familyDoc, "Qmodel parameters"))
                    {
                        tr.Start();
                        setFamilyType();
                        addFamilyParameters();
                        tr.Commit();
                    }
                    m_rotating_CsId = CQmdToRfaUtils.getCA_Plane_Data(m_familyDoc, "CA_");

                    using (tr = new Transaction(m_familyDoc, "Qmodel solids"))
                    {
                        tr.Start();
                        m_rfaViews = new CRfaView(m_familyDoc);
                        m_rfaReferencePlanes = new CRfaReferencePlane(m_familyDoc);
                        m_qmdRfaCreator = new CQmdToRfaFamilyCreator(m_familyDoc, m_qm, m_qmr, m_productFamily, m_rotating_CsId);
                        if (!m_qmdRfaCreator.createSolids())
                        {
                            return false;
                        }
                        for (int i = 0; i < m_dblTypeParams.Count; i++)
                        {
                            m_familyDoc.FamilyManager.Set(m_dblTypeParams[i], m_dblTypeParams_Values[i]);
                        }
                        m_familyDoc.Regenerate();
                        tr.Commit();
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    m_revit.WriteJournalComment("CQmd2013ToRfa::createGeometry exception:\n" + ex.ToString(), false);
                    return false;
                }
            }

            private void setFamilyType()
            {
                FamilyManager familyMgr = m_familyDoc.FamilyManager;

                if (m_familyTypeName == null) return;
                if (familyMgr.CurrentType == null)
                    familyMgr.NewType(m_familyTypeName);
                else if (familyMgr.CurrentType.Name != m_familyTypeName)
                    familyMgr.RenameCurrentType(m_familyTypeName);
            }

            /// <summary>
            /// A type parameter per variable (connector sizes as duct or pipe sizes) with its value, then the formulas.
            /// </summary>
            unsafe private void addFamilyParameters()
            {
                FamilyManager familyMgr = m_familyDoc.FamilyManager;
                List<string> ductParamNames = new List<string>();
                List<string> pipeParamNames = new List<string>();
                FamilyParameter param = null;
                ParameterType paramType;
                string name = null;
                string formula = null;
                double value;

                m_qmdRfaConnMgr = new CQmdToRfaConnectorManager();
                m_qmdRfaConnMgr.getConnectorParameterNames(m_qmr, ref ductParamNames, ref pipeParamNames);

                for (CQmrVariable* v = Module1.gpl(m_qmr); v != null; v = Module1.gmv(v))
                {
                    name = new string(Module1.gmw(v));
                    formula = new string(CQmrVariable.formula(v));
                    value = Module1.gmy(v);
                    switch (CQmrVariable.type(v))
                    {
                        case 1: paramType = ParameterType.YesNo; break;
                        case 2: paramType = ParameterType.Integer; break;
                        case 3: paramType = ParameterType.Number; break;
                        case 4: paramType = ParameterType.Angle; break;
                        default:
                            paramType = ductParamNames.Contains(name) ? ParameterType.HVACDuctSize
                                : pipeParamNames.Contains(name) ? ParameterType.PipeSize : ParameterType.Length;
                            break;
                    }

                    param = familyMgr.get_Parameter(name);
                    if (param == null)
                        param = familyMgr.AddParameter(name, BuiltInParameterGroup.PG_GEOMETRY, paramType, false);

                    if (paramType == ParameterType.YesNo || paramType == ParameterType.Integer)
                        familyMgr.Set(param, (int)value);
                    else if (paramType == ParameterType.Number)
                        familyMgr.Set(param, value);
                    else if (paramType == ParameterType.Angle)
                        familyMgr.Set(param, value * Math.PI / 180.0);
                    else
                    {
                        familyMgr.Set(param, CQmdToRfaUtils.MmToFeet(value));
                        if (formula == "")
                        {
                            m_dblTypeParams.Add(param);
                            m_dblTypeParams_Values.Add(CQmdToRfaUtils.MmToFeet(value));
                        }
                    }
                }

                for (CQmrVariable* v = Module1.gpl(m_qmr); v != null; v = Module1.gmv(v))
                {
                    formula = new string(CQmrVariable.formula(v));
                    if (formula != "")
                        familyMgr.SetFormula(familyMgr.get_Parameter(new string(Module1.gmw(v))), revitFormula(formula, CQmrVariable.type(v) == 0));
                }
            }

            /// <summary>
            /// A model formula (mm) as a family formula: added numbers of a length get their unit.
            /// </summary>
            private static string revitFormula(string formula, bool isLength)
            {
                if (!isLength) return formula;

                return Regex.Replace(formula, @"(?<![\w.])\d+(\.\d+)?(?![\w.])", m =>
                {
                    string before = formula.Substring(0, m.Index).TrimEnd();
                    string after = formula.Substring(m.Index + m.Length).TrimStart();
                    bool factor = (before.Length > 0 && "*/^".IndexOf(before[before.Length - 1]) >= 0) || (after.Length > 0 && "*/^".IndexOf(after[0]) >= 0);
                    return factor ? m.Value : m.Value + " mm";
                });
            }
        }

        #endregion CQmd2013ToRfa
    }
}
