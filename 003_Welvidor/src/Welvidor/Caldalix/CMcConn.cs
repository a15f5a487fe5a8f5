using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Net;

using Microsoft.Win32;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using System.Reflection;


using Welvidor;
using Welvidor.RevitCommonUtils;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.Utils;

namespace Welvidor.Caldalix
{
	public partial class CMcConn : IDisposable
	{
		private string m_configuratorResponseUrl;
		private string m_configuratorUrl;
		private string m_sessionId;

		private string m_tempFolder;
		private string m_testTempFolder;
		private string m_xmlFilePath;
		private string m_qpdFilePath;
		private string m_ddqFilePath;
		private string m_templatePath;

		private Autodesk.Revit.ApplicationServices.Application m_app;
		private Document m_project;
		MagiCADPluginStatistics.MagiCADPluginStatistics m_DBPluginStats;

		public CMcConn()
		{
			m_app = null;
			m_project = null;
			m_configuratorResponseUrl = null;
			m_configuratorUrl = null;
			m_sessionId = null;
			m_tempFolder = null;
			m_testTempFolder = null;
			m_xmlFilePath = null;
			m_qpdFilePath = null;
			m_ddqFilePath = null;
			m_templatePath = null;
		}

		public CMcConn(Autodesk.Revit.ApplicationServices.Application app, Document doc)
		{
			m_app = app;
			m_project = doc;
			m_configuratorResponseUrl = null;
			m_configuratorUrl = null;
			m_sessionId = null;
			m_tempFolder = null;
			m_testTempFolder = null;
			m_xmlFilePath = null;
			m_qpdFilePath = null;
			m_ddqFilePath = null;
			m_templatePath = null;
		}

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                uninitialize();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        public bool initialize()
        {
            string assemblyFolder = Path.GetDirectoryName(GetType().Assembly.Location);

            m_templatePath = assemblyFolder + "\\FamilyTemplates";
            m_ddqFilePath = assemblyFolder + "\\MagiQpd.ddq";

            if (!readRegistry())
                return false;

            if (!buildSessionId())
                return false;

			m_testTempFolder = Path.GetDirectoryName(GetType().Assembly.Location) + "\\" + "Caldalix";
			if (Directory.Exists(m_testTempFolder)) {
				m_tempFolder = m_testTempFolder;
			} else {
				m_testTempFolder = null;
				try {
                    string temp = Path.GetFileNameWithoutExtension(StaticUtils.getTempFileName());
					m_tempFolder = StaticUtils.getTempPath() + temp;
					Directory.CreateDirectory(m_tempFolder);
				} catch (System.Exception e) {
					MessageBox.Show("Exception in CMcConn::initialize tempFolder:\n" + e.Message, "Caldalix Revit Plugin", MessageBoxButtons.OK);
					return false;
				}
			}
			
			m_xmlFilePath = m_tempFolder + "\\output.xml";
			m_qpdFilePath = m_tempFolder + "\\output.qpd";

            initializeStatsDB();

            return true;
		}

        //---------------------------------------------------------------------
        public bool executeWebConfigurator(string configuratorName, string command, string url, string title, string exportButtonText)
        {
            Process process = new Process();
            string exePath = null;
            CFakeDialog fakeDialog = new CFakeDialog();

			try {
				exePath = Path.GetDirectoryName(GetType().Assembly.Location);

				process.StartInfo.UseShellExecute = false;
				process.StartInfo.FileName = exePath + "\\" + configuratorName;
				process.StartInfo.Arguments = command + " \"" + url + "\" \"" + title + "\" \"" + exportButtonText + "\"";
				process.EnableRaisingEvents = true;
				process.Exited += new EventHandler(fakeDialog.configuratorExited);
				process.Start();

			} catch (System.Exception e) {
				MessageBox.Show("Process exception:\n" + e.Message, "Caldalix Revit Plugin", MessageBoxButtons.OK);
				return false;
			}

			fakeDialog.init(process, configuratorName, title);
			fakeDialog.ShowDialog();

			// return according to process result code
			if (process.ExitCode == 0) {
				return false;
			} else {
				return true;
			}
        }


