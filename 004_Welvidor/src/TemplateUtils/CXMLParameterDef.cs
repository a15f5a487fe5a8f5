/*
 * Describes one parameter entry of the template XML: its name, the BuiltInParameter name it maps
 * to, a default value, and the categories and part class ids it binds to.
 * TemplateXMLDB.getParameter scans these lists and parses BuiltInParameter into the Revit enum.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Welvidor.TemplateUtils
{
    [Serializable]
    [XmlType("Parameter")]
    public class CXMLParameterDef
    {
        private string m_name;
        private string m_builtInParameter;
        /// <summary>
        /// No public property exposes this field, so XmlSerializer neither writes nor reads it; it
        /// lives only in memory.
        /// </summary>
        private string m_storageType;
        private string m_defaultValue;
        private List<CBuiltInCategoryBinding> m_cateList = null;
        private List<CPartClassIdBinding> m_partClassList = null;

        public string Name
        {
            get { return this.m_name; }
            set { this.m_name = value; }
        }

        public string BuiltInParameter
        {
            get { return this.m_builtInParameter; }
            set { this.m_builtInParameter = value; }
        }

        [XmlElement("DefaultValue", IsNullable = true)]
        public string DefaultValue
        {
            get { return this.m_defaultValue; }
            set { this.m_defaultValue = value; }
        }

        /// <summary>
        /// Copies only Name and BuiltInParameter and starts both binding lists empty. The storage
        /// type and default value are left null.
        /// </summary>
        public CXMLParameterDef(CXMLParameterDef value)
        {
            this.m_name = value.Name;
            this.m_builtInParameter = value.BuiltInParameter;
            this.m_partClassList = new List<CPartClassIdBinding>();
            this.m_cateList = new List<CBuiltInCategoryBinding>();
        }

        /// <summary>
        /// The binding lists stay null here until they are assigned or deserialized.
        /// </summary>
        public CXMLParameterDef(string name, string builtInParameter, string storageType)
        {
            this.m_name = name;
            this.m_builtInParameter = builtInParameter;
            this.m_storageType = storageType;
        }
        [Obsolete("For XML Serialization Only", true)]
        public CXMLParameterDef() { }

        /// <summary>
        /// Null until it is deserialized or assigned. The getParameter lookups iterate both lists,
        /// so an entry missing one of them cannot be searched.
        /// </summary>
        [XmlArray("BuiltInCategories", IsNullable = true)]
        [XmlArrayItem("BuiltInCategory", IsNullable = true)]
        public List<CBuiltInCategoryBinding> CateList
        {
            get { return this.m_cateList; }
            set { this.m_cateList = value; }
        }

        [XmlArray("PartClassIds", IsNullable = true)]
        [XmlArrayItem("PartClassId", IsNullable = true)]
        public List<CPartClassIdBinding> PartClassList
        {
            get { return this.m_partClassList; }
            set { this.m_partClassList = value; }
        }
    }
}
