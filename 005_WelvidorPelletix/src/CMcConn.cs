/*
 * Holds one configurator session for a product category. initialize reads configurator addresses
 * from the registry, makes a random session ID and fixes paths for templates, the DDQ file and two
 * temporary files. runExSelAir opens a dialog carrying that ID, and getResultsFromConfigurator
 * downloads the result for the same ID, unzips it if needed and checks it for errors and warnings.
 * createXmlForFamilyCreator turns the selected variant into a CreateFamily XML, so calls must
 * follow this order; Dispose deletes the temporary files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.IO.Packaging;
using System.Security.Cryptography;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;

using Welvidor.RevitCommonUtils;

namespace Welvidor.Pelletix
{
    public partial class CMcConn : IDisposable
    {
        /// <summary>
        /// All of these are filled by initialize, except that getResultsFromConfigurator replaces
        /// m_resultXmlFilePath when the response is not zipped.
        /// </summary>
        private string m_sessionID;
        private string m_productCategory;
        private string m_templatePath;
        private string m_ddqFilePath;
        private string m_qpdFilePath;
        private string m_resultXmlFilePath;
        private string m_configuratorUrl;
        private string m_configuratorResponseUrl;
        /// <summary>
        /// Its database connection is opened at the end of initialize and closed in uninitialize.
        /// </summary>
        private CPluginStats m_pluginStats;

        /***************************************************** construction/destruction ***************************/
        // constructor
        public CMcConn()
        {
            m_sessionID = null;
            m_productCategory = null;
            m_templatePath = null;
            m_ddqFilePath = null;
            m_qpdFilePath = null;
            m_resultXmlFilePath = null;
            // Built-in addresses that are passed by ref to readRegistry, which can replace them
            // with registry settings.
            m_configuratorUrl = "http://configurator.example/ClickOnce/Fle.ExSelAir.Client.application";
            m_configuratorResponseUrl = "http://configurator.example/ExSelAir/IMagiCadExportService/IMagiCadExportService.svc/GetSessionProductXMLZIP";
            m_pluginStats = new CPluginStats();
        }

        /// <summary>
        /// Cleanup runs only on the disposing path: uninitialize deletes the two temporary files
        /// and closes the statistics database.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                uninitialize();
        }

        // clean-up garbage at end, public Interface for Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /********************************************************** public members ********************************/
        // initialize session
        public bool initialize(string category)
        {
            byte[] idBytes = null;
            string fileDirectory = null;

            m_productCategory = category;

            // readRegistry always returns true, so this branch never ends initialization in the
            // shown code.
            if (! readRegistry())
                return false;

            // make a random value that will be used as an session iD
            try
            {
                // Sixteen random bytes become a 32-character uppercase hex ID.
                // BitConverter.ToString gives pairs such as "1F-A0-...", and removing the dashes
                // leaves "1FA0...".
                idBytes = new byte[16];
                using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
                    rng.GetBytes(idBytes);
                m_sessionID = BitConverter.ToString(idBytes);

                // remove dashes between hexadecimal pairs
                m_sessionID = m_sessionID.Replace("-", null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "PelleTix Revit Plugin", MessageBoxButtons.OK);
                return false;
            }
 
            // get the path for the dll
            fileDirectory = Path.GetDirectoryName(this.GetType().Assembly.Location);

            m_templatePath = fileDirectory + "\\FamilyTemplates";
            m_ddqFilePath = fileDirectory + "\\MagiQpd.ddq";

            m_qpdFilePath = StaticUtils.getTempFileName();
            m_resultXmlFilePath = StaticUtils.getTempFileName();

            // set connection for statistics database
            m_pluginStats.initializeStatsDB();

            return true;
        }

        // initialization at end
        public void uninitialize()
        {
            StaticUtils.deleteDiskFile(m_qpdFilePath);
            StaticUtils.deleteDiskFile(m_resultXmlFilePath);
            m_pluginStats.closeStatsDB();
        }

        // takes parameters from the registry
        public bool readRegistry()
        {
            string regPath = "HKEY_CURRENT_USER\\Software\\Quavevel Woods Group\\Quavevel Woods Revit plugin\\General\\Settings";
            string key = "ExSelAirConfiguratorURL";

            // The HKCU values are tried first. If either of the two reads fails, both are read
            // again from the same key under HKLM, and those results are not checked.
            if (! StaticUtils.readStringFromRegistry(regPath, key, ref m_configuratorUrl) ||
                ! StaticUtils.readStringFromRegistry(regPath, "ExSelAirConfiguratorResponseURL", ref m_configuratorResponseUrl))
            {
                regPath = "HKEY_LOCAL_MACHINE\\Software\\Quavevel Woods Group\\Quavevel Woods Revit plugin\\General\\Settings";
                StaticUtils.readStringFromRegistry(regPath, key, ref m_configuratorUrl);
                StaticUtils.readStringFromRegistry(regPath, "ExSelAirConfiguratorResponseURL", ref m_configuratorResponseUrl);
            }
            return true;
        }

        // LaunchExSelAir
        public bool runExSelAir()
        {
            string targeturl = null;
            ExSelAirDialog dlg = null;

            dlg = new ExSelAirDialog();
            
            // The query string carries the session ID and category, and the same session ID is
            // later sent to the response address to fetch the result.
            targeturl = m_configuratorUrl;
            // add parameters
            targeturl += "?SessionID=" + sessionID();
            targeturl += "&ProductCategory=" + productCategory();
            targeturl += "&UICulture=en-GB";
            targeturl += "&Action=add";
            targeturl += "&pluginVer=20140601";

            // If the dialog rejects the address, the step fails without showing the dialog.
            if (! dlg.setUrl(targeturl))
                return false;
            
            // The dialog is modal, and closing it with Cancel counts as failure while any other
            // result counts as success.
            dlg.ShowDialog();
            dlg.Dispose();

            if (dlg.DialogResult == DialogResult.Cancel)
                return false;
            
            return true;
        }

        // download results
        public bool getResultsFromConfigurator()
        {
            string downloadUrl = null;
            string tempFilePath = null;

            // The default response address contains "XMLZIP", so the branch below extracts
            // magicaddata.xml into the result path and deletes the download. Otherwise the
            // downloaded file itself becomes the result path.
            downloadUrl = m_configuratorResponseUrl + "?sessionID=" + m_sessionID;

            tempFilePath = StaticUtils.getTempFileName();

            WebClient client = null;

            try
            {
                using (client = new WebClient())
                    client.DownloadFile(downloadUrl, tempFilePath);
            }
            catch (WebException webEx)
            {
                // A 400 response is reported as a missing file and other web errors as connection
                // errors, and both fail the step.
                if (webEx.Message.Contains("(400) Bad Request"))
                    MessageBox.Show("Requested file not found from server", "PelleTix Revit Plugin", MessageBoxButtons.OK);
                else
                    MessageBox.Show("Connection error:\n" + webEx.Message, "PelleTix Revit Plugin", MessageBoxButtons.OK);
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show("File download failed:\n" + ex.Message, "PelleTix Revit Plugin", MessageBoxButtons.OK);
                return false; 
            }

            if (downloadUrl.Contains("XMLZIP"))
            {
                bool unzipped = UnzipFile(tempFilePath, "magicaddata.xml", m_resultXmlFilePath);
                StaticUtils.deleteDiskFile(tempFilePath);
                // The download is deleted before this check, so a failed extraction leaves no
                // stray temporary file from this call.
                if (! unzipped)
                    return false;
            }
            else
                m_resultXmlFilePath = tempFilePath;

            using (CXmlParser xmlCheck = new CXmlParser())
            {
                if (! xmlCheck.openXmlForRead(m_resultXmlFilePath))
                {
                    MessageBox.Show("Can't open XML document:\n" + xmlCheck.errorDesc(), "PelleTix Revit Plugin", MessageBoxButtons.OK);
                    return false;
                }

                // check that no exceptions have occurred
                string exceptionText = String.Empty;
                // Text read from an Error element fails the step. For "Could not import session"
                // the message box is skipped, so that case fails silently.
                xmlCheck.queryStringValue("//Error", ref exceptionText);
                if (exceptionText != String.Empty)
                {
                    if (! exceptionText.Contains("Could not import session"))
                        MessageBox.Show(exceptionText, "PelleTix Revit Plugin", MessageBoxButtons.OK);

                    return false;
                }

                // check if warning, ask for continue if yes
                string warningText = String.Empty;
                // Text from a Warning element is shown with a Yes/No choice, and answering No
                // stops the flow before any family is created.
                xmlCheck.queryStringValue("//Warning", ref warningText);
                if (warningText != String.Empty)
                {
                    if (MessageBox.Show(warningText + "\n\nContinue?", "PelleTix Revit Plugin", MessageBoxButtons.YesNo) == DialogResult.No)
                        return false;
                }
            }

            return true;
        }

        // read results, create xml for createFamilyCommand
        public bool createXmlForFamilyCreator(ref Stream xmlStream, ref double flow,
                                                                    ref double coolingPower,
                                                                    ref double heatingPower,
                                                                    ref double coolingPressureDrop,
                                                                    ref double heatingPressureDrop,
                                                                    ref double coolingFlow,
                                                                    ref double heatingFlow)
        {
            string classname = null;
            string productID = null;
            string tempValue;

            using (CXmlParser xmlResults = new CXmlParser())
            {
                // The result XML is opened a second time, so this method depends on
                // getResultsFromConfigurator having written m_resultXmlFilePath.
                if (! xmlResults.openXmlForRead(m_resultXmlFilePath))
                {
                    MessageBox.Show("Can't open XML document:\n" + xmlResults.errorDesc(), "PelleTix Revit Plugin", MessageBoxButtons.OK);
                    return false;
                }
                
                // open XML and read values
                if (! xmlResults.queryStringValue("//family/Class", ref classname) ||
                    ! xmlResults.queryStringValue("//family/variant[@selected='1']/ProductID", ref productID) ||
                    ! xmlResults.queryDoubleValue("//family/variant[@selected='1']/Qv", ref flow))
                {
                    MessageBox.Show("Product data missing from XML file", "PelleTix Revit Plugin", MessageBoxButtons.OK);
                    return false;
                }

                // The six heating and cooling values are optional. When a query returns false, the
                // caller's value is left unchanged, and a value that is found is converted by
                // StaticUtils.StringToDouble.
                tempValue = null;
                if (xmlResults.queryStringValue("//family/variant[@selected='1']/CnPh", ref tempValue))
                    coolingPower = StaticUtils.StringToDouble(tempValue);
                if (xmlResults.queryStringValue("//family/variant[@selected='1']/HnPh", ref tempValue))
                    heatingPower = StaticUtils.StringToDouble(tempValue);
                if (xmlResults.queryStringValue("//family/variant[@selected='1']/CnDp", ref tempValue))
                    coolingPressureDrop = StaticUtils.StringToDouble(tempValue);
                if (xmlResults.queryStringValue("//family/variant[@selected='1']/HnDp", ref tempValue))
                    heatingPressureDrop = StaticUtils.StringToDouble(tempValue);
                if (xmlResults.queryStringValue("//family/variant[@selected='1']/CnQv", ref tempValue))
                    coolingFlow = StaticUtils.StringToDouble(tempValue);
                if (xmlResults.queryStringValue("//family/variant[@selected='1']/HnQv", ref tempValue))
                    heatingFlow = StaticUtils.StringToDouble(tempValue);

                // The CreateFamily document records the product class and ID together with the
                // QPD, DDQ and template paths set in initialize.
                if (xmlResults.createXmlFile("CreateFamily"))
                {
                    xmlResults.insertStringValue("QPDClass/Name",     classname);
                    xmlResults.insertStringValue("ProductID",         productID);
                    xmlResults.insertStringValue("QPD/Filename",      m_qpdFilePath);
                    xmlResults.insertStringValue("DDQ/Filename",      m_ddqFilePath);
                    xmlResults.insertStringValue("TemplateFolder",    m_templatePath);
                    xmlResults.insertStringValue("Application/Name",  "PelleTixRevit");
                }
                
                // The document is written into the caller's stream instead of a file.
                if (! xmlResults.saveXmlStream(xmlStream))
                {
                    MessageBox.Show("Can't save XML stream:\n" + xmlResults.errorDesc(), "PelleTix Revit Plugin", MessageBoxButtons.OK);
                    return false;
                }
            }

            return true;
        }

        // return session ID
        public string sessionID()
        {
            return m_sessionID;
        }

        // return product category
        public string productCategory()
        {
            return m_productCategory;
        }
 
        // check that view document can be used for placing component
        public bool checkValidView(UIDocument uiDoc)
        {
            // check that no family document
            if (uiDoc.Document.IsFamilyDocument)
            {
                MessageBox.Show("Command not allowed in family document", "PelleTix Revit Plugin", MessageBoxButtons.OK);
                return false;
            }

            // component is not suitable for elevations/sections        
            if (uiDoc.ActiveView.ViewType == ViewType.Elevation ||
                uiDoc.ActiveView.ViewType == ViewType.Section)
            {
                MessageBox.Show("This type of component cannot be placed in elevation or section view", "PelleTix Revit Plugin", MessageBoxButtons.OK);
                return false;
            }

            return true;
        }

        // unzips a multipart file and extracts needed file to save as fileNameToSave
        // (a single file can't be extracted from the unpacked file, because unzipping creates an
        // odd file name)
        public bool UnzipFile(string zipFileName, string fileNameToExtract, string fileNameToSave)
        {
            // Create the file to save the extracted data to
            FileStream fs = File.Create(fileNameToSave);

            Package zip = null;
            try
            {
                // Open the zip file
                zip = ZipPackage.Open(zipFileName, FileMode.Open, FileAccess.Read);
                bool hasMatch = false;
                // Get the package parts
                foreach (PackagePart part in zip.GetParts())
                {
                    // The match is a substring test on the part URI, and every matching part is
                    // appended to the same output stream, so several matches are concatenated.
                    if (part.Uri.ToString().Contains(fileNameToExtract))
                    {
                        hasMatch = true;
                        Stream s = part.GetStream();
                        s.CopyTo(fs);
                    }
                }

                if (! hasMatch)
                {
                    MessageBox.Show("Product data not found from zip file", "PelleTix Revit Plugin", MessageBoxButtons.OK);
                    return false;
                }
            }
            catch (Exception)
            {
                // Any exception while opening or copying is reduced to this one message, and the
                // step returns false.
                MessageBox.Show("Could not extract zip file", "PelleTix Revit Plugin", MessageBoxButtons.OK);
                return false;
            }
            finally
            {
                // Close the package
                if (zip != null)
                {
                    zip.Close();
                }
                fs.Close();
            }

            return true;
        }
    }
}
