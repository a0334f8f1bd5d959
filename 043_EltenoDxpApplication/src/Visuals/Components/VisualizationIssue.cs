/*
 * Holds one reported visualization issue. Its signature supplies the title, message, rank and
 * property page link, while the issue gathers the reporters and indicators that reported it. The
 * description is built as text lines, with reporters either named or counted, and the issue can
 * also be written to a JSON bundle.
 */
namespace Elteno.Dxp.Application.Visuals.Components
{
	using System.Collections.Generic;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Json;
	using System.Text;
	using Elteno.Dxp.Framework.DocumentModel;

	internal class VisualizationIssue
	{
		/// <summary>
		/// Both lists are returned directly by Indicators and Reporters, so callers fill them in
		/// place; the issue collection adds a reporter only when it is not already listed.
		/// </summary>
		private readonly List<VisualizationIssueIndicator> indicators;
		private readonly List<string> reporters;
		private readonly VisualizationIssueSignature signature;

		public VisualizationIssue(VisualizationIssueSignature signature)
		{
			this.signature = signature;

			this.indicators = new List<VisualizationIssueIndicator>();
			this.reporters = new List<string>();
		}

		public string HelpTopicId
		{
			get
			{
				return this.signature.HelpTopicId;
			}
		}

		public System.Collections.Generic.IList<VisualizationIssueIndicator> Indicators
		{
			get
			{
				return this.indicators;
			}
		}

		public string Message
		{
			get
			{
				return this.signature.Message;
			}
		}

		public DocumentNodeHandle PropertyPageLinkDocumentNodeHandle
		{
			get
			{
				return this.signature.PropertyPageLinkDocumentNodeHandle;
			}
		}

		public string PropertyPageLinkMessage
		{
			get
			{
				return this.signature.PropertyPageLinkMessage;
			}
		}

		public string PropertyPageLinkPath
		{
			get
			{
				return this.signature.PropertyPageLinkPath;
			}
		}

		public SeverityRank Rank
		{
			get
			{
				return this.signature.Rank;
			}
		}

		public System.Collections.Generic.IList<string> Reporters
		{
			get
			{
				return this.reporters;
			}
		}

		public string Title
		{
			get
			{
				return this.signature.Title;
			}
		}

		public string GetIssueDescription(string newLine)
		{
			System.Collections.Generic.List<string> lines = this.GetIssueDescriptionLines();
			// GetIssueDescriptionLines always adds Message first, so index 0 exists even when
			// there are no reporters.
			string result = lines[0];

			for (int i = 1; i < lines.Count; i++)
			{
				result = result + newLine + lines[i];
			}

			return result;
		}

		public System.Collections.Generic.List<string> GetIssueDescriptionLines()
		{
			var lines = new System.Collections.Generic.List<string>();

			if (this.Reporters.Count > 0)
			{
				string reporters;

				// Ten or fewer reporters are named one by one; eleven or more are replaced by
				// their count through the NumberOfItems resource.
				if (this.Reporters.Count <= 10)
				{
					StringBuilder reportersBuilder = new StringBuilder();

					for (int i = 0; i < this.Reporters.Count; i++)
					{
						reportersBuilder.Append(this.Reporters[i]);

						// With reporters A, B and C: A gets ListSeparator, B gets
						// ListSeparatorLastItems and C gets nothing; a single reporter gets no
						// separator.
						if (this.Reporters.Count > 1)
						{
							if (i < this.Reporters.Count - 2)
							{
								reportersBuilder.Append(Elteno.Dxp.Application.Properties.Resources.ListSeparator);
							}
							else if (i < this.Reporters.Count - 1)
							{
								reportersBuilder.Append(Elteno.Dxp.Application.Properties.Resources.ListSeparatorLastItems);
							}
						}
					}

					reporters = reportersBuilder.ToString();
				}
				else
				{
					reporters = Localization.FormatInvariant(Elteno.Dxp.Application.Properties.Resources.NumberOfItems, this.Reporters.Count);
				}

				// With reporters the result has two lines, the message and an applies-to line;
				// without reporters it has only the message.
				lines.Add(this.Message);
				lines.Add(Localization.FormatInvariant(Elteno.Dxp.Application.Properties.Resources.ErrorAppliesTo, reporters));
			}
			else
			{
				lines.Add(this.Message);
			}

			return lines;
		}

		public JsonBundle ToBundle()
		{
			var bundle = new JsonBundle();
			bundle["title"] = this.signature.Title;
			bundle["message"] = this.signature.Message;
			bundle["rank"] = this.signature.Rank.ToString();

			// The link object is written only when a link message exists; the document node id is
			// added only when the handle still resolves to a live node.
			if (!string.IsNullOrEmpty(this.signature.PropertyPageLinkMessage))
			{
				var link = new JsonBundle();

				link["text"] = this.PropertyPageLinkMessage;
				link["path"] = this.PropertyPageLinkPath;

				var documentNodeHandle = this.PropertyPageLinkDocumentNodeHandle;
				if (documentNodeHandle is not null)
				{
					var documentNode = documentNodeHandle.LiveNode;
					if (documentNode is not null)
					{
						link["documentNode"] = documentNode.DocumentNodeId.ToString();
					}
				}

				bundle["link"] = link;
			}

			return bundle;
		}
	}
}
