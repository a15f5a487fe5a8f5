/*
 * Sends a usage record to MagiCAD plugin statistics each time a product is inserted.
 * initializeStatsDB must run first to create the statistics client and bind it to the European
 * telemetry server. addInsertStats then fills one record per insertion with the fixed plugin
 * identity, the host version and the product codes, and closeStatsDB flushes the client's queue.
 * Dispose releases nothing, so flushing happens only through closeStatsDB.
 */
using System;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using g3 = global::Autodesk.Revit.DB;
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.ApplicationServices;
using Welvidor.RevitCommonUtils;
using MagiCADPluginStatistics;

namespace Welvidor.Pelletix
{
	#region CPluginStats class

	public class CPluginStats : IDisposable
	{
		/// <summary>
		/// Null until initializeStatsDB runs, so addInsertStats and closeStatsDB both need that
		/// call first or they throw NullReferenceException.
		/// </summary>
		private MagiCADPluginStatistics.MagiCADPluginStatistics m_DBPluginStats;	// Use db for statistics


		//***************************************************************************
		// Method:		CPluginStats
		// Description:	Constructor
		// Returns:		-
		//***************************************************************************
		public CPluginStats()
		{
		}

		//***************************************************************************
		// Method:		Dispose
		// Description:	IDisposable.Dispose() implementation, using Dispose pattern.
		// Returns:		-
		//***************************************************************************

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
			}
		}

		//***************************************************************************
		// Method:		Dispose
		// Description:	IDisposable.Dispose() implementation, using Dispose pattern.
		// Returns:		-
		//***************************************************************************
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
		public void initializeStatsDB()
		{
			m_DBPluginStats = new MagiCADPluginStatistics.MagiCADPluginStatistics();
			// Telemetry goes to the European server for every installation; no other region is
			// ever chosen here.
			m_DBPluginStats.Initialize(TelemetryServer.Europe);
		}
		public void addInsertStats(Autodesk.Revit.UI.UIDocument uiDoc, string productCode, string productVariantCode)
		{
			PluginInsertStats stats;
			stats = new PluginInsertStats();
			stats.ManufacturerName = "PelleTixRevit";		// mandatory line, DO NOT TRANSLATE
			stats.Platform = "Revit";						// mandatory line, DO NOT TRANSLATE
			// Taken from the running Revit application behind the given UI document, so uiDoc must
			// not be null.
			stats.PlatformVersion = uiDoc.Application.Application.VersionNumber;
			stats.PluginName = "PelleTix Revit Plugin";	// This could be the same as ManufacturerName
			stats.PluginVersion = StaticUtils.getPluginVersion(this);
			stats.ProductCode = productCode;
			stats.VariantCode = productVariantCode;
			// Country is always sent empty.
			stats.CountryCode = string.Empty;
			// Hands the record to the client; FlushQueue in closeStatsDB pushes out whatever the
			// client still holds.
			m_DBPluginStats.AddInsertStats(stats);
		}
		public void closeStatsDB()
		{
			m_DBPluginStats.FlushQueue();
		}
	}
	#endregion
}
