using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Welvidor.Revit;
using Welvidor.Revit.Qmodel;

namespace Welvidor.RevitCommonUtils
{
    partial class CQmdToRfaFamilyCreator
    {
        unsafe public CQmdToRfaFamilyCreator(Autodesk.Revit.DB.Document familyDoc, CQmodel* qm, CQmodelRfa* qmr, CProductFamily productFamily, int rotating_CsId)
        {
            m_familyDoc = familyDoc;
            m_familyCreator = familyDoc.FamilyCreate;
            m_qm = qm;
            m_qmr = qmr;
            m_productFamily = productFamily;
            m_rotating_CsId = rotating_CsId;
            m_solids = new List<CRfaSolid>();
            m_dictSolids = new Dictionary<int, CRfaSolid>();
            m_familyTypeName = (productFamily != null) ? productFamily.symbolName : null;
        }

        /// <summary>
        /// One family solid per solid of the model, in the open transaction, with its constraints and visibility;
        /// voids are combined with the solids. False if a solid could not be made.
        /// </summary>
        unsafe public bool createSolids()
        {
            CRfaSolid solid = null;
            CombinableElementArray combined = new CombinableElementArray();
            bool hasVoid = false;
            bool hasSolid = false;

            for (CQmrSolid* sd = CQmodelRfa.firstSolid(m_qmr); sd != null; sd = CQmrSolid.next(sd))
            {
                switch (CQmrSolid.kind(sd))
                {
                    case 1: solid = new CRfaExtrusions(m_familyDoc, m_qmr, sd, m_rotating_CsId); break;
                    case 2: solid = new CRfaRevolution(m_familyDoc, m_qmr, sd, m_rotating_CsId); break;
                    case 3: solid = new CRfaSweep(m_familyDoc, m_qmr, sd, m_rotating_CsId); break;
                    case 4: solid = new CRfaBlend(m_familyDoc, m_qmr, sd, m_rotating_CsId); break;
                    default: solid = new CRfaSweptBlend(m_familyDoc, m_qmr, sd, m_rotating_CsId); break;
                }
                solid.qmdId = CQmrSolid.id(sd);
                solid.isVoid = CQmrSolid.isVoid(sd);

                try
                {
                    if (!solid.create()) return false;
                }
                catch (Exception ex)
                {
                    m_familyDoc.Application.WriteJournalComment("CQmdToRfaFamilyCreator: solid " + solid.qmdId + " not created:\n" + ex.ToString(), false);
                    return false;
                }
                try
                {
                    solid.addConstraints();
                }
                catch (Exception ex)
                {
                    m_familyDoc.Application.WriteJournalComment("CQmdToRfaFamilyCreator: constraints of solid " + solid.qmdId + ":\n" + ex.ToString(), false);
                }
                solid.mappedVisibleParam();
                if (m_productFamily != null) solid.setVisibility(m_productFamily.geometryVisibility);

                m_solids.Add(solid);
                m_dictSolids[solid.qmdId] = solid;
                combined.Append((CombinableElement)solid.solidElement);
                hasVoid |= solid.isVoid;
                hasSolid |= !solid.isVoid;
            }

            if (hasVoid && hasSolid)
                m_familyDoc.CombineElements(combined);
            return true;
        }
    }
}
