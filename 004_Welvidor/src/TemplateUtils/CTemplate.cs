/*
 * Describes one template in the XML database. A template is keyed by host type and geometry type
 * and lists the categories and part class ids it applies to. TemplateXMLDB.getTemplate first
 * filters on the two integers by exact equality and then searches the two binding lists.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Welvidor.TemplateUtils
{
    [Serializable]
    [XmlType("Template")]
    public class CTemplate
    {
        private string m_name;
        private int m_hostType = 0;
        private int m_geomType = 0;
        /// <summary>
        /// TemplateXMLDB.getTemplate overwrites this on the cached instance with the
        /// ConnectorHolder of the binding that matched.
        /// </summary>
        private string m_connectorHolder;
        private List<CBuiltInCategoryBinding> m_cateList = null;
        private List<CPartClassIdBinding> m_partClassList = null;

        public string Name
        {
            get { return this.m_name; }
            set { this.m_name = value; }
        }

        public int HostType
        {
            get { return this.m_hostType; }
            set { this.m_hostType = value; }
        }

        public int GeomType
        {
            get { return this.m_geomType; }
            set { this.m_geomType = value; }
        }

        /// <summary>
        /// With IsNullable set, a null value is written as an element marked nil instead of being
        /// left out.
        /// </summary>
        [XmlElement("ConnectorHolder", IsNullable = true)]
        public string ConnectorHolder
        {
            get { return this.m_connectorHolder; }
            set { this.m_connectorHolder = value; }
        }

        public CTemplate(string name, int hostType, int geomType)
        {
            this.m_name = name;
            this.m_hostType = hostType;
            this.m_geomType = geomType;
        }
        [Obsolete("For XML Serialization Only", true)]
        public CTemplate() { }

        /// <summary>
        /// Null until it is deserialized or assigned. getTemplate iterates this list, and
        /// PartClassList below, on every template whose host and geometry types match.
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
