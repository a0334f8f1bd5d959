/*
 * Collects visualization issues keyed by signature, so repeated reports with an equal signature
 * merge into one issue that accumulates reporters and indicators, next to a separate list of
 * layout plot messages. Every Report and ReportWithHelp overload goes through one lookup that
 * creates an issue the first time its signature is seen. Count and enumeration cover only the
 * keyed issues, while HasLayoutErrors and LayoutErrorReason cover only the plot messages. Both
 * parts can be merged from another collection or written to a JSON bundle.
 */
namespace Elteno.Dxp.Application.Visuals.Components
{
	using System.Collections.Generic;
	using System.Linq;
	using Elteno.Dxp.Json;
	using Elteno.Dxp.Framework.DocumentModel;
	using System;
	using System.Collections;

	internal sealed class VisualizationIssueCollection : IEnumerable<VisualizationIssue>
	{
		private readonly Dictionary<VisualizationIssueSignature, VisualizationIssue> errors;
		private readonly List<PlotMessage> plotMessages;

		public VisualizationIssueCollection()
		{
			this.errors = new Dictionary<VisualizationIssueSignature, VisualizationIssue>();
			this.plotMessages = new List<PlotMessage>();
		}

		public int Count
		{
			get { return this.errors.Count; }
		}

		public bool HasLayoutErrors
		{
			// True when any plot message exists, whichever method added it.
			get { return this.plotMessages.Count != 0; }
		}

		public string LayoutErrorReason
		{
			get
			{
				// Duplicate message texts appear once, joined by the platform newline.
				return string.Join(System.Environment.NewLine, this.plotMessages.Select(error => error.Text).Distinct().ToArray());
			}
		}

		public System.Collections.Generic.IList<PlotMessage> PlotMessages
		{
			get { return this.plotMessages; }
		}

		public void Clear()
		{
			this.errors.Clear();
			this.plotMessages.Clear();
		}

		public void CopyReportsFrom(VisualizationIssueCollection otherIssues)
		{
			// Plot messages are appended with duplicates kept. An issue whose signature already
			// exists here is skipped, so the other collection's reporters for it are not merged
			// in. The other issues are added as the same objects, not copies.
			this.plotMessages.AddRange(otherIssues.plotMessages);
			foreach (var pair in otherIssues.errors)
			{
				if (!this.errors.ContainsKey(pair.Key))
				{
					this.errors.Add(pair.Key, pair.Value);
				}
			}
		}

		public IEnumerator<VisualizationIssue> GetEnumerator()
		{
			return this.errors.Values.GetEnumerator();
		}

		public void Report(string title, string message, SeverityRank rank, string reporter)
		{
			this.Report(title, message, rank, reporter, null);
		}

		public void Report(string title, string message, SeverityRank rank, string reporter, VisualizationIssueIndicator indicator)
		{
			var issue = this.GetOrCreateErrorWithSignature(
				title,
				message,
				rank,
				string.Empty,
				null,
				null,
				string.Empty);

			// Null or empty reporters are not recorded, and a reporter is listed only once per
			// issue even if it reports again.
			if (!string.IsNullOrEmpty(reporter) && !issue.Reporters.Contains(reporter))
			{
				issue.Reporters.Add(reporter);
			}

			// Indicators are not deduplicated; each report that carries one adds another entry.
			if (indicator != null)
			{
				issue.Indicators.Add(indicator);
			}
		}

		public void Report(string title, string message, SeverityRank rank)
		{
			this.Report(title, message, rank, string.Empty);
		}

		public void ReportLayoutErrror(string errorMessage)
		{
			this.plotMessages.Add(PlotMessage.Error(errorMessage));
		}

		public void ReportLayoutMessage(PlotMessage message)
		{
			this.plotMessages.Add(message);
		}

		public void ReportWithHelp(
			string title,
			string message,
			SeverityRank rank,
			string propertyPageLinkMessage,
			DocumentNodeHandle propertyPageLinkDocumentNodeHandle,
			string helpTopicId)
		{
			this.GetOrCreateErrorWithSignature(
				title,
				message,
				rank,
				propertyPageLinkMessage,
				propertyPageLinkDocumentNodeHandle,
				null,
				helpTopicId);
		}

		public void ReportWithHelpPath(
			string title,
			string message,
			SeverityRank rank,
			string propertyPageLinkMessage,
			string propertyPageLinkPath,
			string helpTopicId)
		{
			this.GetOrCreateErrorWithSignature(
				title,
				message,
				rank,
				propertyPageLinkMessage,
				null,
				propertyPageLinkPath,
				helpTopicId);
		}

		public JsonBundle ToBundle()
		{
			return new JsonBundle
					   {
						   ["plotMessages"] = this.plotMessages.Select(pm => pm.Text).ToArray(),
						   ["issues"] = this.errors.Values.Select(e => e.ToBundle()).ToArray()
					   };
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.errors.Values.GetEnumerator();
		}

		/// <summary>
		/// Signature equality ignores the document node handle and the link path, so reports that
		/// differ only in those share the issue created first, which keeps its own handle and path.
		/// </summary>
		private VisualizationIssue GetOrCreateErrorWithSignature(
			string title,
			string message,
			SeverityRank rank,
			string propertyPageLinkMessage,
			DocumentNodeHandle propertyPageLinkDocumentNodeHandle,
			string propertyPageLinkPath,
			string helpTopicId)
		{
			var signature = new VisualizationIssueSignature(
				title,
				message,
				rank,
				propertyPageLinkMessage,
				propertyPageLinkDocumentNodeHandle,
				propertyPageLinkPath,
				helpTopicId);

			VisualizationIssue issue = null;
			if (!this.errors.TryGetValue(signature, out issue))
			{
				issue = new VisualizationIssue(signature);
				this.errors.Add(signature, issue);
			}

			return issue;
		}
	}
}
