/*
 * Identifies a visualization issue by its text, rank, link message and help topic, so that equal
 * reports can merge when used as dictionary keys. Title, message and help topic are trimmed when
 * it is built and compared ignoring case. The document node handle and link path are carried along
 * but take no part in equality.
 */
namespace Elteno.Dxp.Application.Visuals.Components
{
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Internal.Utilities;

	internal class VisualizationIssueSignature
	{
		private readonly string message;
		private readonly string title;
		private readonly SeverityRank rank;
		private readonly string propertyPageLinkMessage;
		private readonly DocumentNodeHandle propertyPageLinkDocumentNodeHandle;
		private readonly string propertyPageLinkPath;
		private readonly string helpTopicId;

		public string Title { get { return this.title; } }

		public string Message { get { return this.message; } }

		public SeverityRank Rank { get { return this.rank; } }

		public string PropertyPageLinkMessage { get { return this.propertyPageLinkMessage; } }

		public DocumentNodeHandle PropertyPageLinkDocumentNodeHandle { get { return this.propertyPageLinkDocumentNodeHandle; } }

		public string PropertyPageLinkPath { get { return this.propertyPageLinkPath; } }

		public string HelpTopicId { get { return this.helpTopicId; } }

		internal VisualizationIssueSignature(string title, string message, SeverityRank rank)
		{
			// Trim throws on null, so title and message must not be null; this constructor leaves
			// the link fields and the help topic null.
			this.title = title.Trim();
			this.message = message.Trim();
			this.rank = rank;
		}

		internal VisualizationIssueSignature(
			string title,
			string message,
			SeverityRank rank,
			string propertyPageLinkMessage,
			DocumentNodeHandle propertyPageLinkDocumentNodeHandle,
			string propertyPageLinkPath,
			string helpTopicId)
			: this(title, message, rank)
		{
			this.propertyPageLinkMessage = propertyPageLinkMessage;
			this.propertyPageLinkDocumentNodeHandle = propertyPageLinkDocumentNodeHandle;
			this.propertyPageLinkPath = propertyPageLinkPath;
			// The help topic is trimmed and so must not be null, but the link message is kept as
			// given, so surrounding whitespace still makes two link messages differ.
			this.helpTopicId = helpTopicId.Trim();
		}

		public override string ToString()
		{
			// The hash string holds only the fields that Equals compares, so equal signatures hash
			// alike; a null link message formats as empty text.
			return Localization.FormatInvariant("{0} {1} {2} {3} {4}", System.Enum.GetName(typeof(SeverityRank), this.rank), this.title, this.message, this.propertyPageLinkMessage, this.helpTopicId);
		}

		public override bool Equals(object obj)
		{
			VisualizationIssueSignature that = obj as VisualizationIssueSignature;

			return that != null
			   && string.Equals(that.title, this.title, System.StringComparison.OrdinalIgnoreCase)
			   && string.Equals(that.message, this.message, System.StringComparison.OrdinalIgnoreCase)
			   && that.rank == this.rank
			   && string.Equals(that.propertyPageLinkMessage, this.propertyPageLinkMessage, System.StringComparison.OrdinalIgnoreCase)
			   && string.Equals(that.helpTopicId, this.helpTopicId, System.StringComparison.OrdinalIgnoreCase);
		}

		public override int GetHashCode()
		{
			// Equals ignores case, so this hash ignores case as well.
			return System.StringComparer.OrdinalIgnoreCase.GetHashCode(this.ToString());
		}
	}
}
