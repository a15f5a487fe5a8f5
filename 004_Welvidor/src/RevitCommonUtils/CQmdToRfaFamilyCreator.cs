/*
 * Holds the state for building a family: the target document and its creation factory, a
 * centerline reference plane, native model pointers, and the created solids, kept both as a list
 * and keyed by integer id.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Welvidor.Revit;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Creation;

namespace Welvidor.RevitCommonUtils
{
    partial class CQmdToRfaFamilyCreator
    {

        Autodesk.Revit.DB.Document m_familyDoc = null;
        FamilyItemFactory m_familyCreator = null;
        ReferencePlane m_CL_refPlane = null;
        int m_rotating_CsId = -1;
        List<CRfaSolid> m_solids = null;
        Dictionary<int, CRfaSolid> m_dictSolids = null;
        string m_familyTypeName = null;
        unsafe CQmodel* m_qm = null;
        unsafe CQmodelRfa* m_qmr = null;
        CProductFamily m_productFamily = null;
        CRfaView m_rfaViews = new CRfaView();

        /// <summary>
        /// Returns the stored list itself, so callers share the same instance.
        /// </summary>
        public List<CRfaSolid> solids
        {
            get { return m_solids; }
        }

        public Dictionary<int, CRfaSolid> dictSolids
        {
            get { return m_dictSolids; }
        }

    }
}
