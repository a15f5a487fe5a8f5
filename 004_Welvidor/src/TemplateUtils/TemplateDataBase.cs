/*
 * Root object of the template XML: one list of parameter definitions and one list of templates.
 * TemplateXMLDB deserializes it once and caches it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Welvidor.TemplateUtils
{
    [Serializable]
    [XmlRoot("TemplateDataBase")]
    public class TemplateDataBase
    {
        /// <summary>
        /// Both lists stay null when their element is missing from the XML.
        /// </summary>
        private List<CXMLParameterDef> m_parameterList = null;
        private List<CTemplate> m_templateList = null;

        [XmlArray("Parameters", IsNullable = true)]
        [XmlArrayItem("Parameter", IsNullable = true)]
        public List<CXMLParameterDef> Parameters
        {
            get { return this.m_parameterList; }
            set { this.m_parameterList = value; }
        }

        [XmlArray("Templates", IsNullable = true)]
        [XmlArrayItem("Template", IsNullable = true)]
        public List<CTemplate> Templates
        {
            get { return this.m_templateList; }
            set { this.m_templateList = value; }
        }
    }
}