		public bool getResultsFromConfigurator()
		{
			try {
				if (null == m_testTempFolder) {
					string downloadUrl = m_configuratorResponseUrl + m_sessionId;

					WebClient webClient = new WebClient();
					webClient.DownloadFile(downloadUrl + ".xml", m_xmlFilePath);
					webClient.DownloadFile(downloadUrl + ".qpd", m_qpdFilePath);
				}
			}

			catch (WebException e) {
				if (e.Message.Contains("Not Found")) {
					MessageBox.Show("No products were exported", "Caldalix Revit Plugin", MessageBoxButtons.OK);
				} else {
					MessageBox.Show("Connection error:\n" + e.Message, "Caldalix Revit Plugin", MessageBoxButtons.OK);
				}

				return false;
			}

			catch (System.Exception e) {
				MessageBox.Show("Exception in CMcConn::getResultsFromConfigurator:\n" + e.Message, "Caldalix Revit Plugin", MessageBoxButtons.OK);
				return false;
			}

			using (CXmlParser xmlParser = new CXmlParser()) {
				if (!xmlParser.openXmlForRead(m_xmlFilePath)) {
					MessageBox.Show("There are no products selected for the export", "Caldalix Revit Plugin", MessageBoxButtons.OK);
					return false;
				}

				string errorText = String.Empty;
				string warningText = String.Empty;
				// gets configurator error and warning, if any exist
				xmlParser.queryStringValue("//error", ref errorText);
				if (errorText != String.Empty) {
					MessageBox.Show(errorText, "Caldalix Revit Plugin", MessageBoxButtons.OK);
					return false;
				}

				xmlParser.queryStringValue("//warning", ref warningText);
				if (warningText != String.Empty) {
					MessageBox.Show(warningText, "Caldalix Revit Plugin", MessageBoxButtons.OK);
					return false;
				}

				if (xmlParser.navigatorToElement("//device") == null) {
					MessageBox.Show("There are no products selected for the export", "Caldalix Revit Plugin", MessageBoxButtons.OK);
					return false;
				}

				return true;
			}
		}

		public string configuratorResponseUrl
		{
			get { return m_configuratorResponseUrl; }
		}

		public string configuratorUrl
		{
			get { return m_configuratorUrl; }
		}

		public string sessionId
		{
			get { return m_sessionId; }
		}

		private bool createXmlForFamilyCreator(CXmlParser xmlParser, ref Stream familyXml)
		{
			string qpdClass = null;
			string productId = null;

			xmlParser.queryStringValue("//qpd_class", ref qpdClass);
			xmlParser.queryStringValue("//product_id", ref productId);

			if (string.IsNullOrEmpty(qpdClass) || string.IsNullOrEmpty(productId)) {
				MessageBox.Show("Product data missing from export file.", "Caldalix Revit Plugin", MessageBoxButtons.OK);
				return false;
			}

			using (CXmlParser xml = new CXmlParser())
			{
				if (xml.createXmlFile("CreateFamily"))
				{
					xml.insertStringValue("QPDClass/Name", qpdClass);
					xml.insertStringValue("ProductID", productId);
					xml.insertStringValue("QPD/Filename", m_qpdFilePath);
					xml.insertStringValue("DDQ/Filename", m_ddqFilePath);
					xml.insertStringValue("TemplateFolder", m_templatePath);
					xml.insertStringValue("Application/Name", "Caldalix");
				}

				if (!xml.saveXmlStream(familyXml)) {
					MessageBox.Show("Can't save XML stream:\n" + xml.errorDesc(), "Caldalix Revit Plugin", MessageBoxButtons.OK);
					return false;
				}

				return true;
			}
		}

