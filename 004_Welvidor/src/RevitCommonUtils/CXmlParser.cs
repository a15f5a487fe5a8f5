/*
 * XML reader and writer of the add-ins and the family builders. The document is held in memory and
 * is editable whichever way it was opened; queries take XPath expressions (elements or attributes,
 * absolute or relative to the root element). A query that finds nothing leaves the caller's value
 * as it was and returns false. Open and save failures return false and keep the reason for
 * errorDesc.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace Welvidor.RevitCommonUtils
{
    public class CXmlParser : IDisposable
    {
        private XmlDocument m_document;
        private string m_errorDesc;

        public CXmlParser()
        {
            m_document = null;
            m_errorDesc = "";
        }

        #region open and create
        public bool openXmlForRead(string filePath)
        {
            try
            {
                using (StreamReader reader = new StreamReader(filePath))
                {
                    return openXmlForRead(reader);
                }
            }
            catch (Exception e)
            {
                m_document = null;
                m_errorDesc = e.Message;
                return false;
            }
        }

        public bool openXmlForRead(TextReader reader)
        {
            XmlDocument document = new XmlDocument();

            try
            {
                document.Load(reader);
            }
            catch (Exception e)
            {
                m_document = null;
                m_errorDesc = e.Message;
                return false;
            }
            m_document = document;
            return true;
        }

        /// <summary>
        /// Opens an existing file to be read and changed; saveXmlFile writes it back.
        /// </summary>
        public bool openXmlFileForWrite(string filePath)
        {
            return openXmlForRead(filePath);
        }

        /// <summary>
        /// Starts a new document that holds only the root element rootName.
        /// </summary>
        public bool createXmlFile(string rootName)
        {
            XmlDocument document = new XmlDocument();

            try
            {
                document.AppendChild(document.CreateXmlDeclaration("1.0", "utf-8", null));
                document.AppendChild(document.CreateElement(rootName));
            }
            catch (Exception e)
            {
                m_errorDesc = e.Message;
                return false;
            }
            m_document = document;
            return true;
        }
        #endregion

        #region query
        /// <summary>
        /// Editable navigator on the root element; null when no document is open.
        /// </summary>
        public XPathNavigator navigator
        {
            get
            {
                if (m_document == null || m_document.DocumentElement == null)
                {
                    return null;
                }
                return m_document.DocumentElement.CreateNavigator();
            }
        }

        /// <summary>
        /// Navigator on the first node xpath selects; null when there is none.
        /// </summary>
        public XPathNavigator navigatorToElement(string xpath)
        {
            XPathNavigator root = navigator;

            if (root == null)
            {
                return null;
            }
            try
            {
                return root.SelectSingleNode(xpath);
            }
            catch (XPathException e)
            {
                m_errorDesc = e.Message;
                return null;
            }
        }

        /// <summary>
        /// Text of the first node xpath selects (an element's text, an attribute's value). When there
        /// is none, value is left as it was and false is returned.
        /// </summary>
        public bool queryStringValue(string xpath, ref string value)
        {
            XPathNavigator node = navigatorToElement(xpath);

            if (node == null)
            {
                return false;
            }
            value = node.Value;
            return true;
        }

        /// <summary>
        /// As queryStringValue, for a number written with a decimal point or comma; a value that is not
        /// a number is not found.
        /// </summary>
        public bool queryDoubleValue(string xpath, ref double value)
        {
            string text = null;
            double number;

            if (!queryStringValue(xpath, ref text))
            {
                return false;
            }
            if (!double.TryParse(text.Trim().Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return false;
            }
            value = number;
            return true;
        }
        #endregion

        #region write
        /// <summary>
        /// Sets the text of the element at path ("A/B" under the root element), creating the elements
        /// of the path that do not exist yet.
        /// </summary>
        public bool insertStringValue(string path, string value)
        {
            XmlElement element = null;

            if (m_document == null || m_document.DocumentElement == null)
            {
                return false;
            }
            try
            {
                element = m_document.DocumentElement;
                foreach (string name in path.Split('/'))
                {
                    XmlElement child = element[name];
                    if (child == null)
                    {
                        child = (XmlElement)element.AppendChild(m_document.CreateElement(name));
                    }
                    element = child;
                }
                element.InnerText = value;
            }
            catch (Exception e)
            {
                m_errorDesc = e.Message;
                return false;
            }
            return true;
        }

        public bool saveXmlFile(string filePath)
        {
            try
            {
                using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    m_document.Save(stream);
                }
            }
            catch (Exception e)
            {
                m_errorDesc = e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the document into stream and moves the stream back to the start of what was written,
        /// so that the reader it is handed to (CPluginFamilyCreator) reads it from there.
        /// </summary>
        public bool saveXmlStream(Stream stream)
        {
            try
            {
                long start = stream.Position;
                m_document.Save(stream);
                stream.Position = start;
            }
            catch (Exception e)
            {
                m_errorDesc = e.Message;
                return false;
            }
            return true;
        }

        public string errorDesc()
        {
            return m_errorDesc;
        }
        #endregion

        #region IDisposable
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_document = null;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
