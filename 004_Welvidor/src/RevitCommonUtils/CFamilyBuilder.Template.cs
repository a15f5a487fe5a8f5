using System;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Element;
using Welvidor.SymbolUtils;
using Welvidor.TemplateUtils;

namespace Welvidor.RevitCommonUtils
{
    public abstract partial class CFamilyBuilder
    {
        /// <summary>
        /// Opens the new family document of the product family from its template: the one the product family
        /// names, else the template database's by part class, else by category (with host and geometry type).
        /// The connector holder family the template names is loaded into it.
        /// </summary>
        public bool createFamilyDocument()
        {
            string templateName = null;
            string connectorHolder = null;
            CTemplate template = null;
            Family holderFamily = null;

            templateName = m_productFamily.familyTemplate;
            if (templateName == null)
            {
                template = TemplateXMLDB.getTemplate(m_productFamily.partClassId, m_productFamily.hostType, m_productFamily.familyGeometryType);
                if (template == null)
                {
                    template = TemplateXMLDB.getTemplate(m_productFamily.builtInCategory.ToString(), m_productFamily.hostType, m_productFamily.familyGeometryType);
                }
                if (template == null)
                {
                    m_app.WriteJournalComment("CFamilyBuilder/No family template for part class " + m_productFamily.partClassId, false);
                    return false;
                }
                templateName = "\\" + template.Name;
                connectorHolder = template.ConnectorHolder;
            }

            try
            {
                m_familyDocument = m_app.NewFamilyDocument(m_templateFolder + templateName);
            }
            catch (System.Exception e)
            {
                m_app.WriteJournalComment("CFamilyBuilder/New family document: " + m_templateFolder + templateName + "\n" + e.ToString(), false);
                return false;
            }

            if (!String.IsNullOrEmpty(connectorHolder))
            {
                using (Transaction trHolder = new Transaction(m_familyDocument, "Load connector holder"))
                {
                    trHolder.Start();
                    if (!m_familyDocument.LoadFamily(m_templateFolder + "\\" + connectorHolder + ".rfa", new AutomaticFamilyLoadOptions(), out holderFamily))
                    {
                        m_app.WriteJournalComment("CFamilyBuilder/Load connector holder: " + connectorHolder, false);
                        return false;
                    }
                    foreach (FamilySymbol holderSymbol in holderFamily.Symbols())
                    {
                        holderSymbol.Activate();
                    }
                    trHolder.Commit();
                }
            }
            return true;
        }

        /// <summary>
        /// Turns on the room calculation point of a family whose template has one.
        /// </summary>
        protected void placeRoomPoint()
        {
            Parameter roomPoint = m_familyDocument.OwnerFamily.get_Parameter((BuiltInParameter)(-1114399));
            if (roomPoint != null && !roomPoint.IsReadOnly)
            {
                roomPoint.Set(1);
            }
        }
    }
}
