/*
 * Holds one category-keyed entry of the template XML: a category name, a default value and a
 * connector holder, each stored as an attribute of a BuiltInCategory element.
 */
using System;
using System.Xml.Serialization;

namespace Welvidor.TemplateUtils
{
    [Serializable]
    [XmlType("BuiltInCategory")]
    public class CBuiltInCategoryBinding
    {
        private string m_builtInCategory;
        private string m_defaultValue;
        private string m_connectorHolder;

        [XmlAttribute("BuiltInCategory")]
        public string BuiltInCategory
        {
            get { return this.m_builtInCategory; }
            set { this.m_builtInCategory = value; }
        }

        [XmlAttribute("DefaultValue")]
        public string DefaultValue
        {
            get { return this.m_defaultValue; }
            set { this.m_defaultValue = value; }
        }

        [XmlAttribute("ConnectorHolder")]
        public string ConnectorHolder
        {
            get { return this.m_connectorHolder; }
            set { this.m_connectorHolder = value; }
        }

        /// <summary>
        /// ConnectorHolder stays null here; it is filled only from XML or through its setter.
        /// </summary>
        public CBuiltInCategoryBinding(string builtInCategory, string defaultValue)
        {
            this.m_builtInCategory = builtInCategory;
            this.m_defaultValue = defaultValue;
        }
        /// <summary>
        /// Marked obsolete with error set to true, so calling it from code fails to compile.
        /// XmlSerializer reaches it by reflection and can still use it.
        /// </summary>
        [Obsolete("For XML Serialization Only", true)]
        public CBuiltInCategoryBinding() { }

    }
}
