/*
 * Turns clustering outcomes into issue text for a visualization's issue collection. Report files a
 * warning with the hierarchy's own cause when the hierarchy is invalid, a notification when no
 * hierarchy was given, and nothing when it is valid. GetInvalidMessage maps a clustering status
 * and a queue status to resource messages, joining both with a newline when both are failures.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.Computations.Clustering;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.HeatMapComponents
{
	/// <summary>
	/// Reports issues for the dendrogram.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class DendrogramIssueReporter
	{
		/// <summary>
		/// Reports a <see cref="DendrogramData"/>.
		/// </summary>
		/// <param name="dendrogramData"> The dendrogram data to report. </param>
		/// <param name="title"> The issue title. </param>
		/// <param name="visualizationIssues"> The issue collection to report issues to. </param>
		public static void Report(PotentiallyInvalidDendrogramHierarchy dendrogramData, string title, VisualizationIssueCollection visualizationIssues)
		{
			// Arguments are validated before the null check on the data, so an empty title throws
			// even when there is nothing to report.
			Robustness.ValidateArgumentNotNull("visualizationIssues", visualizationIssues);
			Robustness.ValidateArgumentNotNullOrEmptyString("title", title);
			if (dendrogramData != null)
			{
				PotentiallyInvalidDendrogramHierarchy hierarchy = dendrogramData;
				if (!hierarchy.IsValid)
				{
					string text = hierarchy.InvalidCause;
					visualizationIssues.Report(title, text, SeverityRank.Warning);
				}
			}
			else
			{
				// A null hierarchy means clustering has not run, which is reported at the lower
				// notification severity.
				visualizationIssues.Report(title, Properties.Resources.HeatMapClusteringIssueNotComputed, SeverityRank.Notification);
			}
		}

		/// <summary>
		/// Returns null when both statuses are successes; for example, TooFewRows with QueueSuccess
		/// yields only the too-few-rows text.
		/// </summary>
		internal static string GetInvalidMessage(HierarchicalClusteringQueueStatus queueStatus, HierarchicalClusteringStatus status)
		{
			string text = null;
			if (status != HierarchicalClusteringStatus.Success)
			{
				string clusteringMessage = string.Empty;
				switch (status)
				{
					case HierarchicalClusteringStatus.InfiniteDistance:
						clusteringMessage = Properties.Resources.HeatMapClusteringIssueInfiniteDistance;
						break;
					case HierarchicalClusteringStatus.NotEnoughFreeMemory:
						clusteringMessage = Properties.Resources.HeatMapClusteringIssueNotEnoughFreeMemory;
						break;
					case HierarchicalClusteringStatus.TooFewRows:
						clusteringMessage = Properties.Resources.HeatMapClusteringIssueTooFewRows;
						break;
					case HierarchicalClusteringStatus.ProgressCancel:
						clusteringMessage = Properties.Resources.HeatMapClusteringIssueProgressCancel;
						break;
					default:
						// Statuses without a specific case fall back to this fixed, non-resource
						// text.
						clusteringMessage = "Unknown clustering status.";
						break;
				}
				text = clusteringMessage;
			}
			if (queueStatus != HierarchicalClusteringQueueStatus.QueueSuccess)
			{
				var queueMessage = string.Empty;
				switch (queueStatus)
				{
					case HierarchicalClusteringQueueStatus.WebPlayerMaximumElementCountLimitExceeded: 
						queueMessage = Properties.Resources.HeatMapClusteringIssueWebPlayerMaximumElementCountLimitExceeded;
						break;
					case HierarchicalClusteringQueueStatus.WebPlayerUserElementCountLimitExceeded:
						queueMessage = Properties.Resources.HeatMapClusteringIssueWebPlayerUserElementCountLimitExceeded;
						break;
					default:
						queueMessage = "Unknown queue status message.";
						break;
				}
				// The queue message is appended on a new line when a clustering message already
				// exists, or stands alone otherwise.
				if (!string.IsNullOrEmpty(text))
				{
					text += System.Environment.NewLine;
					text += queueMessage;
				}
				else
				{
					text = queueMessage;
				}
			}
			return text;
		}
	}
}
