using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.ApplicationServices;
using Welvidor.SymbolUtils.Utility;
using Welvidor.RevitAPI.Element;

namespace Welvidor.SymbolUtils.Creation
{
    /// <summary>
    /// Class for creation 2D symbols from family templates
    /// Class supports transactions via CTransaction
    /// </summary>
    internal class CCreate2D
    {
        private Autodesk.Revit.ApplicationServices.Application     m_revitApp;   // users Revit Application, is changed if Opening Template occures
        private String                                              m_templatePath;

        /// <summary>
        /// Constructor sets the external used revit application to attribute m_revitApp
        /// and sets the path to templates folder.
        /// </summary>
        /// <param name="rvtApp">current and sessiondepending Revit Application object</param>
        /// <param name="templatePath">folder of the family templates</param>
        public CCreate2D(Autodesk.Revit.ApplicationServices.Application rvtApp, string templatePath)
        {
            m_revitApp = rvtApp;
            m_templatePath = templatePath;
        }

        /// <summary>
        /// Method loads the Metric Generic Model.rfa an returns the document object
        /// </summary>
        /// <returns>document object of Generic Model template</returns>
        public Document newGeneric2D()
        {
            Document doc = null;
            doc = m_revitApp.OpenDocumentFile((m_templatePath + @"\Metric Generic Model.rfa"));
            return doc;
        }

        /// <summary>
        /// Method loads the Static2DTemp.rfa and loads the family of the document created from method newGeneric2D into it.
        /// After this operation the document created from method newGeneric2D is closed.
        /// It places an instance of the symbol on a host element and sets a name for the symbol-type in sychonization 
        /// with the symbol name.
        /// At end it returns the document of Static2DTemp.rfa.
        /// Also: this method is SymbolName safe! Type name of family is built from symbol name, e.g.: 3-SU-007_0
        /// </summary>
        /// <param name="genericDoc">document of generic model template with category 2D.
        /// It can get used for new family creation!</param>
        /// <param name="syName">symbol name as string written like 
        /// 3-SU-007;existing_installation;basic;Symbol_3/6,7    </param>
        /// <returns>document object with newly added static 2D symbol family or null</returns>
        public Document newStatic2D(Document genericDoc, string syName)
        {
            CTransaction transaction = null;
            Family newFamily = null;
            Document retDoc = null;
            Parameter parHide = null, parHideInRefPlan = null;
            FamilySymbol newType = null;
            XYZ insPos = null;
            Element host = null;
            CSupport support = null;
            FamilyInstance symbol = null;
            AutomaticFamilyLoadOptions loadOptions = null;

            retDoc = m_revitApp.OpenDocumentFile((m_templatePath + @"\Static2DTemp.rfa"));
            using (transaction = new CTransaction(retDoc, "Temp Document"))
            {
                try
                {
                    loadOptions = new AutomaticFamilyLoadOptions();
                    newFamily = genericDoc.LoadFamily(retDoc, loadOptions);
                    transaction.start();
                    newFamily.Name = "StaticGenaricUSRSymbol";
                    if (loadOptions is IDisposable)
                        ((IDisposable)loadOptions).Dispose();
                }
                catch (Exception ex)
                {
                    genericDoc.Close(false);
                    retDoc.Application.WriteJournalComment("CFamilyCreator/Load generic to family doc\n" + ex.ToString(), false);
                    retDoc.Close(false);
                    return null;
                }
                genericDoc.Close(false);

                if (newFamily == null)
                {
                    transaction.rollBack();
                    return null;
                }
                        
                parHideInRefPlan = newFamily.get_Parameter(BuiltInParameter.ELEMENT_IS_CUTTING);
                parHideInRefPlan.Set(1);
                parHide = newFamily.get_Parameter((BuiltInParameter)(-1012808));
                parHide.Set(0);
                foreach (FamilySymbol fSymb in newFamily.Symbols())
                {
                    if (fSymb != null)
                        newType = fSymb;
                }

                newFamily.Name = syName.Split(';')[0] + "_0";
                newType.Name = newFamily.Name;

                insPos = new XYZ(0, 0, 0);
                support = new CSupport();
                host = support.getHostedElement(retDoc);
                if ((host != null) && (newType != null))
                {
                    symbol = retDoc.NewFamilyInstance(insPos, newType, host, StructuralType.NonStructural);
                }

                if (symbol != null)
                {
                    transaction.commit();
                    return retDoc;
                }
                else
                {
                    transaction.rollBack();
                    retDoc.Close(false);
                    return null;
                }
            }//Using End
        }//Methods End

        /// <summary>
        /// Method loads the AnnotTemplate.rfa an returns the document object
        /// </summary>
        /// <returns>document object of Generic Annotation Symbol template</returns>
        public Document newAnnotation2D()
        {
            Document retDoc = null;
            retDoc = m_revitApp.OpenDocumentFile(m_templatePath + @"\AnnotTemplate.rfa");
            return retDoc;
        }

        /// <summary>
        /// Method creates new flex Air-Arrow which is only show up for rooms touching a reference line in xy-plane.
        /// </summary>
        /// <returns>document object with 2d Air-Arrow Symbol </returns>
        public Document newAirArrow()
        {
            Document retDoc = null;

            retDoc = m_revitApp.OpenDocumentFile(m_templatePath + @"\Magi_Air_Arrow.rfa");

            return retDoc;
        }

        /// <summary>
        /// Method creates new flex Labels-Annotation-Model which shows up different symbols depending in labels/properties 
        /// of  rooms touching a reference point/line in xy-plane.
        /// </summary>
        /// <returns>document object with 2d Labels-Annotation-Model </returns>
        public Document newSymbolWithLabels2D()
        {
            Document retDoc = null;

            retDoc = m_revitApp.OpenDocumentFile((m_templatePath + @"\SymbolWithLabels.rfa"));

            return retDoc;
        }

        public Document newCircuitSymbol2D()
        {
            Document retDoc = null;

            retDoc = m_revitApp.OpenDocumentFile((m_templatePath + @"\SchematicCircuitSymbol.rfa"));

            return retDoc;
        }
    }//Class End
}//Namespace End
