/*
 * Hosts a tabular visualization in the web form. It keeps the plot's issue list recomputed in the
 * background whenever the plot's render trigger fires, builds copy-cell and replace-value context
 * menu items for the cell under a point, and exports the table as a spreadsheet. Points are
 * shifted by the canvas padding before hit testing, and menu actions reach the browser by
 * enqueueing script.
 */
using System;
using System.Drawing;
using System.IO;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots {
	internal abstract class ExportableTabularPlotWebControl<T> : VisualizationWebControl<T>, IWebExportable
		where T: TableBase, IExportableTabularVisualization {

		/// <summary>
		/// The padding is subtracted from incoming points, so a point at (10, 7) is looked up as
		/// (6, 3).
		/// </summary>
		protected const int LeftCanvasPadding = 4;
		protected const int TopCanvasPadding = 4;
		private readonly IExportableTabularVisualization tablePlot;
		/// <summary>
		/// This is set to null on dispose, so a second Dispose call does nothing.
		/// </summary>
		private AsyncProperty<VisualizationIssueCollection> hasIssues;

		protected abstract WebControlBase GetPlotWebViewControl();
		protected abstract TabularWebView<T> GetWebView();

		protected ExportableTabularPlotWebControl(T plot) : base(plot) {
			tablePlot = plot;
			// The compute callback builds a fresh collection each time the render trigger fires,
			// and the completion callback passes the finished value to UpdateIssues.
			hasIssues = AsyncProperty<VisualizationIssueCollection>.Create(plot, plot.GetRenderTrigger(), plotToUse => {
				VisualizationIssueCollection issues = new VisualizationIssueCollection();
				plotToUse.GeneratePlotIssues(issues);
				return issues;
			}, () => UpdateIssues(hasIssues.Value));
		}

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
			if (hasIssues != null) {
				hasIssues.Dispose();
				hasIssues = null;
			}
		}

		public IExportableTabularVisualization GetIExportableTabularVisualization() {
			return tablePlot;
		}

		/// <summary>
		/// Returns null when no cell lies under the point, so no copy item is offered. The cell is
		/// captured now, and its text reaches the browser script as a JSON bundle only when the
		/// item is clicked.
		/// </summary>
		protected override DropDownMenuItem GetCopyCellDropDownMenuItems(Point point) {
			TableCell cell = GetCellAtPoint(point);
			if (cell == null) {
				return null;
			}
			return new CopyCellMenuItem(() => {
				JsonBundle bundle = new JsonBundle();
				bundle["text"] = cell.Text;
				EnqueueScript("CopyCellValue", builder => builder.Append(Localization.FormatInvariant("Elteno.Visuals.Table.Plot.copyCellValue({0});", JsonSerializer.Serialize(bundle))));
			}) {
				Enabled = !cell.CanHaveImage
			};
		}

		private class CopyCellMenuItem : DropDownMenuItem {
			private readonly Action action;
			public CopyCellMenuItem(Action action) : base("CopyCell", WebControlResources.MenuItemCopyCellValue) {
				this.action = action;
			}
			public override bool OnClicked() {
				action();
				return base.OnClicked();
			}
		}

		/// <summary>
		/// The item is offered only in author mode, for non-header cells, when the layout allows
		/// replacing values; otherwise this returns null. A cell that is not editable still gets
		/// the item, but disabled.
		/// </summary>
		protected override DropDownMenuItem GetReplaceValueDropDownMenuItems(Point point) {
			TableCell cell = GetCellAtPoint(point);
			if (cell == null) {
				return null;
			}

			var view = GetWebView();
			if (view == null) {
				return null;
			}

			var model = view.Model;
			// The click action captures this model and layout, so the script is generated against
			// the same layout that decided whether the item is enabled.
			var tableLayout = view.CreateLayout(model);
			if (!tableLayout.Options.AllowReplaceValues || cell.CellType == TableCellType.Header || !IsInAuthorMode) {
				return null;
			}

			int row = cell.RowIndex;
			int column = cell.ColumnIndex;
			bool enableMenuItem = tableLayout.IsCellEditable(row, column);

			return new ReplaceValueDropDownMenuItem(() => {
				Point adjustedForPadding = GetPointAdjustedForPadding(point);
				string scriptCode = view.GenerateReplaceValuesScriptForViewportPoint(adjustedForPadding, model, tableLayout, row, column);
				EnqueueScript("ReplaceValues", builder => builder.Append(scriptCode));
			}) {
				Enabled = enableMenuItem
			};
		}

		/// <returns>That table cell at the point specified; or null if the point is not within the table.</returns>
		/// <remarks>
		/// The point specified should have a coordinate system defined by the rectangle returned by <see cref="VisualizationWebControl{T}.GetPlotBounds"/>.
		/// </remarks>
		protected TableCell GetCellAtPoint(Point point) {
			// An empty point, (0, 0), counts as no point and is not hit tested.
			if (point.IsEmpty) {
				return null;
			}

			Point adjustedForPadding = GetPointAdjustedForPadding(point);
			return GetWebView().GetCellAtPoint(new Point(adjustedForPadding.X, adjustedForPadding.Y));
		}

		/// <summary>
		/// "ExportFormatted" keeps formatting and "ExportInvariant" excludes it. Any other argument
		/// throws before anything is written to the stream.
		/// </summary>
		void IWebExportable.Export(Stream exportStream, string arguments) {
			bool excludeFormatting;
			switch (arguments) {
				case "ExportFormatted":
					excludeFormatting = false;
					break;
				case "ExportInvariant":
					excludeFormatting = true;
					break;
				default:
					throw ExceptionHelper.Argument("Unknown argument '{0}'.", arguments);
			}
			tablePlot.ExportDataByTypeIdentifier(DataWriterTypeIdentifiers.SpreadsheetDataWriter, exportStream, excludeFormatting, false);
		}

		private static Point GetPointAdjustedForPadding(Point point) {
			return new Point(point.X - LeftCanvasPadding, point.Y - TopCanvasPadding);
		}
	}
}
