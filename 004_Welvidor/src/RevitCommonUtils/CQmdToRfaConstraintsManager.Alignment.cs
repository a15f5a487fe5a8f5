using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    partial class CQmdToRfaConstraintsManager
    {
        public CQmdToRfaConstraintsManager(Autodesk.Revit.DB.Document familyDoc, CRfaView rfaViews, CRfaReferencePlane rfaRefPlanes, int rotating_CsId)
        {
            m_familyDoc = familyDoc;
            m_rfaViews = rfaViews;
            m_rfaRefPlanes = rfaRefPlanes;
            m_rotating_CsId = rotating_CsId;
        }

        public View profileView(XYZ normal)
        {
            return m_rfaViews.viewOf(normal);
        }

        /// <summary>
        /// Locks a point of a profile to the reference planes it lies on.
        /// </summary>
        public void addAlignmentToPoint(View vW_Profile, CRfaProfilePoint rfaPoint, Reference pointRef)
        {
            addAlignmentToPoint(vW_Profile, rfaPoint, pointRef, 0);
        }

        /// <summary>
        /// Locks a point of a profile to the reference planes it lies on, but the one its curve is locked to (refId).
        /// </summary>
        public void addAlignmentToPoint(View vW_Profile, CRfaProfilePoint rfaPoint, Reference pointRef, int refId)
        {
            ReferencePlane refPlane = null;

            foreach (CRfaReference rfaRef in rfaPoint.rfaDimensions)
            {
                if (rfaRef.referenceId == refId) continue;

                refPlane = m_rfaRefPlanes.referencePlane(rfaRef.referenceId);
                if (refPlane != null)
                    m_familyDoc.FamilyCreate.NewAlignment(vW_Profile, refPlane.GetReference(), pointRef);
            }
        }

        public void addDimRefToRef2(View vW_Profile, ReferenceArray refArray, XYZ startPoint, XYZ endPoint, bool isLocked)
        {
            addDimRefToRef2(vW_Profile, refArray, startPoint, endPoint, null, isLocked);
        }

        /// <summary>
        /// A dimension between the references along the line from startPoint to endPoint, labelled with the parameter if any.
        /// </summary>
        public void addDimRefToRef2(View vW_Profile, ReferenceArray refArray, XYZ startPoint, XYZ endPoint, FamilyParameter familyParam, bool isLocked)
        {
            Dimension dim = m_familyDoc.FamilyCreate.NewDimension(vW_Profile, Line.CreateBound(startPoint, endPoint), refArray);

            if (familyParam != null)
                dim.FamilyLabel = familyParam;
            dim.IsLocked = isLocked;
        }

        /// <summary>
        /// Locks a profile line to the reference plane it lies on and its end points to the others (not in a rotating profile).
        /// </summary>
        public void addConstraintsToProfileCurves_Lines(ModelCurve modelCurve, CRfaLine rfaLine, View vW_Profile, bool isCAProfile)
        {
            ReferencePlane refPlane = null;

            if (isCAProfile) return;

            refPlane = m_rfaRefPlanes.referencePlane(rfaLine.getReferenceId());
            if (refPlane != null)
                m_familyDoc.FamilyCreate.NewAlignment(vW_Profile, refPlane.GetReference(), modelCurve.GeometryCurve.Reference);
            addAlignmentToEndPoints(vW_Profile, modelCurve.GeometryCurve, rfaLine);
        }

        /// <summary>
        /// The constraints of a profile sketch: circles and arcs get their centres locked and their radii labelled
        /// with their variables, lines are locked to the reference planes.
        /// </summary>
        public void addConstraintsToSketch(CRfaSketch rfaSketch, bool isCAProfile)
        {
            View vW_Profile = profileView(rfaSketch.normal);
            FamilyParameter param = null;
            ModelCurve modelCurve = null;
            ReferenceArray refArray = null;
            Arc revitArc = null;

            foreach (List<CRfaCurve> curveLoop in rfaSketch.curveLstList)
            {
                foreach (CRfaCurve curve in curveLoop)
                {
                    if (curve is CRfaCircle)
                    {
                        CRfaCircle circle = (CRfaCircle)curve;
                        param = string.IsNullOrEmpty(circle.center.variableName) ? null : m_familyDoc.FamilyManager.get_Parameter(circle.center.variableName);
                        foreach (ModelCurve mc in CQmdToRfaUtils.getRfaSketchCurves(m_familyDoc, circle, rfaSketch.profile))
                        {
                            if (!isCAProfile) addAlignmentToPoint(vW_Profile, circle.center, ((ModelArc)mc).CenterPointReference);
                            if (param == null) continue;

                            revitArc = (Arc)mc.GeometryCurve;
                            refArray = new ReferenceArray();
                            refArray.Append(((ModelArc)mc).CenterPointReference);
                            refArray.Append(revitArc.Reference);
                            addDimRefToRef2(vW_Profile, refArray, revitArc.Center, revitArc.Evaluate(0.5, true), param, false);
                        }
                        continue;
                    }

                    modelCurve = CQmdToRfaUtils.getRfaSketchCurve(m_familyDoc, curve, rfaSketch.profile);
                    if (modelCurve == null) continue;

                    if (curve is CRfaArc)
                    {
                        if (!isCAProfile) addAlignmentToEndPoints(vW_Profile, modelCurve.GeometryCurve, curve);
                        if (!string.IsNullOrEmpty(((CRfaArc)curve).pointOnArc.variableName))
                            addDimByRadiusArc(vW_Profile, modelCurve, (CRfaArc)curve);
                    }
                    else
                    {
                        addConstraintsToProfileCurves_Lines(modelCurve, (CRfaLine)curve, vW_Profile, isCAProfile);
                    }
                }
            }
        }
    }
}
