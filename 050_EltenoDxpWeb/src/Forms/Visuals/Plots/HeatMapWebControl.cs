/*
 * Heat map plot control built on the trellised scale plot, with the measure axis tray docked at
 * the bottom. It adds update clustering entries to the context menu for each visible dendrogram
 * that updates manually and does not use a data table, and records each entry's dendrogram in a
 * dictionary. When an entry is selected, the dendrogram update runs under a progress indicator. If
 * the dendrogram is cyclic, a floating window shows a warning table built from HTML controls
 * instead. Every other menu selection goes to the base class.
 */
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Forms.Framework;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;
using Elteno.Dxp.Web.HtmlControls;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	/// <summary>
	/// Control for the Heatmap.
	/// </summary>
	[Internal.DoNotUseOutsideAssembly]
	internal sealed class HeatMapWebControl : TrellisedScalePlotWebControl<HeatMap,HeatMapWebView>
	{
		private readonly HeatMap heatMap;
		private readonly AxisTrayWebControl measureControl;

		/// <summary>
		/// Maps menu item identifiers to dendrograms. It is filled while the context menu items are
		/// generated and read when an item is selected.
		/// </summary>
		private readonly Dictionary<string, Dendrogram> heatMapMenuItemDictionary = new Dictionary<string, Dendrogram>();

		/// <summary>
		/// Creates a new webview.
		/// </summary>
		/// <param name="heatMap">Visualization.</param>
		public HeatMapWebControl(HeatMap heatMap)
			: base(heatMap, heatMap.XAxis, heatMap.YAxis, Dxp.Application.Visuals.ScaleDock.Near)
		{
			this.heatMap = heatMap;
			this.measureControl = new AxisTrayWebControl(heatMap.MeasureAxis, true, () => (heatMap.MeasureAxis.ShowAxisSelector), Trigger.CreatePropertyTrigger(heatMap.MeasureAxis, HeatMapMeasureAxis.PropertyNames.ShowAxisSelector), InvalidateLayout);
		}

		/// <inheritdoc/>
		internal override void AttachChildren()
		{
			base.AttachChildren();
			this.AddPlotControl(this.measureControl, DockStyle.Bottom);
		}

		/// <summary>
		/// Returns the color of the pruning line in the column dendrogram.
		/// </summary>
		/// <returns>Pruning line color.</returns>
		internal Color GetColumnPruningLineColor()
		{
			return this.heatMap.ColumnDendrogram.PruningLineColor;
		}

		/// <summary>
		/// Returns the color of the pruning line in the row dendrogram.
		/// </summary>
		/// <returns>Pruning line color.</returns>
		internal Color GetRowPruningLineColor()
		{
			return this.heatMap.RowDendrogram.PruningLineColor;
		}

		/// <inheritdoc/>
		protected override VisualPropertiesWebControl<HeatMap>? CreatePropertiesControl()
		{
			return this.IsProfessional ? new VisualContentSimplePropertiesButton<HeatMap>(VisualContent, GetPlotWebViewId()) : null;
		}

		/// <inheritdoc/>
		protected override void DropDownMenuItemSelected(object sender, DropDownMenuEventArgs e)
		{
			// Looks up the dendrogram by the event arguments first, then by the clicked item's
			// identifier when that lookup fails and an item exists.
			if (!this.heatMapMenuItemDictionary.TryGetValue(e.Arguments, out var dendrogram) && e.ClickedItem != null)
			{
				this.heatMapMenuItemDictionary.TryGetValue(e.ClickedItem.Identifier, out dendrogram);
			}

			if (dendrogram != null)
			{
				if (!dendrogram.IsCyclic)
				{
					// The update is only allowed for non-cyclic dendrograms and runs under a
					// progress indicator.
					this.GetService<ProgressService>().ExecuteWithProgress(WebControlResources.HeatMapClusteringTitle, WebControlResources.HeatMapClusteringDescription, dendrogram.Update);
				}
				else
				{
					string updateWithCyclicDependenciesScript = GenerateUpdateErrorMessage(dendrogram);
					this.EnqueueScript("UpdateWithCyclicDependencies", sb => sb.Append(updateWithCyclicDependenciesScript));
				}
			}
			else
			{
				// Not a heat map entry, so the base menu handling applies.
				base.DropDownMenuItemSelected(sender, e);
			}
		}

		/// <inheritdoc/>
		protected override IEnumerable<DropDownMenuItem> GenerateContextMenuItems(Point point)
		{
			// The base items come first, and the clustering entries are appended after them.
			foreach (var item in base.GenerateContextMenuItems(point))
			{
				yield return item;
			}

			// The row entry is offered only for a visible dendrogram that passes UpdateAvailable.
			if (this.heatMap.RowDendrogram.Visible && UpdateAvailable(this.heatMap.RowDendrogram))
			{
				var updateRow = new DropDownMenuItem("UpdateRow", WebControlResources.HeatMapUpdateRowClustering);
				this.heatMapMenuItemDictionary.Add(updateRow.Identifier, this.heatMap.RowDendrogram);
				yield return updateRow;
			}

			if (this.heatMap.ColumnDendrogram.Visible && UpdateAvailable(this.heatMap.ColumnDendrogram))
			{
				var updateColumn = new DropDownMenuItem("UpdateColumn", WebControlResources.HeatMapUpdateColumnClustering);
				this.heatMapMenuItemDictionary.Add(updateColumn.Identifier, this.heatMap.ColumnDendrogram);
				yield return updateColumn;
			}
		}

		#region Update on manual with cyclic dependency

		private static bool UpdateAvailable(Dendrogram dendrogram)
		{
			// True only for manually updated clustering that does not take its result from a data
			// table.
			return dendrogram.ManualUpdate && !dendrogram.UseDataTable;
		}

		private static List<HtmlTableRow> GenerateErrorTableDescriptionRows(VisualizationIssue issue)
		{
			var htmlTableRows = new List<HtmlTableRow>();
			foreach (var line in issue.GetIssueDescriptionLines())
			{
				// A blank cell at 8% width indents each description line under the header icon;
				// the 8%/92% split matches the header row.
				var leftCell = new HtmlTableCell { Width = "8%", InnerText = " " };

				var issueDescriptionRow = new HtmlTableRow();
				// Each description line is escaped before it becomes cell text.
				var rightCell = new HtmlTableCell { Width = "92%", InnerText = TextFunctions.Escape(line) };

				issueDescriptionRow.Cells.Add(leftCell);
				issueDescriptionRow.Cells.Add(rightCell);
				htmlTableRows.Add(issueDescriptionRow);
			}

			return htmlTableRows;
		}

		private static HtmlTableRow GenerateErrorTableHeaderRow(VisualizationIssue issue)
		{
			var issueHeaderRow = new HtmlTableRow();

			var imageCell = new HtmlTableCell { Width = "8%" };
			var image = new HtmlImage();
			// The icon follows the issue rank. Any rank without an icon throws.
			switch (issue.Rank)
			{
				case SeverityRank.Error:
					image.ImageUrl = Styles.Visualization.VisualizationCritical;
					break;
				case SeverityRank.Warning:
					image.ImageUrl = Styles.Visualization.VisualizationWarning;
					break;
				case SeverityRank.Notification:
					image.ImageUrl = Styles.Visualization.VisualizationNotification;
					break;
				default:
					throw new EnumNotImplementedException<SeverityRank>(issue.Rank);
			}
			imageCell.Controls.Add(image);

			var titleLabelCell = new HtmlTableCell { Width = "92%" };
			titleLabelCell.Style["font-weight"] = "bold";
			titleLabelCell.InnerText = TextFunctions.Escape(issue.Title);

			issueHeaderRow.Cells.Add(imageCell);
			issueHeaderRow.Cells.Add(titleLabelCell);

			return issueHeaderRow;
		}

		private string GenerateUpdateErrorMessage(Dendrogram dendrogram)
		{
			const int errorTableCharacterWidth = 50;
			// Horizontal orientation selects the column error title; any other orientation selects
			// the row title.
			string type = dendrogram.Orientation == Dxp.Application.Layout.Orientation.Horizontal
				? WebControlResources.HeatMapColumnUpdateWebErrorTitle
				: WebControlResources.HeatMapRowUpdateWebErrorTitle;
			var header = WebControlResources.HeatMapClusteringCircularDependencyMessage;
			// The rank is always Warning, so the header shows the warning icon.
			var issue = new VisualizationIssue(new VisualizationIssueSignature(type, header, SeverityRank.Warning));
			// The table width is 50*7 = 350px.
			var table = new HtmlTable {Width = Localization.FormatInvariant("{0}px", errorTableCharacterWidth*7)};
			var headerRow = GenerateErrorTableHeaderRow(issue);
			var descriptionRows = GenerateErrorTableDescriptionRows(issue);
			table.Rows.Add(headerRow);
			foreach (var row in descriptionRows)
			{
				table.Rows.Add(row);
			}

			// This HTML is placed inside single quotes in the script built below.
			var errorMessage = table.GenerateHtml();

			var panelViewHeader = this.GetService<PanelViewHeaderWebControl>();
			// The window appears at the panel header's X position and 40 pixels below this
			// control's absolute Y position.
			return Localization.FormatInvariant("Elteno.FloatingWindow.showAt('{0}', {1}, {2});", errorMessage, panelViewHeader.Bounds.X, AbsoluteLocation.Y + 40);
		}

		#endregion
	}
}
