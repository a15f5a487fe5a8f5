/*
 * Prepares a DXF product drawing for import into the model and cleans up afterwards. initialize
 * records the command name, points the family template folder at a FamilyTemplates directory
 * beside the add-in assembly, reserves temporary paths for the DXF and XML files and starts the
 * statistics client. The DXF then comes either from openLocalFile, where the user's own file
 * replaces the temporary path, or from promptForUrl followed by downloadFile, which saves it into
 * the temp folder. The last file and URL are kept in the current user's registry, and
 * uninitialize, also run by Dispose, deletes temporary files and flushes statistics.
 */
using System;
using System.Windows.Forms;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.ApplicationServices;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using System.Reflection;
using System.IO;
using System.Runtime.CompilerServices;
using System.Net;
using System.Runtime.ExceptionServices;
using g3 = global::Autodesk.Revit.DB;
using Welvidor.RevitCommonUtils;

namespace Welvidor.Pelletix
{
	#region CMcConnAcon class
	public partial class CMcConnAcon : IDisposable
	{
		string m_templatePath;
		string m_DxfFilePath;
		string m_xmlFilePath;
		string m_url;
		string m_command;	// non null
		CPluginStats m_pluginStats;

		public CMcConnAcon()
		{
			m_templatePath = null;
			m_DxfFilePath = null;
			m_xmlFilePath = null;
			m_url = null;
			m_command = null;
			m_pluginStats = new CPluginStats();
		}
		public bool initialize(string command)
		{
			m_command = command;
			// Example: an assembly at C:\Addins\Plugin.dll gives C:\Addins\FamilyTemplates.
			m_templatePath = Path.GetDirectoryName(GetType().Assembly.Location) + "\\FamilyTemplates";
			m_DxfFilePath = StaticUtils.getTempFileName();
			m_xmlFilePath = StaticUtils.getTempFileName();
			m_pluginStats.initializeStatsDB();
			return true;
		}
		public void uninitialize()
		{
			if (File.Exists(m_xmlFilePath))
				StaticUtils.deleteDiskFile(m_xmlFilePath);
			// The DXF is deleted for every command except QUAVEVEL_ACON_FILE, whose path can be a
			// file the user picked in openLocalFile rather than a temporary copy.
			if (m_command != "QUAVEVEL_ACON_FILE")
			{
				if (File.Exists(m_DxfFilePath))
					StaticUtils.deleteDiskFile(m_DxfFilePath);
			}
			m_pluginStats.closeStatsDB();
		}
		public bool checkValidView(Autodesk.Revit.UI.UIDocument uiDoc)
		{
			if (uiDoc.Document.IsFamilyDocument)
			{
				MessageBox.Show("Command not allowed in family document", "PelleTix Revit Plugin", MessageBoxButtons.OK);
				return false;
			}
			// Elevation and section views are rejected before any placement; every other view type
			// of a project document passes.
			if (uiDoc.ActiveView.ViewType == Autodesk.Revit.DB.ViewType.Elevation ||
				uiDoc.ActiveView.ViewType == Autodesk.Revit.DB.ViewType.Section)
			{
				MessageBox.Show("This type of component cannot be placed in elevation or section view", "PelleTix Revit Plugin", MessageBoxButtons.OK);
				return false;
			}
			return true;
		}
		public bool openLocalFile()
		{
			OpenFileDialog openDlg = null;
			string defaultFile = @"c:\";
			if (StaticUtils.readStringFromRegistry("HKEY_CURRENT_USER\\Software\\Quavevel Woods Group\\Quavevel Woods Revit plugin\\General\\Settings", "DXF_FileName", ref defaultFile))
			{
				// The registry holds the last chosen file, so only its folder is used;
				// D:\Dxf\fan.dxf opens the dialog in D:\Dxf.
				if (defaultFile != "")
					defaultFile = Path.GetDirectoryName(defaultFile);
			}
			openDlg = new OpenFileDialog();
			openDlg.InitialDirectory = defaultFile;
			openDlg.Filter = "dxf files (*.dxf)|*.dxf";
			openDlg.RestoreDirectory = true;

			if (openDlg.ShowDialog() == DialogResult.OK)
			{
				m_DxfFilePath = openDlg.FileName;
				StaticUtils.writeStringToRegistry("HKEY_CURRENT_USER\\Software\\Quavevel Woods Group\\Quavevel Woods Revit plugin\\General\\Settings", "DXF_FileName",  m_DxfFilePath);
			}
			else
				return false;
			return true;
		}
		public bool promptForUrl()
		{
			CAconOpenUrlDlg dlg = null;
			string defaultUrl = "http://";
			if (StaticUtils.readStringFromRegistry("HKEY_CURRENT_USER\\Software\\Quavevel Woods Group\\Quavevel Woods Revit plugin\\General\\Settings", "DXF_FileURL", ref defaultUrl))
			{
				if (defaultUrl == "")
					defaultUrl = "http://";
			}
			dlg = new CAconOpenUrlDlg(defaultUrl);
			dlg.ShowDialog();
			dlg.Dispose();

			// Only Cancel is tested; closing the window with its title bar button also gives
			// Cancel.
			if (dlg.DialogResult == DialogResult.Cancel)
				return false;

			m_url = dlg.getUrl();
			try
			{
				// The downloaded file keeps the URL's last path segment as its name, so a URL
				// ending in /files/fan.dxf saves to the temp folder as fan.dxf; characters invalid
				// in a path make this throw into the catch.
				m_DxfFilePath = StaticUtils.getTempPath() + "\\" + Path.GetFileName(m_url);
			}
			catch (Exception ex) 
			{
				MessageBox.Show(ex.Message, "PelleTix Revit Plugin", MessageBoxButtons.OK);
				return false;
			} 
			return true;
		}
		/// <summary>
		/// Needs promptForUrl to have set m_url and m_DxfFilePath first; the URL is written to the
		/// registry only after the download succeeds.
		/// </summary>
		public bool downloadFile()
		{
			WebClient client = null;
			try
			{
				using (client = new WebClient())
					client.DownloadFile(m_url, m_DxfFilePath);
			}
			catch (Exception) 
			{
				MessageBox.Show("File download failed. Please check that the URL is valid.", "PelleTix Revit Plugin", MessageBoxButtons.OK);
				return false;
			}
			StaticUtils.writeStringToRegistry("HKEY_CURRENT_USER\\Software\\Quavevel Woods Group\\Quavevel Woods Revit plugin\\General\\Settings", "DXF_FileURL", m_url);
			return true;
		}
		#region IDisposable Members
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				uninitialize();
			}
		}
		public void Dispose()
		{
			// Cannot be private, since this would not be called by
			// client code ( = not defined in IDisposable interface).
			// Internally the Dispose method calls the Dispose(bool)
			// method, which is used in both calls from this Dispose
			// method and calls from finalizer.
			Dispose(true);

			// Take yourself off Finalization queue to prevent
			// finalization code from running a second time.
			// Ie. if Dispose has been called, the finalizer need
			// not perform clean up since Dispose has taken care
			// of it and called GC.SuppressFinalize(this).
			GC.SuppressFinalize(this);
		}
		#endregion
	}
	#endregion
}
