// Plain stand-in of the vendor's usage-statistics client (MagiCADPluginStatistics.dll).
// It keeps the insert records in a queue and, on FlushQueue, appends them to a local log
// (MAGICAD_STATS_LOG, default %TEMP%\MagiCADPluginStatistics.log). It sends nothing anywhere.
using System;
using System.Collections.Generic;
using System.IO;

namespace MagiCADPluginStatistics
{
	/// <summary>Which statistics server the records belong to (only written into the log here).</summary>
	public enum TelemetryServer { LIVE, Europe, SE }

	/// <summary>One product inserted into a project.</summary>
	public class PluginInsertStats
	{
		public string ManufacturerName { get; set; }
		public string Platform { get; set; }
		public string PlatformVersion { get; set; }
		public string PluginName { get; set; }
		public string PluginVersion { get; set; }
		public string ProductCode { get; set; }
		public string VariantCode { get; set; }
		public string CountryCode { get; set; }
	}

	public class MagiCADPluginStatistics
	{
		private readonly List<PluginInsertStats> m_queue = new List<PluginInsertStats>();
		private TelemetryServer m_server;
		private bool m_initialized;

		/// <summary>The log the records are written to.</summary>
		public static string LogPath =>
			Environment.GetEnvironmentVariable("MAGICAD_STATS_LOG") is string p && p.Length > 0 ? p : Path.Combine(Path.GetTempPath(), "MagiCADPluginStatistics.log");

		public void Initialize(TelemetryServer server)
		{
			m_server = server;
			m_initialized = true;
		}

		public void AddInsertStats(PluginInsertStats stats)
		{
			if (!m_initialized) throw new InvalidOperationException("The statistics client is not initialized.");
			m_queue.Add(stats);
		}

		public void FlushQueue()
		{
			if (m_queue.Count == 0) return;
			using (StreamWriter w = File.AppendText(LogPath))
			{
				foreach (PluginInsertStats s in m_queue)
					w.WriteLine(string.Join("\t", DateTime.UtcNow.ToString("s"), m_server, s.ManufacturerName, s.Platform, s.PlatformVersion,
						s.PluginName, s.PluginVersion, s.ProductCode, s.VariantCode, s.CountryCode));
			}
			m_queue.Clear();
		}
	}
}
