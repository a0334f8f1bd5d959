/*
 * Checks how GetInvalidMessage turns a queue status and a clustering status into the text a heat
 * map shows. It returns null when both succeed and the matching resource string when one reports a
 * problem. When both report one, the clustering message and the queue message are joined by a
 * newline.
 */
using System;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.HeatMapComponents;
using Elteno.Dxp.Data.Computations.Clustering;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// A heat map shows why its dendrogram could not be clustered with
	/// <see cref="DendrogramIssueReporter.GetInvalidMessage"/>.
	/// </summary>
	public class DendrogramIssueReporterTests
	{
		[Fact]
		public void GetInvalidMessage_NamesTheClusteringProblem()
		{
			// Null, not an empty string, is what means there is nothing to report.
			Assert.Null(DendrogramIssueReporter.GetInvalidMessage(HierarchicalClusteringQueueStatus.QueueSuccess, HierarchicalClusteringStatus.Success));
			Assert.Equal(Resources.HeatMapClusteringIssueTooFewRows,
				DendrogramIssueReporter.GetInvalidMessage(HierarchicalClusteringQueueStatus.QueueSuccess, HierarchicalClusteringStatus.TooFewRows));
			Assert.Equal(Resources.HeatMapClusteringIssueProgressCancel,
				DendrogramIssueReporter.GetInvalidMessage(HierarchicalClusteringQueueStatus.QueueSuccess, HierarchicalClusteringStatus.ProgressCancel));
		}

		[Fact]
		public void GetInvalidMessage_PutsTheQueueProblemOnItsOwnLine()
		{
			// A queue problem paired with a successful clustering gives just the queue message,
			// with no leading newline.
			Assert.Equal(Resources.HeatMapClusteringIssueWebPlayerUserElementCountLimitExceeded,
				DendrogramIssueReporter.GetInvalidMessage(HierarchicalClusteringQueueStatus.WebPlayerUserElementCountLimitExceeded, HierarchicalClusteringStatus.Success));
			// The clustering message comes first, then Environment.NewLine, then the queue
			// message.
			Assert.Equal(Resources.HeatMapClusteringIssueInfiniteDistance + Environment.NewLine + Resources.HeatMapClusteringIssueWebPlayerMaximumElementCountLimitExceeded,
				DendrogramIssueReporter.GetInvalidMessage(HierarchicalClusteringQueueStatus.WebPlayerMaximumElementCountLimitExceeded, HierarchicalClusteringStatus.InfiniteDistance));
		}
	}
}
