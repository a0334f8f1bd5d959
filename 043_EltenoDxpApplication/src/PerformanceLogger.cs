/*
 * Turns performance events about document nodes or messages into one comma-separated message. Each
 * message is sent to the web timing log as an in-progress PerformanceEvent, tagged with the
 * application thread's session and analysis instance ids. Every public entry point returns at once
 * while IsEnabled is false, which is its initial value. The node-based overloads derive the node
 * id, document generation and type name, and all paths end in the private six-argument Log.
 */
using System;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Framework.Monitoring;
using System.Diagnostics.Tracing;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;
using static Elteno.Dxp.Internal.Diagnostics.WebLogger;

namespace Elteno.Dxp.Application
{
	internal class PerformanceLogger : IPerformanceLogger
	{
		private readonly ApplicationThread applicationThread;

		public PerformanceLogger(ApplicationThread applicationThread)
		{
			this.applicationThread = applicationThread;
		}

		public bool IsEnabled { get; set; }

		public void Log(string eventType, DocumentNode node)
		{
			if (!IsEnabled)
				return;

			// Snapshot nodes take the generation of the current snapshot document; other nodes
			// take the command history's current generation.
			int documentGeneration = node.IsSnapshot ? SnapshotDocument.Current.Generation : CommandHistory.CurrentGeneration;
			string nodeId = node.DocumentNodeId.ToString();
			Log(eventType, DateTime.Now, nodeId, documentGeneration, node.GetType().Name);
		}

		public void LogStreamingPropertyUpdate(DocumentNode node)
		{
			if (!IsEnabled)
				return;

			// Streaming updates are logged against the generation after the current one.
			int documentGeneration = CommandHistory.CurrentGeneration + 1;
			// When the node sits inside a visualization, the visualization's id and type name are
			// logged instead of the inner node's.
			var visualization = node.Context.GetAncestor<Visualization>();
			if (visualization != null)
			{
				node = visualization;
			}

			string nodeId = node.DocumentNodeId.ToString();
			string extraData = node.GetType().Name;
			Log("StreamingPropertyUpdate", DateTime.Now, nodeId, documentGeneration, extraData);
		}

		public void Log(string eventType, DateTime timestamp, string nodeId, long documentGeneration, string extraData = null)
		{
			if (!IsEnabled)
				return;

			Log(eventType, timestamp, nodeId, documentGeneration, 0, extraData);
		}

		public void Log(string eventType, DateTime timestamp, long messageId)
		{
			if (!IsEnabled)
				return;

			// Message-based events carry an empty node id and generation 0.
			Log(eventType, timestamp, string.Empty, 0, messageId);
		}

		private void Log(string eventType, DateTime timestamp, string nodeId, long documentGeneration, long messageId, string extraData = null)
		{
			// Semicolons and commas are removed so that extraData cannot break the comma-separated
			// fields. For example, "a,b;c" becomes "abc", and null becomes empty.
			string safeExtraData = string.IsNullOrEmpty(extraData) ? string.Empty : extraData.ReplaceOrdinal(";", string.Empty).ReplaceOrdinal(",", string.Empty);

			string message = string.Format("eventType={0}, nodeId={1}, documentGeneration={2}, messageId={3}, extraData={4}", eventType, nodeId, documentGeneration, messageId, safeExtraData);

			string sessionId = this.applicationThread.SessionId;
			string analysisInstanceId = this.applicationThread.AnalysisInstanceId;

			// The same timestamp is used as both start and end, so the event records a point in
			// time rather than a duration.
			var performanceEvent = new TimingLogEventData(TimingOperations.PerformanceEvent
				, log4net.Core.Level.Info, timestamp, timestamp, sessionId, null
				, OperationStatus.InProgress
				, message, analysisInstanceId);

			// Call Web to log the timing log data
			WebTimingLog.LogToTimingLog(performanceEvent);

		}
	}
}