		private void uninitialize()
		{
			try {
				if (m_tempFolder != null && !m_tempFolder.Equals(m_testTempFolder))
					Directory.Delete(m_tempFolder, true);
                closeStatsDB();
			} catch (System.IO.IOException) {
				// no need to take any action - none of these exceptions should cause problems ***hopefully
			}
		}

		private bool readRegistry()
		{
			if (!StaticUtils.readStringFromRegistry(@"HKEY_LOCAL_MACHINE\SOFTWARE\Caldalix\Revit plugin\General", "ConfiguratorResponseUrl", ref m_configuratorResponseUrl) ||
				!StaticUtils.readStringFromRegistry(@"HKEY_LOCAL_MACHINE\SOFTWARE\Caldalix\Revit plugin\General", "ConfiguratorUrl", ref m_configuratorUrl)) {

				MessageBox.Show("Can not find registry settings. Please, try to reinstall Caldalix Revit plugin.", "Caldalix Revit Plugin", MessageBoxButtons.OK);
				return false;
			}

			return true;
		}

		private bool buildSessionId()
		{
			string id;
			byte[] buffer = null;

			id = "";

			try {
				buffer = new byte[16];
				using (RandomNumberGenerator generator = RandomNumberGenerator.Create()) {
					generator.GetBytes(buffer);
				}
				id = BitConverter.ToString(buffer);
				//	remove dashes
				id = id.Replace("-", null);
			} catch (System.Exception e) {
				MessageBox.Show(e.Message, "Caldalix Revit Plugin", MessageBoxButtons.OK);
				return false;
			}

			m_sessionId = "r" + id;
			return true;
		}

		private void setInstanceParameters(Element e, CXmlParser xmlParser)
		{
			string tempDoubleString = null;
			double flow = 0.0;
			double innerHeight = 0.0;

			try {
				if (xmlParser.queryStringValue("//flow_ls", ref tempDoubleString)) {
					flow = StaticUtils.StringToDouble(tempDoubleString);
				}

				if (xmlParser.queryStringValue("//installation_height_mm", ref tempDoubleString)) {
					innerHeight = StaticUtils.StringToDouble(tempDoubleString);
				}

                
				using (CElementParameters parameters = new CElementParameters(e)) {
					// convert to l/s and mm for revit
					// (the height first: sewer components have no flow parameter, and its exception skipped their height)
					parameters.setValue(BuiltInParameter.INSTANCE_ELEVATION_PARAM, innerHeight, DisplayUnitType.DUT_MILLIMETERS);
					parameters.setValue(CParamId.FLOW, flow, DisplayUnitType.DUT_LITERS_PER_SECOND);
				}

			} catch (Autodesk.Revit.Exceptions.InvalidOperationException) {
				// don't care! probably MEP instance parameter not found
			}
		}


		private void initializeStatsDB()
		{
			m_DBPluginStats = new MagiCADPluginStatistics.MagiCADPluginStatistics();
            m_DBPluginStats.Initialize(MagiCADPluginStatistics.TelemetryServer.SE);
		}

		private void addInsertStats(UIDocument uiDoc, string productCode, string productVariantCode)
		{
			MagiCADPluginStatistics.PluginInsertStats stats = new MagiCADPluginStatistics.PluginInsertStats();
			stats.ManufacturerName = "Caldalix";
			stats.Platform = "Revit";
			stats.PlatformVersion = uiDoc.Application.Application.VersionNumber;
			stats.PluginName = "Caldalix";
			stats.PluginVersion = Welvidor.RevitCommonUtils.StaticUtils.getPluginVersion(this);
			stats.ProductCode = productCode;
			stats.VariantCode = productVariantCode;
			stats.CountryCode = String.Empty;

			m_DBPluginStats.AddInsertStats(stats);
		}

		private void closeStatsDB()
		{
			if (m_DBPluginStats != null)
				m_DBPluginStats.FlushQueue();
		}
	}
}
