/*
 * Toolbar button that refreshes a visualization's on-demand data. Its visibility is computed
 * asynchronously from AnyDataTableNeedsRefresh on a snapshot of the plot and is tied to the plot's
 * refresh trigger. Clicking runs the refresh inside one transaction under a progress dialog, and
 * for heat maps it also updates any stale dendrograms.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	[DoNotUseOutsideAssembly]
	internal class RefreshButtonWebSpecification : ButtonSpecification
	{
		private readonly Visualization plot;
		private readonly AsyncProperty<bool> isVisible;

		public RefreshButtonWebSpecification(Visualization plot, WebControlBase invalidationTarget)
			: base(WebControlResources.RefreshDataTable)
		{
			this.plot = plot;
			ClickAction = OnClick;

			// InvalidateContent of the given target is passed as the callback, so the caller
			// chooses which control is invalidated for this property.
			isVisible = AsyncProperty<bool>.Create(this.plot, this.plot.GetDataTablesNeedsRefreshTrigger(),
			                                       snapshotPlot => snapshotPlot.AnyDataTableNeedsRefresh, invalidationTarget.InvalidateContent);
		}

		private void OnClick(System.Drawing.Rectangle rectangle)
		{
			ProgressService progressService = ((DocumentNode)plot).Context.GetService<ProgressService>();
			// A CanceledException thrown during the refresh is caught and ignored; any other
			// exception reaches the caller.
			try
			{
				progressService.ExecuteWithProgress(WebControlResources.RefreshingProgressTitle, string.Empty, () =>
					((DocumentNode)plot).Transactions.ExecuteTransaction(() =>
					{
						using (new Elteno.Dxp.Framework.Utilities.DataViewEvaluationOnApplicationThreadSuppression())
						{
							plot.RefreshOnDemandData();
						}
						// Dendrograms are checked only after the data refresh, and each one
						// updates only if it needs to: a stale row dendrogram with a current
						// column one updates just the row.
						if (plot is HeatMap heatMap && (heatMap.RowDendrogram.NeedsRefresh || heatMap.ColumnDendrogram.NeedsRefresh))
						{
							progressService.ExecuteWithProgressOrSubtask(Dendrogram.GetClusteringProgressString(), Dendrogram.GetCalculatingPropgressString(), () =>
							{
								if(heatMap.RowDendrogram.NeedsRefresh)
								{
									heatMap.RowDendrogram.Update();
								}

								if(heatMap.ColumnDendrogram.NeedsRefresh)
								{
									heatMap.ColumnDendrogram.Update();
								}
							});
						}
					})
				);
			}
			catch (CanceledException)
			{
			}
		}

		public override bool Visible => isVisible.Value;

		protected override string GetSvgUrl()
		{
			return @"Images/Buttons/Refresh.svg";
		}

		protected override IEnumerable<string> EnumerateClasses()
		{
			yield return "refresh-button";
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				// The async visibility property is disposed only when disposing is true, after the
				// base has disposed its own resources.
				isVisible.Dispose();
			}
		}
	}
}
