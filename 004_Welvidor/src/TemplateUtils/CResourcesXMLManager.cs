using System;
using System.IO;
using System.Reflection;

namespace Welvidor.TemplateUtils
{
    /// <summary>
    /// The XML resources of the library: the template database (TemplatesXML.xml, embedded).
    /// </summary>
    public class CResourcesXMLManager
    {
        public static StringReader TemplateXML
        {
            get
            {
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Welvidor.TemplateUtils.TemplatesXML.xml"))
                {
                    if (stream == null)
                    {
                        return null;
                    }
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        return new StringReader(reader.ReadToEnd());
                    }
                }
            }
        }
    }
}
