/*
 * Holds the product-storage state and a plugin statistics client used to record product
 * insertions. The constructor creates the client and initializes it for the live telemetry server.
 * addInsertStats then queues one record per inserted product. closeStatsDB and Dispose both flush
 * that queue.
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography;

using QProductBrowse;
using MagiCADPluginStatistics;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI.Selection;

using Welvidor.RevitCommonUtils;

namespace Welvidor.Mitator
{
	public partial class CProductStorage : IDisposable
	{
		private string m_ddqFilePath;
		private string m_qpdFile;
		MagiCADPluginStatistics.MagiCADPluginStatistics m_DBPluginStats;

		// Constructor
		public CProductStorage() 
		{
			m_ddqFilePath = string.Empty;
			m_qpdFile = string.Empty;
			initializeStatsDB();
		}

		// Initialize the statistics DB
		private void initializeStatsDB()
		{
			m_DBPluginStats = new MagiCADPluginStatistics.MagiCADPluginStatistics();
			// The client is initialized in the constructor, so every CProductStorage instance sets
			// up telemetry as soon as it is created.
			m_DBPluginStats.Initialize(MagiCADPluginStatistics.TelemetryServer.LIVE);
		}

		//Add Insert Stats
		private void addInsertStats(UIDocument uiDoc, string productCode, string productVariantCode)
		{
			MagiCADPluginStatistics.PluginInsertStats pluginInsertStats;
			pluginInsertStats = new MagiCADPluginStatistics.PluginInsertStats();
			pluginInsertStats.ManufacturerName = "Mitator";
			pluginInsertStats.Platform = "Revit";
			// The platform version is read from the running Revit application, and the plugin
			// version is taken from this object.
			pluginInsertStats.PlatformVersion = uiDoc.Application.Application.VersionNumber;
			pluginInsertStats.PluginName = "Mitator Revit Plugin";
			pluginInsertStats.PluginVersion = Welvidor.RevitCommonUtils.StaticUtils.getPluginVersion(this);
			pluginInsertStats.ProductCode = productCode;
			pluginInsertStats.VariantCode = productVariantCode;
			// No country code is sent; the field is always an empty string.
			pluginInsertStats.CountryCode = string.Empty;
			m_DBPluginStats.AddInsertStats(pluginInsertStats);
		}

		//Close the statistics DB
		private void closeStatsDB()
		{
			m_DBPluginStats.FlushQueue();
		}

		// Dispose
		protected virtual void Dispose(bool isDisposing)
		{
			if (isDisposing)
			{
				releaseResources();
			}
		}

		void releaseResources()
		{
			// Disposing flushes any queued insert records, just as closeStatsDB does.
			m_DBPluginStats.FlushQueue();
		}

		// Implement IDisposable.
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
