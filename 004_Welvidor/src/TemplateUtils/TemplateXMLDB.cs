/*
 * Loads the template XML once into a cached TemplateDataBase and answers lookups against it. The
 * lookups return parameter definitions for a part class id and/or category, and the single
 * template matching a host type, a geometry type and a part class id or category. Every public
 * lookup calls readXML first, so callers need no setup order; the cache is static and shared by
 * all calls. Template lookups write the matched binding's ConnectorHolder onto the cached
 * CTemplate, so the returned object keeps the value from the latest match.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using Welvidor.RevitCommonUtils;
using System.Reflection.Emit;
using System.Windows.Forms;
using Welvidor.RevitAPI.Categories;
using Welvidor.RevitAPI.Common;

namespace Welvidor.TemplateUtils
{
    public class TemplateXMLDB
    {
        /// <summary>
        /// The first deserialization consumes this reader. The cache in m_templateDB keeps it from
        /// being read a second time.
        /// </summary>
        static StringReader m_textReader = CResourcesXMLManager.TemplateXML;
        static string m_xmlFilePath = @"E:\Revit\RevitCommonUtils\RevitCommonUtils\Xml\TemplatesXML.xml";
        static private TemplateDataBase m_templateDB = null;


        /// <summary>
        /// Emits one CParamDef for each matching PartClassId binding. paramId is parsed from the
        /// BuiltInParameter name, and Enum.Parse throws on an unknown name. Each Parameter entry
        /// needs a PartClassIds list for the loop to run.
        /// </summary>
        private static List<CParamDef> getParameter(int partClassId)
        {
            readXML();

            List<CParamDef> paramDefList = new List<CParamDef>();
            CParamDef paramDef = null;

            foreach (CXMLParameterDef parameter in m_templateDB.Parameters)
            {
                foreach (CPartClassIdBinding partClass in parameter.PartClassList)
                {
                    if (partClass.PartClassID == partClassId)
                    {
                        paramDef = new CParamDef();
                        paramDef.paramId = (int)Enum.Parse(typeof(BuiltInParameter), parameter.BuiltInParameter);
                        paramDef.partClassBindings.Add(new CPartClassBinding(partClassId, false, false, partClass.DefaultValue, ""));
                        paramDefList.Add(paramDef);
                    }
                }
            }
            
            return paramDefList;
        }

        /// <summary>
        /// Follows the same scheme as the part class overload. Category names match by exact,
        /// case-sensitive string equality, and the category must also parse as a BuiltInCategory
        /// name.
        /// </summary>
        private static List<CParamDef> getParameter(string category)
        {
            readXML();

            List<CParamDef> paramDefList = new List<CParamDef>();
            CParamDef paramDef = null;

            foreach (CXMLParameterDef parameter in m_templateDB.Parameters)
            {
                foreach (CBuiltInCategoryBinding categoryBinding in parameter.CateList)
                {
                    if (categoryBinding.BuiltInCategory == category )
                    {
                        paramDef = new CParamDef();
                        paramDef.paramId = (int)Enum.Parse(typeof(BuiltInParameter), parameter.BuiltInParameter);
                        paramDef.categoryBindings.Add( new CCategoryBinding((Autodesk.Revit.DB.BuiltInCategory)Enum.Parse(typeof(Autodesk.Revit.DB.BuiltInCategory), category),
                                false, false, categoryBinding.DefaultValue, ""));
                        paramDefList.Add(paramDef);
                    }
                }
            }
            
            return paramDefList;
        }

        /// <summary>
        /// Part class matches come first and category matches after. Entries are not merged, so a
        /// parameter bound to both the class id and the category appears twice.
        /// </summary>
        public static List<CParamDef> getParameter(string category, int partClassId)
        {
             readXML();

             List<CParamDef> paramDefClassIdList;
             List<CParamDef> paramDefCategoryList;
        

            paramDefClassIdList = getParameter(partClassId);
            paramDefCategoryList = getParameter(category);

            if (paramDefCategoryList.Count > 0)
                paramDefClassIdList.AddRange(paramDefCategoryList);
            return paramDefClassIdList;
        }

        /// <summary>
        /// Returns a template only when exactly one binding matches; no match, or several, gives
        /// null. A template listing the same id twice is added twice and so also yields null.
        /// </summary>
        public static CTemplate getTemplate(int partClassId, int hostType, int geomType)
        {
            readXML();

            List<CTemplate> templateList = new List<CTemplate>();


            foreach (CTemplate tp in m_templateDB.Templates)
            {
                if (tp.HostType == hostType && tp.GeomType == geomType)
                {
                    foreach (CPartClassIdBinding part in tp.PartClassList)
                    {
                        if (part.PartClassID == partClassId)
                        {
                            tp.ConnectorHolder = part.ConnectorHolder;
                            templateList.Add(tp);
                        }
                    }
                }
            }
            if (templateList.Count == 1)
            {
                return templateList[0];
            }
            return null;
        }

        /// <summary>
        /// Category names compare by exact string equality; otherwise the part class overload's
        /// rules apply.
        /// </summary>
        public static CTemplate getTemplate(string category, int hostType, int geomType)
        {
            readXML();
            List<CTemplate> templateList = new List<CTemplate>();

            foreach (CTemplate tp in m_templateDB.Templates)
            {
                if (tp.HostType == hostType && tp.GeomType == geomType)
                {
                    foreach (CBuiltInCategoryBinding cate in tp.CateList)
                    {
                        if (cate.BuiltInCategory == category)
                        {
                            tp.ConnectorHolder = cate.ConnectorHolder;
                            templateList.Add(tp);
                        }
                    }
                }
            }
            if (templateList.Count == 1)
            {
                return templateList[0];
            }
            return null;
        }

        /// <summary>
        /// A template matched by both its part class and its category is counted once and keeps the
        /// part class binding's ConnectorHolder. Example: template A matches both and template B
        /// matches the category only, giving two entries and null. With A alone, the result is A.
        /// </summary>
        public static CTemplate getTemplate(string category, int partClassId, int hostType, int geomType)
        {
            readXML();
            List<CTemplate> templateList = new List<CTemplate>();
            
            foreach (CTemplate tp in m_templateDB.Templates)
            {
                if (tp.HostType == hostType && tp.GeomType == geomType)
                {
                    foreach (CPartClassIdBinding part in tp.PartClassList)
                    {
                        if (part.PartClassID == partClassId)
                        {
                            tp.ConnectorHolder = part.ConnectorHolder;
                            templateList.Add(tp);
                        }
                    }

                    foreach (CBuiltInCategoryBinding cate in tp.CateList)
                    {
                        if (cate.BuiltInCategory == category && !templateList.Contains(tp))
                        {
                            tp.ConnectorHolder = cate.ConnectorHolder;
                            templateList.Add(tp);
                        }
                    }
                }
            }
            if (templateList.Count == 1)
            {
                return templateList[0];
            }
            return null;

        }

        /// <summary>
        /// Deserializes only when a reader exists and nothing is cached yet, so later calls reuse
        /// the cache. With a null reader, m_templateDB stays null, and the lookups depend on it
        /// being set. The result is true in every case.
        /// </summary>
        public static bool readXML()
        {
            if (m_textReader != null && m_templateDB == null)
            {
                XmlSerializer s = new XmlSerializer(typeof(TemplateDataBase));
                m_templateDB = (TemplateDataBase)s.Deserialize(m_textReader);
            }

            return true;
        } 
    }
}
