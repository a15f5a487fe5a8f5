/*
 * Runs one session of a product configurator for Revit and turns its result into an input for
 * family creation. It also replaces a duct elbow with a bend silencer. initialize must run first:
 * it picks a working folder, either a local "Privoza" folder beside the assembly or a new temp
 * folder, and it creates a random session ID and a statistics queue. executeConfigurator starts
 * the external program and points it at that working folder. getResultsFromConfigurator then
 * downloads or reads output.xml and output.qpd, and createXmlForFamilyCreator writes a
 * "CreateFamily" XML from them. The bend-silencer methods all read the shared m_elbow field.
 * Dispose deletes the working folder and flushes the statistics queue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Security.Cryptography;
using System.Windows.Forms;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;

using Welvidor.RevitCommonUtils;
using MagiCADPluginStatistics;

namespace Welvidor.Privoza
{
    public partial class CMcConn : IDisposable
    {
        /// <summary>
        /// Only reached through Dispose(true); all real cleanup lives in uninitialize.
        /// </summary>
        private void releaseResources()
        {
            uninitialize();
        }

        /// <summary>
        /// Sets every path field, then the session ID, then the statistics object. The later
        /// methods depend on these fields, so it must succeed before executeConfigurator,
        /// getResultsFromConfigurator or createXmlForFamilyCreator run. Returns false after showing
        /// a message box if folder creation or session setup throws.
        /// </summary>
        public bool initialize()
        {
            // create template folder
            String templateFolder = Path.GetDirectoryName(this.GetType().Assembly.Location);
            // Family templates are expected in a FamilyTemplates subfolder beside the plugin
            // assembly.
            m_templateFolder = templateFolder + @"\FamilyTemplates";

            // The .ddq file is also looked up beside the assembly, not in the working folder.
            m_ddqFilePath  = Path.GetDirectoryName(this.GetType().Assembly.Location) + @"\MagiQpd.ddq";

            // create temp folder
            string testTempFolder = Path.GetDirectoryName(this.GetType().Assembly.Location) + @"\" + "Privoza";
            // Saved before the existence check, so the else branch can reset it to null.
            m_testTempFolder = testTempFolder;

            // An existing local Privoza folder is reused as the working folder. In that case
            // getResultsFromConfigurator skips the download, and uninitialize leaves the folder in
            // place.
            if (Directory.Exists(testTempFolder))
            {
                m_tempFolder = m_testTempFolder;
            }
            else
            {
                // Null here means download mode: results are fetched from the server, and the
                // folder is deleted on dispose.
                m_testTempFolder = null;
                try
                {
                    // Borrows the unique part of a temp file name for the folder name. For
                    // example, a temp file named tmpAB12.tmp gives a folder called lndtmpAB12
                    // under the temp path.
                    string fileName = Path.GetFileNameWithoutExtension(StaticUtils.getTempFileName());

                    string tempFolder = StaticUtils.getTempPath() + @"\lnd" + fileName;
                    m_tempFolder = tempFolder;
                    Directory.CreateDirectory(tempFolder);
                }
                catch (Exception e)
                {
                    // m_tempFolder may already hold a path here even though the folder was not
                    // created.
                    MessageBox.Show("Exception in CMcConn::initialize tempFolder:" + "\n" + e.Message, "Privoza Revit Plugin",
                        MessageBoxButtons.OK);
                    return false;
                }
            }

            // The configurator writes into, or the download lands in, these two paths, and both
            // sit in the working folder.
            m_xmlFilePath = m_tempFolder + @"\output.xml";
            m_qpdFilePath = m_tempFolder + @"\output.qpd";

            try
            {
                // 16 random bytes give a 128-bit session ID that identifies this run's results on
                // the server.
                byte[] randomBytes = new byte[16];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(randomBytes);
                }

                // BitConverter gives uppercase hex pairs joined by dashes. For example, bytes
                // 0x0A, 0xFF become "0A-FF".
                string hash       = BitConverter.ToString(randomBytes);

                // Removing the dashes leaves 32 hex characters, so "0A-FF" becomes "0AFF".
                m_sessionID = hash.Replace("-", null);

                // intialize DB with statistics
                initializeStatsDB();
            }
            catch (Exception e)
            {
                // A failure in the statistics setup is also reported under the SessionID label,
                // because both steps share this try block.
                MessageBox.Show("Exception in CMcConn::initialize SessionID:" + "\n" + e.Message, "Privoza Revit Plugin",
                    MessageBoxButtons.OK);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts the configurator executable with the working folder as its argument. It then
        /// blocks on a modal CFakeDialog that is given the process, and the process's Exited event
        /// is routed to that dialog's handler. Returns false only if the process fails to start. It
        /// returns true once the dialog closes, whatever the configurator did.
        /// </summary>
        public bool executeConfigurator (string configuratorPath, string configuratorName, string processWindowTitle)
        {
            Process p = new Process();
            CFakeDialog fakeDialog = new CFakeDialog();

            try
            {
                // The executable is started directly rather than through the shell.
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.FileName = configuratorPath;

                // The folder is quoted so that paths with spaces reach the configurator as one
                // argument. Example: -magicad "C:\Temp\lndtmpAB12".
                String arg = "-magicad " + "\"" + m_tempFolder + "\"";
                p.StartInfo.Arguments = arg;

                // Process raises Exited only when EnableRaisingEvents is true.
                p.EnableRaisingEvents = true;
                p.Exited += new EventHandler(fakeDialog.configuratorExited);
                p.Start();
            }
            catch (Exception e)
            {
                MessageBox.Show("Process exception:" + "\n" + e.Message, "Privoza Revit Plugin", MessageBoxButtons.OK);
                return false;
            }

            // init comes after Start, so the dialog receives a running process.
            fakeDialog.init(p, configuratorName, processWindowTitle);
            fakeDialog.ShowDialog();

            return true;
        }

        /// <summary>
        /// Gets output.xml and output.qpd into the working folder, then checks the XML for an error
        /// or warning. Returns false on a download failure, an unreadable file, an error, a user
        /// cancel, or a declined warning.
        /// </summary>
        public bool getResultsFromConfigurator(string configuratorURL)
        {
            // Downloads only when a URL is given and no local test folder is in use. Otherwise the
            // files already in the working folder are read as they are.
            if (null != configuratorURL && null == m_testTempFolder)
            {
                string urlWithID = null;
                WebClient client = null;

                try
                {
                    // The session ID is appended straight to the URL, so configuratorURL must
                    // already end where the ID belongs. For example, "…/results/" plus "0AFF…"
                    // plus ".xml".
                    urlWithID = configuratorURL + m_sessionID;

                    client = new WebClient();

                    client.DownloadFile(urlWithID + ".xml", m_xmlFilePath);
                    // Waits half a second between the two downloads.
                    Thread.Sleep(500);
                    client.DownloadFile(urlWithID + ".qpd", m_qpdFilePath);
                }
                catch (WebException webE)
                {
                    // A server "Not Found" reply is taken to mean the configurator exported
                    // nothing. It is detected only by the exception message text.
                    if (webE.Message.Contains("Not Found"))
                    {
                        MessageBox.Show("No products were exported", "Privoza Revit Plugin", MessageBoxButtons.OK);
                    }
                    else
                    {
                        MessageBox.Show("Connection error:" + "\n" + webE.Message, "Privoza Revit Plugin", MessageBoxButtons.OK);
                    }
                    return false;
                }
                catch (Exception e)
                {
                    MessageBox.Show("Exception in CMcConn::getResultsFromConfigurator:" + "\n" + e.Message, "Privoza Revit Plugin", 
                                    MessageBoxButtons.OK);
                    return false;
                }
            }

            // The parser is disposed on every return path through the using block.
            using (CXmlParser parser = new CXmlParser())
            {
                if (!parser.openXmlForRead(m_xmlFilePath))
                {
                    MessageBox.Show("Can't open XML:\n" + parser.errorDesc(), "Privoza Revit Plugin", MessageBoxButtons.OK);
                    return false;
                }

                // check for error
                string errorString   = string.Empty;
                string warningString = string.Empty;

                // The XPath "//error" matches an error element anywhere in the document. Any
                // non-empty text aborts the run.
                parser.queryStringValue("//error", ref errorString);
                if (errorString != string.Empty)
                {
                    MessageBox.Show(errorString, "Privoza Revit Plugin", MessageBoxButtons.OK);
                
                    return false;
                }

                parser.queryStringValue("//warning", ref warningString);
                // A user cancel arrives as a warning containing this phrase. It ends the run
                // quietly, without a message box.
                if (warningString.Contains("cancelled by the user"))
                {
                    // cancelled by the user
                    return false;
                }

                // Other warnings are shown, and the user decides whether the run continues.
                if (warningString != string.Empty)
                {
                    DialogResult dialogResult = MessageBox.Show(warningString + "\n\nContinue?", "Privoza Revit Plugin",
                        MessageBoxButtons.YesNo);

                    if (dialogResult == DialogResult.No)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the device from output.xml and fills the ref parameters. It then writes a
        /// CreateFamily XML into xmlStream with the product name and code, the .qpd and .ddq paths,
        /// and the template folder. Two input forms are handled: without a qpdManufacturerProdId
        /// attribute, the device goes through addDeviceFromXMLToDatabase; with it, performance
        /// values are read and product data comes from getQpdProductData.
        /// </summary>
        public bool createXmlForFamilyCreator(ref System.IO.Stream xmlStream, ref double flow, 
                                              ref double coolingPower, ref double heatingPower, 
                                              ref double coolingFlow, ref double heatingFlow,
                                              ref double coolingPressureDrop, ref double heatingPressureDrop)
        {
            using (CXmlParser parser = new CXmlParser())
            {
                // The open result is not checked here; a failed open shows up as the missing
                // //device message below.
                parser.openXmlForRead(m_xmlFilePath);

                if (parser.navigatorToElement("//device") == null)
                {
                    MessageBox.Show("Cannot find product data from output.xml", "Privoza Revit Plugin", MessageBoxButtons.OK);
                    return false;
                }

                // Both values are filled by whichever branch runs below and then written into the
                // output XML.
                string productCode       = null;
                string productName       = null;

                // The branch depends on whether the device element carries a qpdManufacturerProdId
                // attribute.
                if (!parser.queryStringValue("//device/@qpdManufacturerProdId", ref productCode))
                {
                    // qpd xml
                    if (!addDeviceFromXMLToDatabase(ref productCode, ref productName))
                    {
                        return false;
                    }
                }
                else
                {
                    // val is reused for each attribute. A ref parameter changes only when its
                    // attribute exists, so the caller's initial values act as defaults. Example:
                    // with no heating_power_W attribute, heatingPower keeps what the caller
                    // passed.
                    string val = null;
                    // airflow calculation
                    if (parser.queryStringValue("//device/@airflow_ls", ref val))
                    {
                        // The attribute text is converted with StaticUtils.StringToDouble, for
                        // example airflow_ls="120.5" gives flow 120.5.
                        flow = StaticUtils.StringToDouble(val);
                    }
                    // cooling power
                    if (parser.queryStringValue("//device/@cooling_power_W", ref val))
                    {
                        coolingPower = StaticUtils.StringToDouble(val);
                    }
                    // heating power
                    if (parser.queryStringValue("//device/@heating_power_W", ref val))
                    {
                        heatingPower = StaticUtils.StringToDouble(val);
                    }
                    // cooling flow
                    if (parser.queryStringValue("//device/@cooling_flow_ls", ref val))
                    {
                        coolingFlow = StaticUtils.StringToDouble(val);
                    }
                    // heating flow
                    if (parser.queryStringValue("//device/@heating_flow_ls", ref val))
                    {
                        heatingFlow = StaticUtils.StringToDouble(val);
                    }
                    // cooling pressure drop
                    if (parser.queryStringValue("//device/@cooling_pdrop_pa", ref val))
                    {
                        coolingPressureDrop = StaticUtils.StringToDouble(val);
                    }
                    // heating pressure drop
                    if (parser.queryStringValue("//device/@heating_pdrop_pa", ref val))
                    {
                        heatingPressureDrop = StaticUtils.StringToDouble(val);
                    }

                    // getQpdProductData fills the product code and name that the CreateFamily XML
                    // needs.
                    if (!getQpdProductData(ref productCode, ref productName))
                    {
                        return false;
                    }
                }

                // create xml for family creator
                if (parser.createXmlFile("CreateFamily"))
                {
                    // These values are inserted only when createXmlFile succeeds, but
                    // saveXmlStream below runs either way.
                    parser.insertStringValue("QPDClass/Name",   productName);
                    parser.insertStringValue("ProductID",       productCode);
                    parser.insertStringValue("QPD/Filename",    m_qpdFilePath);
                    parser.insertStringValue("DDQ/Filename",    m_ddqFilePath);
                    parser.insertStringValue("TemplateFolder",  m_templateFolder);
                    parser.insertStringValue("Application/Name", "Privoza");
                }
                // The stream is supplied by the caller, which reads the family-creation request
                // from it after a true return.
                if (!parser.saveXmlStream(xmlStream))
                {
                    MessageBox.Show("Can't save XML stream:\n" + parser.errorDesc(), "Privoza Revit Plugin", MessageBoxButtons.OK);
                    return false;
                }
            }

            return true;
        }

       /// <summary>
       /// Appends one item of ItemSize bytes to an unmanaged array held in *Item, whose count is in
       /// *ni. It grows the block, copies NewItem into the new last slot and increments the count.
       /// Returns 0 on success, -1 for a null pointer or non-positive size, and -2 when allocation
       /// returns null. Example: with ItemSize 8 and *ni 3, the block is resized to 32 bytes, the
       /// item is copied to offset 24, and *ni becomes 4.
       /// </summary>
       unsafe public int BinTableAppend(void** Item, Int32* ni, int ItemSize, void* NewItem)
        {
            ulong address;

            // These argument checks run before any memory is touched.
            if (null == Item || null == ni || 0 >= ItemSize || null == NewItem)
            {
                return -1;
            }

            // A non-null block is resized to hold *ni + 1 items. A null block starts with room for
            // one item, so *ni is expected to be 0 in that case.
            if (0 != (address = (ulong)(*Item)))
            {
                (*Item) = (void*)Module1.realloc(address, (ulong)(ItemSize * (*ni + 1)));
            }
            else
            {
                (*Item) = (void*)Module1.malloc((ulong)ItemSize);
            }
            // A zero address after the allocation call means no memory was obtained.
            if (0 == (address = (ulong)(*Item)))
            {
                return -2;
            }
            // Slot *ni starts at byte offset *ni × ItemSize from the block start.
            Module1.memmove((long)address + (*ni * ItemSize), NewItem, (ulong)ItemSize);

            *ni += 1;
                
            return 0;
        }

        /// <summary>
        /// Same 32-character hex ID that is appended to the download URLs.
        /// </summary>
        public string sessionID()
        {
            return m_sessionID;
        }

        /// <summary>
        /// Deletes the working folder recursively unless it is the local test folder. An
        /// IOException during the delete is ignored, so the statistics flush below still runs.
        /// </summary>
        private void uninitialize()
        {
            try
            {
                if (null != m_tempFolder && !m_tempFolder.Equals(m_testTempFolder))
                {
                    Directory.Delete(m_tempFolder, true);
                }
            }
            catch (IOException)
            {
            }

            // submit list of statistics to server
            closeStatsDB();
        }

        /// <summary>
        /// Replaces m_elbow with an instance of the given silencer type. It creates the instance at
        /// a placeholder point, asks the user for the flow direction, turns the silencer to match
        /// the elbow, and then deletes the elbow and joins the silencer to the ducts. Returns a
        /// one-element list, or null when any step fails or m_elbow is unset.
        /// </summary>
        private List<Element> installBendSilencer(Autodesk.Revit.ApplicationServices.Application app, UIDocument uiDoc, FamilySymbol familySymbol)
        {
            List<Element> silencerList = new List<Element>(); 

            if (null == m_elbow)
            {
                return null;
            }

            // Revit requires a family symbol to be activated before instances of it can be placed.
            familySymbol.Activate();
   
            // create silencer instnace
            FamilyInstance silencerInstance = familySymbol.Document.Create.NewFamilyInstance(new XYZ(-1000, -1000, 0), familySymbol, StructuralType.NonStructural);
            if (null == silencerInstance)
            {
                return null;
            }

            // update doc
            familySymbol.Document.Regenerate();

            // Stays null if the silencer has no distinguishable longer end; alignSilencer then
            // never reads it.
            XYZ flowDir = null;

            // Connector positions must be current, so the Regenerate above is needed before this
            // call.
            if (!getFlowDirection(uiDoc, silencerInstance, ref flowDir))
            {
                return null;
            }

            // align silencer to bend
            if (!alignSilencer(silencerInstance, flowDir))
            {
                return null;
            }

            if (!connectBendSilencer(silencerInstance))
            {
                return null;
            }

            silencerList.Add(silencerInstance);

            return silencerList;
        }

        /// <summary>
        /// Moves the silencer onto the elbow's location point and rotates it to the elbow's end
        /// directions. If one end of the silencer is longer, it then turns the silencer until that
        /// end's connector faces flowDir. It first tries a half turn, then up to eleven quarter
        /// turns. Returns false if moving or the initial rotation fails, or if no orientation
        /// matches.
        /// </summary>
        private bool alignSilencer(FamilyInstance silencer, XYZ flowDir)
        {
            // move silencer to place
            LocationPoint lp = (LocationPoint)m_elbow.Location;

            // The elbow's insertion point becomes the silencer's position.
            if (!CInstanceCreator.moveTo(silencer, lp.Point))
            {
                return false;
            }

            // get the end connectors of the bend
            List<Connector> bendConnectors = this.getEndConnectors(m_elbow);

            // rotate silencer to init position
            if (!CInstanceCreator.rotateInstance(silencer, bendConnectors))
            {
                return false;
            }

            // Filled only when the two ends differ in length.
            Connector longerEndConnector = null;
         
            // When both ends are about the same length, direction does not matter and the initial
            // rotation is kept.
            if (getLongerEndConnector(silencer, ref longerEndConnector))
            {
                // The longer end already points along the flow, so no further turn is needed.
                if (longerEndConnector.CoordinateSystem.BasisZ.IsAlmostEqualTo(flowDir))
                {
                    return true;
                }

                // rotate 180 degrees
                CInstanceCreator.rotateInstance(silencer, flowDir, Math.PI);
                // Regeneration refreshes connector coordinates, so the check below sees the
                // rotated state.
                silencer.Document.Regenerate();

                // Counts quarter turns. Since the loop continues while j ≤ 10, at most 11 turns
                // are tried.
                int j = 0;

                // The end connectors are fetched once, before the loop begins.
                List<Connector> silencerConnectors = this.getEndConnectors(silencer);

                if (!longerEndConnector.CoordinateSystem.BasisZ.IsAlmostEqualTo(flowDir))
                {
                    do
                    {
                        // rotate 90 degrees around an axis perpendicular to the silencer ends
                        XYZ anotherRotAxis = silencerConnectors[0].CoordinateSystem.BasisZ.CrossProduct(silencerConnectors[1].CoordinateSystem.BasisZ);
                        // The cross product of the two end directions is perpendicular to both
                        // ends. Turning about it swings the ends within the bend's plane.
                        CInstanceCreator.rotateInstance(silencer, anotherRotAxis, Math.PI * 0.5);
                        silencer.Document.Regenerate();

                        j++;
                    } while (j <= 10 && !longerEndConnector.CoordinateSystem.BasisZ.IsAlmostEqualTo(flowDir));

                    // j reaches 11 only when every tried turn failed to match the flow direction.
                    if (j > 10)
                    {
                        return false;
                    }
                }

            }
            return true;
        }

        /// <summary>
        /// True only for a duct accessory whose two end connectors are not parallel. It checks this
        /// on a temporary instance placed at a placeholder point, which is deleted again on every
        /// path after it is created. Example: end directions (1,0,0) and (-1,0,0) have a zero cross
        /// product, so the part is straight. Directions (1,0,0) and (0,1,0) give length 1, so it is
        /// a bend.
        /// </summary>
        private bool isBendSilencer(FamilySymbol familySymbol)
        {
            if (familySymbol.Category.Id.IntegerValue != (int)BuiltInCategory.OST_DuctAccessory)
            {
                return false;
            }

            // temp fitting in order to check if turn silencer is applicable
            familySymbol.Activate();

            FamilyInstance instance = familySymbol.Document.Create.NewFamilyInstance(new XYZ(-1000, -1000, 0), familySymbol, StructuralType.NonStructural);
            if (null == instance)
            {
                return false;
            }

            instance.Document.Regenerate();

            List<Connector> conList = getEndConnectors(instance);
            if (null == conList)
            {
                familySymbol.Document.Delete(instance.Id);
                return false;
            }

            // A cross-product length below 0.0001 means the ends are parallel or opposite.
            if (conList[0].CoordinateSystem.BasisZ.CrossProduct(conList[1].CoordinateSystem.BasisZ).GetLength() < 0.0001)
            {
                // straight
                familySymbol.Document.Delete(instance.Id);
                return false;
            }

            // delete the temp fitting
            familySymbol.Document.Delete(instance.Id);

            return true;
        }

        /// <summary>
        /// Compares the distances from the insertion point to each end connector and returns the
        /// farther one. Returns false when the instance has no location point, lacks exactly two
        /// end connectors, or the distances differ by no more than the tolerance. Example:
        /// distances 0.2 and 0.5 select index 1.
        /// </summary>
        private bool getLongerEndConnector(FamilyInstance silencer, ref Connector con)
        {
            LocationPoint lp = silencer.Location as LocationPoint;
            if (null == lp)
            {
                return false;
            }

            List<Connector> endConnectors = this.getEndConnectors(silencer);
            if (null == endConnectors)
            {
                return false;
            }

            double distance0 = lp.Point.DistanceTo(endConnectors[0].Origin);
            double distance1 = lp.Point.DistanceTo(endConnectors[1].Origin);

            // Differences within this tolerance count as ends of equal length.
            if (Math.Abs(Math.Abs(distance0) - Math.Abs(distance1)) > 0.00328084)
            {
                int index = 0;

                if (distance0 < distance1)
                {
                    index = 1;
                }

                // assume that connectors[index] face the longer end
                con = endConnectors[index];

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null unless there are exactly two End connectors. Callers index [0] and [1], so
        /// either a null check or a two-ended part is assumed.
        /// </summary>
        private List<Connector> getEndConnectors(FamilyInstance instance)
        {
            List<Connector> connectors = new List<Connector>();

            foreach (Connector con in instance.MEPModel.ConnectorManager.Connectors)
            {
                if (con.ConnectorType == ConnectorType.End)
                {
                    connectors.Add(con);
                }
            }

            if (2 != connectors.Count)
            {
                return null;
            }

            return connectors;
        }

        /// <summary>
        /// If the silencer has a longer end, it finds the ducts next to the elbow's two ends. It
        /// then asks the user to pick one, repeating until the pick is one of those ducts. Esc
        /// deletes the silencer and returns false. In every other case it returns true, with
        /// flowDir set only on the longer-end path.
        /// </summary>
        private bool getFlowDirection(UIDocument uiDoc, FamilyInstance silencer, ref XYZ flowDir)
        {
            Connector conDuct = null;

            List<Connector> endConnectors;

            Connector longerEndConnector = null;

            Element el;
            if (getLongerEndConnector(silencer, ref longerEndConnector))
            {
                // m_elbow is assumed to have two end connectors here.
                endConnectors = getEndConnectors(m_elbow);

                // Either neighbour may be null when no duct is found on that side; the checks
                // below allow for that.
                Connector con0 = getNeighbourDuctConnector(endConnectors[0]);
                Connector con1 = getNeighbourDuctConnector(endConnectors[1]);

                using (CSelection mcSel = new CSelection(uiDoc))
                {
                    mcSel.addFilter(BuiltInCategory.OST_DuctCurves);

                    do
                    {
                        el = mcSel.selectElement("Select an adjacent duct to show flow direction");

                        if (null == el)
                        {
                            // esc
                            silencer.Document.Delete(silencer.Id);
                            return false;
                        }
                        
                        // A pick is matched by element ID against the owners of the two
                        // neighbouring duct connectors.
                        if (null != con0 && el.Id.IntegerValue == con0.Owner.Id.IntegerValue)
                        {
                            conDuct = con0;
                        }

                        if (null != con1 && el.Id.IntegerValue == con1.Owner.Id.IntegerValue)
                        {
                            conDuct = con1;
                        }


                        if (null == conDuct)
                        {
                            MessageBox.Show("Please, select an adjacent duct to show flow direction", "Privoza Revit Plugin", MessageBoxButtons.OK);
                        }
                        else
                        {
                            // A connector's BasisZ points out of its owner toward the joint, so
                            // the negation points from the joint back into the selected duct.
                            flowDir = conDuct.CoordinateSystem.BasisZ.Negate();
                        }

                    } while (null == conDuct);
                }
            }
           

            return true;
        }

        /// <summary>
        /// Starting from a connector on the elbow, it looks at what is attached. It returns a
        /// directly attached duct's end connector. When a duct fitting sits in between, it returns
        /// the end connector of a duct on the fitting's far side. Returns null if neither is found.
        /// </summary>
        private Connector getNeighbourDuctConnector(Connector con)
        {
            foreach (Connector conRef in con.AllRefs)
            {
                // duct connector
                if (conRef.ConnectorType == ConnectorType.End)
                {
                    if (conRef.Owner.Category.Id.IntegerValue == (int)BuiltInCategory.OST_DuctCurves)
                    {
                        return conRef;
                    }
                    else if (conRef.Owner.Category.Id.IntegerValue == (int)BuiltInCategory.OST_DuctFitting)
                    {
                        // duct fitting connector
                        FamilyInstance fitting = conRef.Owner as FamilyInstance;
                        if (null != fitting)
                        {
                            foreach (Connector fittingCon in fitting.MEPModel.ConnectorManager.Connectors)
                            {
                                if (fittingCon.ConnectorType == ConnectorType.End)
                                {
                                    foreach (Connector neighbourFittingCon in fittingCon.AllRefs)
                                    {
                                        if (neighbourFittingCon.ConnectorType == ConnectorType.End &&
                                            neighbourFittingCon.Owner.Id.IntegerValue != con.Owner.Id.IntegerValue &&
                                            neighbourFittingCon.Owner.Category.Id.IntegerValue == (int)BuiltInCategory.OST_DuctCurves)
                                        {
                                            return neighbourFittingCon;
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }

            return null;
        }

        /// <summary>
        /// Collects the neighbouring duct connectors before deleting the elbow, because
        /// connectivity is lost after deletion. It then deletes the element still attached to each
        /// duct end, joins the silencer's nearer end to each duct, and adds a transition where
        /// sizes differ. Returns false with a message if any connection step throws.
        /// </summary>
        private bool connectBendSilencer(FamilyInstance silencer)
        {
            Document doc = silencer.Document;

            Connector ductCon0;
            Connector silencerCon;
            Connector ductCon1;

            Connector silencerCon1;

            // delete the bend elbow
            List<Connector> endConnectors = getEndConnectors(m_elbow);
            ductCon0 = getNeighbourDuctConnector(endConnectors[0]);
            ductCon1 = getNeighbourDuctConnector(endConnectors[1]);
            // Deleted only after both neighbours are known.
            doc.Delete(m_elbow.Id);

            // delete temp fittings
            if (null != ductCon0)
            {
                // After the elbow is gone, an End connector on another element still attached here
                // belongs to an intermediate fitting. It is deleted so the duct end is free to
                // meet the silencer.
                foreach (Connector conRef in ductCon0.AllRefs)
                {
                    if (conRef.ConnectorType == ConnectorType.End &&
                        conRef.Owner.Id.IntegerValue != ductCon0.Owner.Id.IntegerValue)
                    {
                        doc.Delete(conRef.Owner.Id);
                        break;
                    }
                }
            }

            if (null != ductCon1)
            {
                foreach (Connector conRef in ductCon1.AllRefs)
                {
                    if (conRef.ConnectorType == ConnectorType.End &&
                        conRef.Owner.Id.IntegerValue != ductCon1.Owner.Id.IntegerValue)
                    {
                        doc.Delete(conRef.Owner.Id);
                        break;
                    }
                }
            }
           
            // Regeneration settles the deletions before connector origins are read and changed.
            doc.Regenerate();

            try
            {
                List<Connector> silencerEndConnectors = getEndConnectors(silencer);

                // connect the silencer to the first end of the bend
                if (null != ductCon0)
                {
                    silencerCon = null;

                    // The silencer end nearer to this duct end is the one joined to it.
                    if (silencerEndConnectors[0].Origin.DistanceTo(ductCon0.Origin) <
                        silencerEndConnectors[1].Origin.DistanceTo(ductCon0.Origin))
                    {
                        silencerCon = silencerEndConnectors[0];
                    }
                    else
                    {
                        silencerCon = silencerEndConnectors[1];
                    }

                    // Moving the duct connector's origin stretches or shortens the duct so its end
                    // meets the silencer.
                    ductCon0.Origin = silencerCon.Origin;
                    doc.Regenerate();

                    silencerCon.ConnectTo(ductCon0);

                    // adjust vertices
                    bool transitionRequired = false;

                    // Sizes are compared after rounding to 5 decimals, so tiny differences need no
                    // transition. Example: radii 0.3280839 and 0.3280842 both round to 0.32808.
                    if (silencerCon.Shape == ConnectorProfileType.Round)
                    {
                        if (Math.Round(silencerCon.Radius, 5) != Math.Round(ductCon0.Radius, 5))
                        {
                            transitionRequired = true;
                        }
                    }
                    else if (silencerCon.Shape == ConnectorProfileType.Rectangular)
                    {
                        if (Math.Round(silencerCon.Width, 5) != Math.Round(ductCon0.Width, 5) ||
                            Math.Round(silencerCon.Height, 5) != Math.Round(ductCon0.Height, 5))
                        {
                            transitionRequired = true;
                        }
                    }

                    // create transiition fitting
                    if (transitionRequired)
                    {
                        // The transition joins the duct end to the silencer end when their sizes
                        // differ.
                        doc.Create.NewTransitionFitting(ductCon0, silencerCon);
                    }
                }
                
                // connect the silencer to the second end of the bend
                if (null != ductCon1)
                {
                    // The second side repeats the first-side steps with ductCon1.
                    silencerCon1 = null;

                    if (silencerEndConnectors[0].Origin.DistanceTo(ductCon1.Origin) <
                        silencerEndConnectors[1].Origin.DistanceTo(ductCon1.Origin))
                    {
                        silencerCon1 = silencerEndConnectors[0];
                    }
                    else
                    {
                        silencerCon1 = silencerEndConnectors[1];
                    }

                    ductCon1.Origin = silencerCon1.Origin;
                    doc.Regenerate();

                    silencerCon1.ConnectTo(ductCon1);

                    // adjust vertices
                    bool transitionRequired = false;

                    if (silencerCon1.Shape == ConnectorProfileType.Round)
                    {
                        if (Math.Round(silencerCon1.Radius, 5) != Math.Round(ductCon1.Radius, 5))
                        {
                            transitionRequired = true;
                        }
                    }
                    else if (silencerCon1.Shape == ConnectorProfileType.Rectangular)
                    {
                        if (Math.Round(silencerCon1.Width, 5) != Math.Round(ductCon1.Width, 5) ||
                            Math.Round(silencerCon1.Height, 5) != Math.Round(ductCon1.Height, 5))
                        {
                            transitionRequired = true;
                        }
                    }

                    // create transition fitting
                    if (transitionRequired)
                    {
                        doc.Create.NewTransitionFitting(ductCon1, silencerCon1);
                    }
                }
            }
            catch  (Exception)           
            {
                // Any exception from connecting or creating a transition ends up here.
                MessageBox.Show("Can't connect the silencer", "Privoza Revit Plugin", MessageBoxButtons.OK);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the statistics queue bound to the live telemetry server; records are sent when
        /// closeStatsDB flushes the queue.
        /// </summary>
        private void initializeStatsDB()
        {
            m_DBPluginStats = new MagiCADPluginStatistics.MagiCADPluginStatistics();
            m_DBPluginStats.Initialize(TelemetryServer.LIVE);
        }

        /// <summary>
        /// Queues one insert record with the product and variant codes, the Revit version number
        /// and the plugin version. CountryCode is left empty.
        /// </summary>
        private void addInsertStats(UIDocument uiDoc, string productCode, string productVariantCode)
        {
            PluginInsertStats stats = new PluginInsertStats();
            stats.ManufacturerName = "Privoza";
            stats.Platform         = "Revit";
            stats.PlatformVersion  = uiDoc.Application.Application.VersionNumber;
            stats.PluginName       = "Privoza Revit Plugin";
            stats.PluginVersion    = StaticUtils.getPluginVersion(this);
            stats.ProductCode      = productCode;
            stats.VariantCode      = productVariantCode;
            stats.CountryCode      = string.Empty;

            m_DBPluginStats.AddInsertStats(stats);
        }

        /// <summary>
        /// The null check covers an initialize that failed before the statistics object was
        /// created.
        /// </summary>
        private void closeStatsDB()
        {
            if (null != m_DBPluginStats)
            {
                m_DBPluginStats.FlushQueue();
            }
        }

        // private data members 
        String m_sessionID;
        /// <summary>
        /// Working folder for output.xml and output.qpd, deleted on dispose unless it equals
        /// m_testTempFolder.
        /// </summary>
        String m_tempFolder;
        /// <summary>
        /// Non-null only when a local Privoza folder beside the assembly exists; this turns off
        /// download and deletion.
        /// </summary>
        String m_testTempFolder;
        String m_templateFolder;
        String m_ddqFilePath;
        String m_xmlFilePath;
        String m_qpdFilePath;

        /// <summary>
        /// The elbow to be replaced by a silencer; installBendSilencer, alignSilencer and
        /// connectBendSilencer all read it.
        /// </summary>
        FamilyInstance m_elbow;

        /// <summary>
        /// Set by initializeStatsDB and flushed by closeStatsDB.
        /// </summary>
        MagiCADPluginStatistics.MagiCADPluginStatistics m_DBPluginStats;
        #region IDisposable Members

        /// <summary>
        /// Managed cleanup runs only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                releaseResources();
            }
        }

        /// <summary>
        /// Finalization is suppressed because cleanup has already run.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

    }
}
