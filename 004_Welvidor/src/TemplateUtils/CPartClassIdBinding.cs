/*
 * Holds one part-class-keyed entry of the template XML: an integer part class id, a default value
 * and a connector holder, each stored as an attribute of a PartClassId element.
 */
using System;
using System.Xml.Serialization;

namespace Welvidor.TemplateUtils
{
    [Serializable]
    [XmlType("PartClassId")]
    public class CPartClassIdBinding
    {
        /// <summary>
        /// Stays 0 until set by the constructor, the setter or deserialization.
        /// </summary>
        private int m_partClassId = 0;
        private string m_defaultValue;
        private string m_connectorHolder;

        [XmlAttribute("PartClassId")]
        public int PartClassID
        {
            get { return this.m_partClassId; }
            set { this.m_partClassId = value; }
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
        /// ConnectorHolder is left null and is filled only from XML or through its setter.
        /// </summary>
        public CPartClassIdBinding(int partClassId, string defaultValue)
        {
            this.m_partClassId = partClassId;
            this.m_defaultValue = defaultValue;
        }
        [Obsolete("For XML Serialization Only", true)]
        public CPartClassIdBinding() { }

    }
}
