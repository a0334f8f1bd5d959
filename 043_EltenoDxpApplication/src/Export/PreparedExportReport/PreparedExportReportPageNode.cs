using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
	/// <summary>
	/// A page in a prepared export report.
	/// </summary>
	[Serializable]
	[Framework.Persistence.PersistenceVersion(33, 0)]
	[Framework.Persistence.PersistenceCompatibilityTypeAdded(33, 0)]
	internal class PreparedExportReportPageNode : PreparedExportReportSheetNode
	{
		/// <summary>
		/// PropertyNames inner class.
		/// </summary>
		public new abstract class PropertyNames : PreparedExportReportBaseNode.PropertyNames
		{
			/// <summary>
			/// Reference to a Page.
			/// </summary>
			public static readonly PropertyName PageReference = CreatePropertyName("PageReference");

			/// <summary>
			/// Title of the page.
			/// </summary>
			public static readonly PropertyName PageTitle = CreatePropertyName("PageTitle");
		}

		private readonly UndoableCrossReferenceProperty<Page> pageReference;
		private readonly UndoableProperty<string> pageTitle;

		internal PreparedExportReportPageNode(Page page)
		{
			// The title is copied at creation, so the node can still show a name after the page is
			// deleted and the reference becomes null.
			CreateProperty(PropertyNames.PageReference, out pageReference, page);
			CreateProperty(PropertyNames.PageTitle, out pageTitle, page.Title);
		}

		internal PreparedExportReportPageNode(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.PageReference, out pageReference);

			// Data saved without a stored title falls back to the live page title, or to the
			// removed-page message when the reference no longer resolves.
			if (info.HasProperty(PropertyNames.PageTitle))
			{
				DeserializeProperty(info, context, PropertyNames.PageTitle, out pageTitle);
			}
			else
			{
				Page page = PageReference;
				string value = page == null ? Properties.Resources.PreparedExportReportIssuePageHasBeenRemoved : page.Title;
				CreateProperty(PropertyNames.PageTitle, out pageTitle, value);
			}
		}

		public Page PageReference
		{
			get { return pageReference.Value; }
		}

		internal override string Title
		{
			get { return pageTitle.Value; }
		}

		protected override ImmutableList<PreparedExportReport.Issue> ComputeIssues()
		{
			List<PreparedExportReport.Issue> issues = new List<PreparedExportReport.Issue>();
			// A null reference means the page was removed from the document; the node stays in the
			// tree and reports that as an issue.
			if (PageReference == null)
			{
				issues.Add(new PreparedExportReport.Issue(this, Properties.Resources.PreparedExportReportIssuePageHasBeenRemoved));
			}
			return new ImmutableList<PreparedExportReport.Issue>(issues);
		}

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

			// Update PageTitle if the title of the page subtree is changed.
			InternalEventHandler changePageTitle = (DocumentNode node, PropertyName name) =>
			{
				Page page = PageReference;
				if (page != null)
				{
					// Update local page title copy
					pageTitle.Value = page.Title;
				}
			};

			// Fires when the referenced page's Title changes, and also when the reference itself
			// changes, keeping the copied title in step.
			eventManager.AddEventHandler(changePageTitle, Trigger.CreateMutablePropertyTrigger<Page>(this, PropertyNames.PageReference, Page.PropertyNames.Title));
		}

		internal override string GetNodeIcon()
		{
			return "Images/ExportPreview/Page16x16.svg";
		}

		protected override Trigger GetIssuesChangedTrigger()
		{
			// Only a change of the page reference can change the issue list, so only that property
			// is watched.
			return Trigger.CreatePropertyTrigger(this, PropertyNames.PageReference);
		}

		internal override IEnumerable<PreparedExportReportSheetResult> GetPreparedExportReportSheetResults(PreparedExportReportRepeaterResultCache cache)
		{
			PreparedExportReportSheetPageResult result = null;

			// A removed page produces no sheet results at all, rather than a null result.
			if (PageReference == null)
			{
				yield break;
			}

			var pageId = PageReference.DocumentNodeId;

			// The page is looked up by id in the snapshot so the export reads the document as it
			// was when the cache was created, not the live page.
			cache.Snapshot.Read((snapshotDocument) =>
			{
				// The context stack is cloned so later pushes and pops by repeaters do not change
				// the context captured for this sheet.
				result = new PreparedExportReportSheetPageResult(Snapshot<Page>.CreateFromSnapshotNode(snapshotDocument.Pages.Find(p => p.DocumentNodeId == pageId)), cache.ContextStack.Clone());
			});

			yield return result;
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, pageReference);
			SerializeProperty(info, context, pageTitle);
		}

		internal override void UpdateContentAfterRepeaterHasExecuted()
		{
			// If there are dendrograms that need updating, let's update them right away due to the problems outlined below.
			if (this.PageReference != null)
			{
				foreach (var visual in PageReference.Visuals)
				{
					// Only heat maps are handled; their dendrograms are updated here so image
					// export sees current data.
					if (visual.InternalContent is HeatMap heatMap)
					{
						// There is a problem with how DendrogramVisualizations from heat maps are refreshing/updating in the prepared export report page sheets.
						// The graph rendering within the heatMap.Rowdendrogram.Graph and heatMap.ColumnDendrogram.Graph are fine in prepared export report page sheets,
						// but the graph rendering through  heatMap.ExportAsImage(imageStream, imageFormat, isTableVisible, false, false, false, false, null, true)
						// needs the dendrograms to be up to date to properly work with exports in export sheet graph visualizations.
						if (heatMap.RowDendrogram.NeedsRefresh)
							heatMap.RowDendrogram.Update();

						if (heatMap.ColumnDendrogram.NeedsRefresh)
							heatMap.ColumnDendrogram.Update();
					}
				}
			}
		}
	}
}
