/*
 * Wraps profile-sketch points as Revit curves, groups them into loops, profiles, sketches and
 * sweep paths, and declares the solid, view, reference-plane and converter classes that keep a
 * Revit family document alongside unmanaged model pointers. CRfaLine, CRfaArc and CRfaCircle build
 * their Revit Curve in the constructor from CRfaProfilePoint positions. Their reversed and
 * translated forms are therefore new objects built the same way, not edits of the existing curve.
 * Lists of these curves feed CRfaProfile, CRfaSketch and CRfaSweepPath, which CRfaElement and the
 * solids hold. Each CRfaSolid builds its own profile converter, view, reference-plane set and
 * constraints manager from the family document it receives, and bool members are marshalled as
 * one-byte values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI.Selection;
using UnmanagedLib;
using System.Runtime.InteropServices;
using Welvidor.Revit;
using Welvidor.Revit.Qmodel;
using Welvidor.RevitAPI.Common;

namespace Welvidor
{
    namespace RevitCommonUtils
    {

        # region Rfa Curve 

        /// <summary>
        /// Common base of the sketch curves. Each subclass sets m_curve in its constructor, so
        /// rfaCurve is ready as soon as the object exists.
        /// </summary>
        internal abstract class CRfaCurve 
        {
            /// <summary>
            /// For lines and arcs, index 0 holds the start point and index 1 the end point. Circles
            /// never fill this list, so it stays null for them.
            /// </summary>
            protected List<CRfaProfilePoint> m_rfaEndPoints;
            protected Curve m_curve;
            /// <summary>
            /// Stays at its default 0 unless the line constructor finds a reference id shared by
            /// both end points. Arcs and circles never set it.
            /// </summary>
            protected int m_curveRefId;

            /// <summary>
            /// Lines return false. Arcs and circles return true.
            /// </summary>
            public abstract bool isCyclic { [return: MarshalAs(UnmanagedType.U1)] get; }            
            [return: MarshalAs(UnmanagedType.U1)] public abstract bool isEqual(Curve line);
            public abstract CRfaCurve getOppositeCurve();
            public abstract CRfaCurve getTranslatedCurve(XYZ moveVector);
                      

            /// <summary>
            /// Returns null when the curve has no end-point list, as for a circle. Otherwise the
            /// list holds exactly two points, so any index other than 0 or 1 throws
            /// ArgumentOutOfRangeException.
            /// </summary>
            public CRfaProfilePoint getEndPoint(int index) 
            {
                return (m_rfaEndPoints != null) ? m_rfaEndPoints[index] : null;
            }

            public virtual Curve rfaCurve 
            {
                get { return m_curve; }
            }

            public virtual int getReferenceId()
            {
                return m_curveRefId;
            }
        }



        # region Line

        /// <summary>
        /// RfaCurve: For Lines in Profile sketch
        /// </summary>
        internal class CRfaLine : CRfaCurve
        {

            /// <summary>
            /// Stores both points and builds a bound Revit line between their positions. It then
            /// searches the two points' dimension references for an id that both share.
            /// </summary>
            public CRfaLine(CRfaProfilePoint startPoint, CRfaProfilePoint endPoint) 
            {
                CRfaReference rfaStartPtRef = null;
                CRfaReference rfaEndPtRef = null;

                m_rfaEndPoints = new List<CRfaProfilePoint>();
                m_rfaEndPoints.Add(startPoint);
                m_rfaEndPoints.Add(endPoint);

                m_curve = Line.CreateBound(startPoint.rfaPoint, endPoint.rfaPoint);               

                // The break leaves only the inner loop, so a later start reference with a match
                // overwrites the id. For example, start ids {3,5} and end ids {5} give 5. Start
                // ids {5,7} and end ids {5,7} first match 5, then match 7, so the result is 7.
                // With no shared id, m_curveRefId stays 0.
                foreach (CRfaReference rRef in startPoint.rfaDimensions) 
                {
                    rfaStartPtRef = rRef;

                    foreach (CRfaReference eRef in endPoint.rfaDimensions) 
                    {
                        rfaEndPtRef = eRef;

                        // Line with same reference if start and end both references to the same line (segment)
                        if (rfaStartPtRef.referenceId == rfaEndPtRef.referenceId) 
                        {
                            m_curveRefId = rfaStartPtRef.referenceId;
                            break;
                        }
                    }
                }
            }

            public override bool isCyclic
            {
                [return: MarshalAs(UnmanagedType.U1)]
                get { return false; }
            }

            /// <summary>
            /// The test is sensitive to direction. It adds the start-to-start and end-to-end
            /// distances and requires the sum to be below 1e-6. So (0,0,0)-&gt;(1,0,0) against
            /// (1,0,0)-&gt;(0,0,0) gives a sum of 2 and compares unequal. getOppositeCurve supplies
            /// the reversed form.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U1)]
            public override bool isEqual(Curve line) 
            {
                XYZ rfaLine_startPoint = null;
                XYZ rfaLine_endPoint = null;
                XYZ qLine_startPoint = null;
                XYZ qLine_endPoint = null;
                bool isSame;

                rfaLine_startPoint = m_rfaEndPoints[0].rfaPoint;
                rfaLine_endPoint = m_rfaEndPoints[1].rfaPoint;
                qLine_startPoint = line.GetEndPoint(0);
                qLine_endPoint = line.GetEndPoint(1);

                // Using one tolerance on the sum means both end points must nearly coincide
                // together, not each within 1e-6 separately.
                isSame = ((rfaLine_startPoint.DistanceTo(qLine_startPoint) + rfaLine_endPoint.DistanceTo(qLine_endPoint)) < 1e-6) ? true : false;

                return isSame;
            }


            /// <summary>
            /// Builds a new line with its points swapped, so the reference-id search runs again
            /// with the loops in the other order. When several ids are shared, it can settle on a
            /// different one.
            /// </summary>
            public override CRfaCurve getOppositeCurve() 
            {
                return new CRfaLine(m_rfaEndPoints[1], m_rfaEndPoints[0]);
            }

            /// <summary>
            /// Each end point is moved through getTranslatedPoint, and a new line is built from the
            /// results. Its reference id therefore comes from the translated points' dimensions.
            /// </summary>
            public override CRfaCurve getTranslatedCurve(XYZ moveVector)
            {
                CRfaProfilePoint startPoint_Transed = m_rfaEndPoints[0].getTranslatedPoint(moveVector);
                CRfaProfilePoint endPoint_Transed = m_rfaEndPoints[1].getTranslatedPoint(moveVector);
                return new CRfaLine(startPoint_Transed, endPoint_Transed);
            }
        }

        # endregion Line


        # region Arc

        /// <summary>
        /// Rfa Curve: For Arcs in Profile Sketch
        /// </summary>
        internal class CRfaArc : CRfaCurve
        {
            /// <summary>
            /// The third point Arc.Create uses to fix the arc's curvature. It is also kept so that
            /// reversed and translated arcs go through the matching point.
            /// </summary>
            private CRfaProfilePoint m_pointOnArc;

            /// <summary>
            /// Revit builds the arc through the two end points and pointOnArc, which must lie on
            /// the arc between them.
            /// </summary>
            public CRfaArc(CRfaProfilePoint startPoint, CRfaProfilePoint endPoint, CRfaProfilePoint pointOnArc)
            {
                m_rfaEndPoints = new List<CRfaProfilePoint>();
                m_rfaEndPoints.Add(startPoint);
                m_rfaEndPoints.Add(endPoint);                
                m_pointOnArc = pointOnArc;
                m_curve = Arc.Create(startPoint.rfaPoint, endPoint.rfaPoint, pointOnArc.rfaPoint);               
            }

            public override bool isCyclic
            {
                [return: MarshalAs(UnmanagedType.U1)]
                get { return true; }
            }

            public CRfaProfilePoint pointOnArc 
            {
                get { return m_pointOnArc; }
            }

            /// <summary>
            /// Besides the end points, it compares the stored point with the other arc's parameter
            /// midpoint. A stored point a quarter of the way along the same arc therefore lands
            /// well past 1e-6 away, and the arcs compare unequal.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U1)]
            public override bool isEqual(Curve arc)
            {
                // Compare start point, end point, and point in arc.
                XYZ rfaArc_startPoint = null;
                XYZ rfaArc_endPoint = null;
                XYZ rfaArc_pointOnArc = null;
                XYZ qArc_startPoint = null;
                XYZ qArc_endPoint = null;
                XYZ qArc_pointOnArc = null;
                bool isSame;

                rfaArc_startPoint = m_rfaEndPoints[0].rfaPoint;
                rfaArc_endPoint = m_rfaEndPoints[1].rfaPoint;
                rfaArc_pointOnArc = m_pointOnArc.rfaPoint;
                qArc_startPoint = arc.GetEndPoint(0);
                qArc_endPoint = arc.GetEndPoint(1);
                // A normalized parameter of 0.5 is the midpoint of the arc's parameter range.
                qArc_pointOnArc = arc.Evaluate(0.5, true);

                isSame = ((rfaArc_startPoint.DistanceTo(qArc_startPoint) + rfaArc_endPoint.DistanceTo(qArc_endPoint) + rfaArc_pointOnArc.DistanceTo(qArc_pointOnArc)) < 1e-6) ? true : false;

                return isSame;
            }

            /// <summary>
            /// Swaps the end points but keeps the same point on the arc, so the new arc traces the
            /// same path in reverse.
            /// </summary>
            public override CRfaCurve getOppositeCurve()
            {                
                return new CRfaArc(m_rfaEndPoints[1], m_rfaEndPoints[0], m_pointOnArc);
            }

            public override CRfaCurve getTranslatedCurve(XYZ moveVector)
            {
                CRfaProfilePoint startPoint_Transed = m_rfaEndPoints[0].getTranslatedPoint(moveVector);
                CRfaProfilePoint endPoint_Transed = m_rfaEndPoints[1].getTranslatedPoint(moveVector);
                CRfaProfilePoint pointOnArc_Transed = m_pointOnArc.getTranslatedPoint(moveVector);
                return new CRfaArc(startPoint_Transed, endPoint_Transed, pointOnArc_Transed);
            }
        }


        # endregion Arc

        # region Circle

        /// <summary>
        /// Rfa Curve: For circle in profile sketch
        /// </summary>
        internal class CRfaCircle : CRfaCurve
        {
            /// <summary>
            /// The circle's center, stored as a profile point so that it can be translated with its
            /// dimension data.
            /// </summary>
            private CRfaProfilePoint m_centerPoint;
            private double m_radius;
            /// <summary>
            /// Only stored and passed on through isByDiameter and the translated copy. Nothing in
            /// this class reads it to build geometry.
            /// </summary>
            private bool m_byDiameter;
            private short m_profileType; 


            /// <summary>
            /// Builds a full circle from angle 0 to 2π around the center, using the plane's X and Y
            /// vectors as its axes. Only the plane's directions are used here, not its origin. The
            /// end-point list stays null, so getEndPoint returns null for a circle.
            /// </summary>
            public CRfaCircle(Plane plane, CRfaProfilePoint center, double radius, 
                [MarshalAs(UnmanagedType.U1)] bool byDiameter, short profType) 
            {
                m_centerPoint = center;
                m_radius = radius;
                m_curve = Arc.Create(center.rfaPoint, m_radius, 0, (2 * Math.PI), plane.XVec, plane.YVec);
                m_byDiameter = byDiameter;
                m_profileType = profType;
            }

            public override bool isCyclic
            {
                [return: MarshalAs(UnmanagedType.U1)]
                get { return true; }
            }

            public CRfaProfilePoint center 
            {
                get { return m_centerPoint; }
            }

            /// <summary>
            /// The argument is cast to Arc, so any other curve type throws InvalidCastException.
            /// Only the center and radius are compared, each within 1e-6. Plane orientation and
            /// start angle are not checked.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U1)]
            public override bool isEqual(Curve arc)
            {
                // compare radius and center
                Arc qmdCircle = null;
                XYZ qmdCircleCenter = null;
                XYZ rfa_CircleCenter = null;
                bool isSame;

                qmdCircle = (Arc)arc;
                qmdCircleCenter = qmdCircle.Center;
                rfa_CircleCenter = m_centerPoint.rfaPoint;

                isSame = ((qmdCircleCenter.DistanceTo(rfa_CircleCenter) < 1e-6) && (Math.Abs(qmdCircle.Radius - m_radius) < 1e-6)) ? true : false;

                return isSame;
            }


            public double radius 
            {
                get { return m_radius; }
            }


            /// <summary>
            /// Returns this same instance, because a full circle has no start and end to swap.
            /// </summary>
            public override CRfaCurve getOppositeCurve()
            {               
                return this;
            }

            public bool isByDiameter 
            {
                [return: MarshalAs(UnmanagedType.U1)]
                get { return m_byDiameter; }
            }


            public short profileType 
            {
                get { return m_profileType; }
            }

            /// <summary>
            /// Moves the center and rebuilds the plane with the current circle's normal through the
            /// new center. Radius, byDiameter and profile type carry over unchanged.
            /// </summary>
            public override CRfaCurve getTranslatedCurve(XYZ moveVector)
            {
                // translated profile center
                CRfaProfilePoint centerPoint_Transed = m_centerPoint.getTranslatedPoint(moveVector);
                Plane plane = new Plane(((Arc)(m_curve)).Normal, centerPoint_Transed.rfaPoint);
                return new CRfaCircle(plane, centerPoint_Transed, m_radius, m_byDiameter, m_profileType);
            }
        }
        

        # endregion Circle


        #endregion Rfa Curve



        # region Rfa Profile

        /// <summary>
        /// Holds a profile twice: as loops of CRfaCurve and as a Revit CurveArrArray. The
        /// constructor stores the two independently and never checks that they agree.
        /// </summary>
        internal class CRfaProfile 
        {
            private CurveArrArray m_curveArrArr;
            private List<int> qmdCurveLoopIds;
            private int m_qmdSktPlnId;
            private XYZ m_origin;
            private XYZ m_normal;
            private ElementId ownerSolidId;
            private CurveLoopType m_curveLoopType;
            private List<List<CRfaCurve>> m_curveLstList;

            public CRfaProfile(List<List<CRfaCurve>> curveLstList, CurveArrArray curveArrArr, XYZ origin, XYZ normal, int qmdSktPlnId, CurveLoopType curveLoopType)
            {
                m_curveLstList = curveLstList;
                m_origin = origin;
                m_normal = normal;
                m_qmdSktPlnId = qmdSktPlnId;
                m_curveLoopType = curveLoopType;
                m_curveArrArr = curveArrArr;
            }

            /// <summary>
            /// Rebuilds a new CurveArrArray on every read, with one CurveArray per inner list, in
            /// list order. Two loops of 4 and 1 curves give two arrays of sizes 4 and 1. An empty
            /// outer list gives an empty CurveArrArray, and a null list throws
            /// NullReferenceException.
            /// </summary>
            public CurveArrArray profileByList {
                get {
                    CurveArray crvArr = null;
                    CurveArrArray crvArrArr = new CurveArrArray();

                    foreach (List<CRfaCurve> curveLst in m_curveLstList) 
                    {
                        crvArr = new CurveArray();

                        foreach (CRfaCurve rfaCurve in curveLst) 
                        {
                            crvArr.Append(rfaCurve.rfaCurve);
                        }

                        crvArrArr.Append(crvArr);
                    }

                    return crvArrArr;
                }
            }

            /// <summary>
            /// Returns the array passed to the constructor as it is, not one built from
            /// curveLstList. It can therefore differ from profileByList.
            /// </summary>
            public CurveArrArray profile
            {
                get { return m_curveArrArr; }               
            }

            public XYZ origin 
            {
                get { return m_origin; }
            }

            public XYZ normal 
            {
                get { return m_normal; }
            }

            public CurveLoopType curveLoopType 
            {
                get { return m_curveLoopType; }
            }
            
            public int qmdSktPlnId 
            {
                get { return m_qmdSktPlnId; }
            }

            public List<List<CRfaCurve>> curveLstList 
            {
                get { return m_curveLstList; }
            }
        }


        # endregion Rfa Profile


        #region Rfa Sketch

        /// <summary>
        /// Rfa Sketch
        /// </summary>
        internal class CRfaSketch 
        {

            /// <summary>
            /// Public field that the qmdSktPlnId property also exposes. It is initialised to 0, and
            /// both constructors overwrite it.
            /// </summary>
            public int m_qmdSktPlnId = 0;
            private Sketch m_sketch;
            private CurveLoopType m_curveLoopType;
            private List<List<CRfaCurve>> m_curveLstList;
            private bool m_isRotatable;


            /// <summary>
            /// Keeps the Revit Sketch itself. Profile, origin and normal are read from the sketch
            /// on each access rather than copied here.
            /// </summary>
            public CRfaSketch(Sketch sketch, List<List<CRfaCurve>> curveLstList, CurveLoopType curveLoopType, [MarshalAs(UnmanagedType.U1)] bool isRotatable, int qmdSktPlnId) 
            {
                m_sketch = sketch;
                m_curveLoopType = curveLoopType;
                m_curveLstList = curveLstList;
                m_isRotatable = isRotatable;
                m_qmdSktPlnId = qmdSktPlnId;
            }

            /// <summary>
            /// Same as the other constructor, except that isRotatable defaults to false.
            /// </summary>
            public CRfaSketch(Sketch sketch, List<List<CRfaCurve>> curveLstList, CurveLoopType curveLoopType, int qmdSktPlnId)
            {
                m_sketch = sketch;
                m_curveLoopType = curveLoopType;
                m_curveLstList = curveLstList;
                m_isRotatable = false;
                m_qmdSktPlnId = qmdSktPlnId;
            }
                       
            /// <summary>
            /// Returns the sketch's current profile on each read, so later edits to the sketch show
            /// through.
            /// </summary>
            public CurveArrArray profile 
            {
                get { return m_sketch.Profile; }
            }

            /// <summary>
            /// Takes the plane from the sketch plane on every call. Reading origin and normal
            /// therefore queries the plane twice.
            /// </summary>
            public XYZ origin
            {
                get { return m_sketch.SketchPlane.GetPlane().Origin; }
            }

            public XYZ normal
            {
                get { return m_sketch.SketchPlane.GetPlane().Normal; }
            }

            public CurveLoopType curveLoopType 
            {
                get { return m_curveLoopType; }
            }

            public Sketch rfaSketch 
            {
                get { return m_sketch; }
            }

            public List<List<CRfaCurve>> curveLstList 
            {
                get { return m_curveLstList; }
            }

            public bool isRotatable 
            {
                [return: MarshalAs(UnmanagedType.U1)]
                get { return m_isRotatable; }
            }

            public int qmdSktPlnId 
            {
                get { return m_qmdSktPlnId; }
            }
        }


        #endregion Rfa Sketch


        # region Rfa Path for sweep

        /// <summary>
        /// Plain container for a sweep path. The constructor creates only the curve array and the
        /// two lists. origin, normal and ownerSolidId start null, and both ids start at 0.
        /// </summary>
        class CRfaSweepPath
        {
            public CurveArray curveArr;
            public int qmdCurveLoopId;
            public int qmdSktPlnId;
            public XYZ origin;
            public XYZ normal;
            public ElementId ownerSolidId;
            public List<List<CRfaProfilePoint>> m_rfaProfilePoints;
            public List<List<CRfaCurve>> m_curveLstList;

            public CRfaSweepPath()
            {
                curveArr = new CurveArray();                
                m_curveLstList = new List<List<CRfaCurve>>();
                m_rfaProfilePoints = new List<List<CRfaProfilePoint>>();
            }
        }

        #endregion Rfa path for sweep

        #region Rfa Element

        /// <summary>
        /// Public fields collected for one created element, covering its Revit id, position,
        /// connector parameter names, profiles and sweep data.
        /// </summary>
        internal class CRfaElement
        {
            public ElementId rfaElementId;
            public int qmdPrimitiveId;
            public XYZ pos;
            public int conctHostDsgnPlnId;
            public int conctLockDsgnPlnId;
            public List<int> conctLockDsgnPlnIds;
            public string conctDParam;
            public string conctWParam;
            public string conctHParam;
            public CRfaProfile rfaProfile;
            public CRfaProfile rfaBlendTopProfile;
            public CRfaSweepPath sweepPath;
            public SweepProfile sweepProfile;

            /// <summary>
            /// rfaElementId starts null and qmdPrimitiveId starts at -1 until a caller assigns
            /// them. The lock-plane id list starts empty so callers can add to it directly. The
            /// other reference fields stay null.
            /// </summary>
            public CRfaElement()
            {
                rfaElementId = null;
                qmdPrimitiveId = -1;
                conctLockDsgnPlnIds = new List<int>();
            }
        }


        #endregion Rfa Element


        #region CQmd2013ToRfa        

        partial class CQmd2013ToRfa : IDisposable
        {
            private Application m_revit;
            private Document m_familyDoc;
            private Document m_projectDoc;
            private Autodesk.Revit.Creation.FamilyItemFactory m_familyCreator;
            private Family m_familyInProj;
            private Family m_currentFamily;
            private ReferencePlane m_CL_refPlane;
            private int m_rotating_CsId;
            private List<CRfaElement> m_connectorHolders;
            private String m_familyTypeName;
            
            #region Qmd2013ToRfa unmanaged & managed class objects

            /// <summary>
            /// Raw unmanaged pointers held by this object. Managed code here never dereferences
            /// them.
            /// </summary>
            private unsafe CQmodel* m_qm;
            private unsafe CQmodelRfa* m_qmr;
            private CProductFamily m_productFamily;
            private CQmdToRfaFamilyCreator m_qmdRfaCreator;
            private CQmdToRfaConstraintsManager m_qmdRfaConstMgr;
            private CQmdToRfaConnectorManager m_qmdRfaConnMgr;
            private CRfaReferencePlane m_rfaReferencePlanes;
            private CRfaView m_rfaViews;

            #endregion Qmd2013ToRfa unmanaged & managed class objects

            private List<FamilyParameter> m_dblTypeParams;
            private List<double> m_dblTypeParams_Values;
            
            
            # region CQm2013toRfa c-tor

            /// <summary>
            /// Only the two parameter lists are created here. Every other field keeps its default
            /// until set.
            /// </summary>
            public CQmd2013ToRfa() 
            {
                m_dblTypeParams = new List<FamilyParameter>();
                m_dblTypeParams_Values = new List<double>();
            }
            # endregion CQm2013toRfa c-tor


            # region CQm2013ToRfa deconstructor

            /// <summary>
            /// Only drops the reference to the family in the project. The documents, pointers and
            /// managers are left as they are.
            /// </summary>
            private void cleanUpResources() 
            {
                m_familyInProj = null;
            }


            /// <summary>
            /// With disposing false this does nothing, so only the Dispose() path clears anything.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // get rid of managed resources           
                    cleanUpResources();
                }
            }

            #region Dispose and Finalize
            // Default Implementation of IDisposable.
            // Do not make this method virtual.
            // A derived class should not be able to override this method.
            public void Dispose()
            {
                // Always passes true, so cleanUpResources runs on every explicit Dispose call.
                Dispose(true);
                // Take yourself off of the Finalization queue
                // to prevent finalization code for this object
                // from executing a second time.
                GC.SuppressFinalize(this);
            }            


            #endregion Dispose and Finalize
            # endregion CQm2013ToRfa deconstructor
        }
        #endregion CQmd2013ToRfa       

        # region Revit Solids

        internal partial class CRfaSolid 
        {
            /// <summary>
            /// Set only through the qmdId and isVoid properties. They start at 0 and false.
            /// </summary>
            private int m_qmdId;
            private bool m_isVoid;

            # region Revit Attributes

            protected Document m_familyDoc;
            protected Autodesk.Revit.Creation.FamilyItemFactory m_familyCreator;
            
            /// <summary>
            /// Raw pointers to the unmanaged model and solid. m_sd is read in the constructor
            /// through Module1.
            /// </summary>
            unsafe protected CQmodelRfa* m_qmdRfaMdl;
            unsafe protected CQmrSolid* m_sd;
            protected CQmdToRfaProfile m_qmdToRfaProfile;
            protected CQmdToRfaConstraintsManager m_ConsMgr;
            protected Element m_solidElement;
            protected String m_visibleParam;

            # endregion Revit Attributes

            # region Rfa Solid c-tor             

            /// <summary>
            /// Each solid gets its own profile converter, view and reference-plane objects built
            /// from the same family document. The view and reference planes are reachable only
            /// through m_ConsMgr. m_solidElement is not set here, so setVisibility returns false
            /// until it is assigned.
            /// </summary>
            unsafe public CRfaSolid(Document familyDoc, CQmodelRfa *qmdRfaMdl, CQmrSolid *sd, int rotating_CsId) 
            {
                
                CRfaView view = null;
                CRfaReferencePlane refPlane = null;


                m_familyDoc = familyDoc;
                m_familyCreator = m_familyDoc.FamilyCreate;            
                m_qmdRfaMdl = qmdRfaMdl;
                m_sd = sd;
               
                m_qmdToRfaProfile = new CQmdToRfaProfile(familyDoc, qmdRfaMdl);
                view = new CRfaView(familyDoc);
                refPlane = new CRfaReferencePlane(familyDoc);
                m_ConsMgr = new CQmdToRfaConstraintsManager(familyDoc, view, refPlane, rotating_CsId);


                // The visible-parameter name is copied only when Module1.gov returns true.
                // Otherwise m_visibleParam stays null, and mappedVisibleParam returns false.
                if (Module1.gov(m_sd))
                {
                    m_visibleParam = new String(Module1.gow(m_sd));
                }
            }
            # endregion Rfa Solid c-tor 

            # region Rfa Solid methods
            /// <summary>
            /// Create the solid in the family document.
            /// </summary>
            /// <returns></returns>
            [return: MarshalAs(UnmanagedType.U1)]
            public virtual bool create()
            {
                // The base version returns false, so a solid type that does not override create
                // reports failure.
                return false;
            }

            /// <summary>
            /// Add constraints for Revit object in Family Document
            /// </summary>
            /// <returns></returns>
            [return: MarshalAs(UnmanagedType.U1)]
            public virtual bool addConstraints()
            {
                // Like create, the base version reports failure unless overridden.
                return false;
            }           

            /// <summary>
            /// Set visibility of an object by its visibility parameter
            /// </summary>
            /// <param name="visibility"></param>
            /// <returns></returns>
            [return: MarshalAs(UnmanagedType.U1)]
            public bool setVisibility(int visibility)
            {
                // Writes the integer into the element's geometry-visibility parameter and returns
                // Parameter.Set's own result. It returns false without touching anything when no
                // element exists.
                if (m_solidElement != null)
                {
                    Parameter visibilityParam = m_solidElement.get_Parameter(BuiltInParameter.GEOM_VISIBILITY_PARAM);

                    return visibilityParam.Set(visibility);
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Map visibility param to the solid's visible parameter.
            /// </summary>
            /// <returns></returns>
            [return: MarshalAs(UnmanagedType.U1)]
            public bool mappedVisibleParam()
            {
                // status starts true, and every failure path ANDs in false. So the result is true
                // only when a name exists, the family parameter and the element's IS_VISIBLE_PARAM
                // are both found, and the family parameter is Yes/No. Only that path calls
                // AssociateElementParameterToFamilyParameter. When a name exists, m_solidElement
                // must already be set.
                bool status = true;

                if (m_visibleParam != null)
                {
                    FamilyParameter revitParam = m_familyDoc.FamilyManager.get_Parameter(m_visibleParam);
                    Parameter roParam = m_solidElement.get_Parameter(BuiltInParameter.IS_VISIBLE_PARAM);

                    if ((revitParam != null) && (roParam != null))
                    {
                        // Association is attempted only for a Yes/No family parameter. Any other
                        // type leaves the element unlinked and returns false.
                        if (revitParam.Definition.ParameterType == ParameterType.YesNo)
                        {
                            m_familyDoc.FamilyManager.AssociateElementParameterToFamilyParameter(roParam, revitParam);
                            status &= true;
                        }
                        else
                        {
                            status &= false;
                        }
                    }
                    else
                    {
                        status &= false;
                    }
                }
                else
                {
                    status &= false;
                }

                return status;
            }

            # endregion Rfa Solid methods

            # region Getter & Setter Rfa Solid

            public Element solidElement 
            {
                get { return m_solidElement; }
            }

            public bool isVoid { [return: MarshalAs(UnmanagedType.U1)] get { return m_isVoid; } [param: MarshalAs(UnmanagedType.U1)] set { m_isVoid = value; } }
            public int qmdId { get { return m_qmdId; } set { m_qmdId = value; } }

            # endregion Getter & Setter Rfa Solid
        }

        # endregion Rfa Solid


        # region Rfa Extrusion 
        /// <summary>
        /// Rfa Extrusion class
        /// </summary>
        internal partial class CRfaExtrusions : CRfaSolid 
        {
            /// <summary>
            /// Neither the height parameter nor the profile is set by this constructor, so both
            /// getters return null until they are assigned.
            /// </summary>
            private CFamilyParamDef m_heightParam;
            private int m_rotating_CsId;
            private CRfaSketch m_profile;

            unsafe public CRfaExtrusions(Document familyDoc, CQmodelRfa* qmdRfaMdl, CQmrSolid* sd, int rotating_CsId) 
                : base(familyDoc, qmdRfaMdl, sd, rotating_CsId) 
            {
                // Kept here as well as passed to the base, where it already went into the
                // constraints manager.
                m_rotating_CsId = rotating_CsId; 
            }            

            #region Getter and Setter Extrusion

            public CFamilyParamDef height 
            {
                get { return m_heightParam; }
            }

            public CRfaSketch profile 
            {
                get { return m_profile; }
            }

            #endregion Getter and Setter Extrusion

        }

        # endregion Rfa Extrusion


        # region Rfa Revolution

        internal partial class CRfaRevolution : CRfaSolid
        {
            /// <summary>
            /// The axis as a Revit model line and as a CRfaLine. This constructor sets neither, and
            /// the profile is also unset here.
            /// </summary>
            private ModelLine m_axis;
            private CRfaLine m_axisRfaLine;
            private CRfaSketch m_profile;

            /// <summary>
            /// Passes rotating_CsId only to the base constraints manager and keeps no copy of its
            /// own.
            /// </summary>
            unsafe public CRfaRevolution(Document familyDoc, CQmodelRfa* qmdRfaMdl, CQmrSolid* sd, int rotating_CsId)
                : base(familyDoc, qmdRfaMdl, sd, rotating_CsId) 
            {

            }

            # region Getter and Setter Rfa Revolution

            public ModelLine axis
            {
                get { return m_axis; }
            }

            public CRfaSketch profile
            {
                get { return m_profile; }
            }

            # endregion Getter and Setter Rfa Revolution
        }

        # endregion Rfa Revolution


        # region Rfa Sweep 
        /// <summary>
        /// Rfa Sweep Solid
        /// </summary>
        internal partial class CRfaSweep : CRfaSolid
        {
            /// <summary>
            /// The path sketch and the profile sketch are separate CRfaSketch objects. This
            /// constructor sets neither.
            /// </summary>
            private CRfaSketch m_profilePath;
            private int m_rotating_CsId;
            private CRfaSketch m_profile;

            unsafe public CRfaSweep(Document familyDoc, CQmodelRfa* qmdRfaMdl, CQmrSolid* sd, int rotating_CsId)
                : base(familyDoc, qmdRfaMdl, sd, rotating_CsId)
            {
                m_rotating_CsId = rotating_CsId;
            }

            # region Getter and Setter Sweep

            public CRfaSketch profilePath 
            {
                get { return m_profilePath; }
            }

            public CRfaSketch profile
            {
                get { return m_profile; }
            }

            # endregion Getter and Setter Sweep
        }


        # endregion Rfa Sweep


        # region Rfa Blend
        /// <summary>
        /// Rfa Blend Solid class.
        /// </summary>
        internal partial class CRfaBlend : CRfaSolid
        {
            /// <summary>
            /// The top and bottom sketches are held separately and are unset after construction.
            /// </summary>
            private CRfaSketch m_topProfile;
            private CRfaSketch m_bottomProfile;
            private int m_rotating_CsId;


            unsafe public CRfaBlend(Document familyDoc, CQmodelRfa* qmdRfaMdl, CQmrSolid* sd, int rotating_CsId)
                : base(familyDoc, qmdRfaMdl, sd, rotating_CsId)
            {
                m_rotating_CsId = rotating_CsId;
            }

            # region Getter and Setter Blend

            public CRfaSketch topProfile
            {
                get { return m_topProfile; }
            }

            public CRfaSketch bottomProfile
            {
                get { return m_bottomProfile; }
            }

            # endregion Getter and Setter Blend

        }

        # endregion Rfa Blend


        # region Rfa SweptBlend

        /// <summary>
        /// Rfa SweptBlend
        /// </summary>
        internal partial class CRfaSweptBlend : CRfaSolid
        {
            /// <summary>
            /// A swept blend needs top and bottom profiles plus a path. All three start null here.
            /// </summary>
            private CRfaSketch m_topProfile;
            private CRfaSketch m_bottomProfile;
            private CRfaSketch m_profilePath;
            private int m_rotating_CsId;


            unsafe public CRfaSweptBlend(Document familyDoc, CQmodelRfa* qmdRfaMdl, CQmrSolid* sd, int rotating_CsId)
                : base(familyDoc, qmdRfaMdl, sd, rotating_CsId)
            {
                m_rotating_CsId = rotating_CsId;
            }
            # region Getter and Setter Blend

            public CRfaSketch topProfile
            {
                get { return m_topProfile; }
            }

            public CRfaSketch bottomProfile
            {
                get { return m_bottomProfile; }
            }

            public CRfaSketch profilePath
            {
                get { return m_profilePath; }
            }

            # endregion Getter and Setter Blend
        }

        #endregion Rfa SweptBlend


        # region Rfa View class
        /// <summary>
        /// Standard views of the family document
        /// </summary>
        internal partial class CRfaView 
        {

            /// <summary>
            /// All four views start null. Each getter returns whatever has been assigned, possibly
            /// null.
            /// </summary>
            private View m_refLevelVw = null;
            private View m_leftVw = null;
            private View m_frontVw = null;
            private View m_3dVw = null;
            private Document m_familyDoc;

            public View frontView 
            {
                get { return m_frontVw; }
            }
            public View planView 
            {
                get { return m_refLevelVw; }
            }
            public View leftView 
            {
                get { return m_leftVw; }
            }
            public View view3D
            {
                get { return m_3dVw; }
            }
        }
        # endregion Rfa View class


        #region Rfa Reference Plane
        /// <summary>
        /// Standard reference planes of the family document
        /// </summary>
        partial class CRfaReferencePlane 
        {
            /// <summary>
            /// Planes for left/right, front/back and the XY plane of the family document.
            /// </summary>
            private ReferencePlane m_LR_refPlane;
            private ReferencePlane m_FB_refPlane;
            private ReferencePlane m_XY_refPlane;
            private Document m_familyDoc;
            /// <summary>
            /// Fixed plane names as literal strings, shared by every instance.
            /// </summary>
            private static string frontBackNameString = "Center (Front/Back)";
            private static string xyPlaneNameString = "XYPLANE";
            private static string leftRightNameString = "Center (Left/Right)";

            #region Constructor 

            /// <summary>
            /// The document is stored before getReferencePlanes is called, so that call can use
            /// m_familyDoc.
            /// </summary>
            public CRfaReferencePlane(Document familyDoc) 
            {
                m_familyDoc = familyDoc;
                getReferencePlanes();
            }

            #endregion Constructor


            #region Getter and setter methods

            public ReferencePlane frontBack
            {
                get { return m_FB_refPlane; }
            }
            public ReferencePlane xyPlane
            {
                get { return m_XY_refPlane; }
            }

            public ReferencePlane leftRight
            {
                get { return m_LR_refPlane; }
            }

            #endregion Getter and setter methods
        }
        #endregion Rfa Reference Plane

        #region CQmdToRfaProfile
        /// <summary>
        /// QmdToRfaProfile
        /// </summary>
        partial class CQmdToRfaProfile 
        {
            /// <summary>
            /// Stores the family document and the unmanaged model pointer exactly as given. Nothing
            /// here copies or frees the model.
            /// </summary>
            private Document m_familyDoc;
            unsafe private CQmodelRfa* m_qmdRfaMdl;

            #region Constructor

            unsafe public CQmdToRfaProfile(Document familyDoc, CQmodelRfa *qmdRfaMdl) 
            {
                m_familyDoc = familyDoc;
                m_qmdRfaMdl = qmdRfaMdl;
            }           

            #endregion Constructor 

        
        }

        #endregion CQmdToRfaProfile
    }
}
