/*
 * Adds sketch constraints to profile geometry in a Revit family document: hidden reference lines,
 * point alignments and distance dimensions, some labeled with family parameters. Every method
 * creates elements or looks up parameters through m_familyDoc, so it must be set before any call.
 * The polygon routine builds a reference circle whose center anchors the dimensions to each edge.
 * The arc routines dimension an arc's radius or its distance from a chord.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Welvidor.Revit;


namespace Welvidor.RevitCommonUtils
{
    partial class CQmdToRfaConstraintsManager
    {
        #region Fields

        CRfaView m_rfaViews = null;
        CRfaReferencePlane m_rfaRefPlanes = null;
        Autodesk.Revit.DB.Document m_familyDoc = null;
        int m_rotating_CsId = -1;
        #endregion

        
        /// <summary>
        /// Expects currentCurveLoop[0] to be a circle, since it is cast to CRfaCircle, and the
        /// remaining curves to be the polygon edges. A null polygonRadParam gives unlabeled
        /// dimensions.
        /// </summary>
        public void addConstraintsToPolygonProfile(View vW_Profile, CRfaSketch rfaSketch, List<CRfaCurve> currentCurveLoop, FamilyParameter polygonRadParam, bool  isDimByDiameter)
        {
            string  newVarName = null;
            FamilyParameter cenSdParam = null;
            string cenSdFormula = null;
            CRfaCircle arc = null;
            ModelCurve mc1 = null;

            Parameter param_mc1 = null;
            ModelArc arc_u1 = null;
            Arc Revit_arc = null;
            List<ModelCurve> createdModelCurves = null;
            CRfaCurve crv = null;
            ModelCurve revitModelLine = null;
            ReferenceArray refArray = null;
            ReferenceArray refArray2 = null;
            int currentCurveLoopCount = 0;
            
            // The leading circle is not an edge, so the side count is Count minus one; a hexagon
            // loop holds 7 curves, giving 6.
            currentCurveLoopCount = currentCurveLoop.Count-1;

            if (polygonRadParam != null)
            {
                newVarName = "CenSd_" + polygonRadParam.Definition.Name + "_" + Convert.ToString(currentCurveLoopCount);
                // An existing parameter with the same name is reused, so polygons sharing a radius
                // parameter and side count share one center-to-side parameter.
                cenSdParam =  m_familyDoc.FamilyManager.get_Parameter(newVarName);
                if (cenSdParam == null)
                    cenSdParam = m_familyDoc.FamilyManager.AddParameter(newVarName, BuiltInParameterGroup .PG_GENERAL , ParameterType.Length, false);

                // The center-to-side distance is R*Cos(half the central angle); for 6 sides the
                // angle is 60 and the formula becomes R*Cos(30). When dimensioning by diameter the
                // parameter holds a diameter, hence the 0.5 factor.
                double angle = 360.0 / currentCurveLoopCount;
                cenSdFormula = polygonRadParam.Definition.Name + "*" + "Cos(" + Convert.ToString(angle / 2) + ")";
                if (isDimByDiameter)
                {
                    cenSdFormula = "0.5" + "*" + polygonRadParam.Definition.Name + "*" + "Cos(" + Convert.ToString(angle / 2) + ")";
                }
                m_familyDoc.FamilyManager.SetFormula(cenSdParam, cenSdFormula);

            }
            arc = (CRfaCircle)currentCurveLoop[0];
            mc1 = m_familyDoc.FamilyCreate.NewModelCurve(arc.rfaCurve, rfaSketch.rfaSketch.SketchPlane);
            // The circle becomes a reference line with ELEM_IS_REFERENCE set to 0 when present, so
            // it serves as construction geometry for the dimensions.
            mc1.ChangeToReferenceLine();

            param_mc1 = mc1.get_Parameter(BuiltInParameter.ELEM_IS_REFERENCE);
            if (param_mc1 != null)
                param_mc1.Set(0);

            // Its center point reference is aligned to the circle's center and becomes the shared
            // anchor for every edge dimension.
            arc_u1 = (ModelArc)mc1;
            Revit_arc = (Arc)arc_u1.GeometryCurve;
            addAlignmentToPoint(vW_Profile, arc.center, arc_u1.CenterPointReference);

            createdModelCurves = new List<ModelCurve>();
            foreach (CRfaCurve curve in currentCurveLoop)
            {
                //get the created sketch line for this edge
                if (curve.isCyclic == false)
                {
                    // Cyclic curves such as the leading circle are skipped.
                    crv = curve;
                    revitModelLine = CQmdToRfaUtils.getRfaSketchCurve(m_familyDoc, crv, rfaSketch.profile);

                    // refArray measures from the center to the edge line, which is the side
                    // distance; refArray2 measures from the center to the edge's first endpoint,
                    // which is the vertex radius.
                    refArray = new ReferenceArray();
                    refArray.Append(arc_u1.CenterPointReference);
                    refArray.Append(revitModelLine.GeometryCurve.Reference);
                    refArray2 = new ReferenceArray();
                    refArray2.Append(arc_u1.CenterPointReference);
                    refArray2.Append(revitModelLine.GeometryCurve.GetEndPointReference(0));

                    if (polygonRadParam == null)
                    {
                        //distance
                        addDimRefToRef2(vW_Profile, refArray, Revit_arc.Center,revitModelLine.GeometryCurve.Evaluate(0.5, true), false);
                        addDimRefToRef2(vW_Profile, refArray2, Revit_arc.Center, revitModelLine.GeometryCurve.Evaluate(0, true), false);
                    }
                    else
                    {
                        // Labeling both distances makes a change to polygonRadParam resize the
                        // whole polygon.
                        addDimRefToRef2(vW_Profile, refArray, Revit_arc.Center, revitModelLine.GeometryCurve.Evaluate(0.5, true), cenSdParam, false);
                        addDimRefToRef2(vW_Profile, refArray2, Revit_arc.Center, revitModelLine.GeometryCurve.Evaluate(0,true), polygonRadParam, false);
                    }
                }
            }

        }

        /// <summary>
        /// Dimensions from the arc center to the arc, labeled with the parameter named by
        /// pointOnArc.variableName and placed toward the arc midpoint. Returns true in every case.
        /// </summary>
        public bool addDimByRadiusArc(View vW_Profile, ModelCurve modelArc, CRfaArc rfaArc)
        {
            ModelArc arc = null;
            Reference center = null;
            Arc revitArc = null;
            FamilyParameter param = null;
            ReferenceArray refArray = null;
            arc = (ModelArc)modelArc;
            center = arc.CenterPointReference;

            param = m_familyDoc.FamilyManager. get_Parameter(rfaArc.pointOnArc.variableName);
            refArray = new ReferenceArray();
            refArray.Append(center);
            refArray.Append(arc.GeometryCurve.Reference);
            revitArc = (Arc)arc.GeometryCurve;
            addDimRefToRef2(vW_Profile, refArray, revitArc.Center, revitArc.Evaluate(0.5, true), param, false);

            return true;

        }

        /// <summary>
        /// Creates and constrains a chord reference line between the arc endpoints. A labeled
        /// chord-to-arc dimension is added only when the variable names an existing parameter.
        /// Every path returns true.
        /// </summary>
        public bool addDimByArcHeight(View vW_Profile, ModelCurve modelArc, CRfaArc rfaArc, bool isCAProfile)
        {
            CRfaLine rfaLine = null;
            ModelCurve mc = null;
            ReferenceArray ara = null;
            FamilyParameter param = null;
            Parameter param_norefer = null;
            Arc revitArc = null;
            rfaLine = new CRfaLine(rfaArc.getEndPoint(0), rfaArc.getEndPoint(1));
            mc = m_familyDoc.FamilyCreate.NewModelCurve(rfaLine.rfaCurve, modelArc.SketchPlane);
            mc.ChangeToReferenceLine();

            param_norefer = mc.get_Parameter(BuiltInParameter.ELEM_IS_REFERENCE);
            if (param_norefer != null)
                param_norefer.Set(0);

            addConstraintsToProfileCurves_Lines(mc, rfaLine, vW_Profile, isCAProfile);

            if (string.IsNullOrEmpty(rfaArc.pointOnArc.variableName))
                return true;

            param = m_familyDoc.FamilyManager.get_Parameter(rfaArc.pointOnArc.variableName);
            if (param == null)
                return true;

            ara = new ReferenceArray();
            ara.Append(mc.GeometryCurve.Reference);
            ara.Append(modelArc.GeometryCurve.Reference);
            revitArc = (Arc)modelArc.GeometryCurve;
            addDimRefToRef2(vW_Profile, ara, mc.GeometryCurve.Evaluate(0.5, true), revitArc.Evaluate(0.5, true), param, false);
            return true;

        }

        /// <summary>
        /// Aligns both curve endpoints to the matching rfaCurve endpoints using its reference id;
        /// always returns true.
        /// </summary>
        public bool addAlignmentToEndPoints(View vW_Profile, Curve curve, CRfaCurve rfaCurve)
        {
            addAlignmentToPoint(vW_Profile, rfaCurve.getEndPoint(0), curve.GetEndPointReference(0), rfaCurve.getReferenceId());
            addAlignmentToPoint(vW_Profile, rfaCurve.getEndPoint(1), curve.GetEndPointReference(1), rfaCurve.getReferenceId());
            return true;
        }

    }

}
