using System;
using System.Drawing;
using System.Globalization;
using System.Text;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Application.WebView.Json;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.WebView.Plots
{
	/// <summary>
	/// SummaryTableWebView.
	/// </summary>
	internal class SummaryTableWebView : TabularWebView<SummaryTable>
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SummaryTableWebView"/> class.
		/// </summary>
		public SummaryTableWebView(SummaryTable model)
			: this(model, true)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SummaryTableWebView"/> class with the specified model.
		/// </summary>
		/// <param name="model">The visualization model.</param>
		/// <param name="enableHighlight">True to trigger updates based on model's highlight trigger.</param>
		public SummaryTableWebView(SummaryTable model, bool enableHighlight)
			: base(model, enableHighlight)
		{
		}

		#endregion

		/// <summary>
		/// Creates a js argument for a pending value for the cell at the given row and col index.
		/// </summary>
		/// <param name="rowIndex">The row index of the table cell that the pending is meant for. </param>
		/// <param name="colIndex">The column index of the table cell that the pending is meant for. </param>
		/// <returns>The js function argument for the cell at hand.</returns>
		public static string CreatePendingValueArguments(int rowIndex, int colIndex)
		{
			// The key is the row index, a 'q', then the column index, so "3q7" is row 3, column 7.
			// GetPendingCell splits on 'q' and expects exactly two invariant-culture integers, so
			// both sides must change together.
			return Localization.FormatInvariant("{0}q{1}", rowIndex, colIndex);
		}

		/// <summary>
		/// Creates a table layout for the visualization.
		/// </summary>
		/// <param name="model">The visualization.</param>
		/// <returns>The table layout.</returns>
		public override TableLayoutInternalFromVisualization<SummaryTable> CreateLayout(SummaryTable model)
		{
			TableLayoutOptions layoutOptions = null;
			// When exporting, header repetition and width follow the export settings; otherwise
			// both headers repeat and the width is fixed at 10000.
			if (this.ExportSettings != null)
			{
				layoutOptions = SummaryTableLayoutInternal.CreateDefaultLayoutOptions(
					this.ExportSettings.RepeatColumnHeaders,
					this.ExportSettings.RepeatRowHeaders, 
					this.ExportSettings.ViewportSize.Width);
			}
			else
			{
				layoutOptions = SummaryTableLayoutInternal.CreateDefaultLayoutOptions(true, true, 10000);
			}

			return new SummaryTableLayoutInternal(model, true, ContainerBox, layoutOptions) { SuggestedSize = Size };
		}

		/// <summary>
		/// Gets a default trigger to be used when the InvalidateHighlight method is called.
		/// </summary>
		/// <returns>A trigger that never fires as SummaryTable does not support highlight.</returns>
		protected override Trigger GetHighlightTriggerCore()
		{
			// The summary table keeps no highlight state, so highlight invalidation never causes a
			// re-render.
			return Trigger.NeverTrigger;
		}

		/// <summary>
		/// Gets the pending text for the cell.
		/// </summary>
		/// <param name="snapshotNode">A snapshot of the visualization.</param>
		/// <param name="key">The pending key.</param>
		/// <returns>The text to be presented for the cell as long as the live operation is not completed.</returns>
		protected override PendingCell GetPendingCell(SummaryTable snapshotNode, string key)
		{
			// Keys without exactly one 'q' or with non-integer parts fall back to a generic "..."
			// placeholder instead of throwing.
			var colonIndex = key.Split('q');
			int rowIndex, colIndex;
			if (colonIndex.Length != 2 || !int.TryParse(colonIndex[0], NumberStyles.Integer, Localization.InvariantCulture, out rowIndex) || !int.TryParse(colonIndex[1], NumberStyles.Integer, Localization.InvariantCulture, out colIndex))
			{
				return new PendingCell { Text = "..." };
			}

			// Indices that parse are used directly against the snapshot cell grid; no range check
			// is made here.
			SummaryTableCell tableCell = snapshotNode.Cells[rowIndex, colIndex];
			string text = tableCell.FormattedValue;

			// Pending text is capped at 1000 characters so a very long formatted value cannot
			// bloat the placeholder.
			text = TableLayoutInternal.TruncateString(text, 1000);

			// Numeric cells align far and other cells near, so the placeholder sits where the
			// final value will be drawn.
			var alignment = tableCell.IsNumeric ? Drawing.Enums.SfStringAlignment.Far : Drawing.Enums.SfStringAlignment.Near;
			return new PendingCell
			{
				Text = text,
				HorizontalAlignment = alignment
			};
		}

		/// <summary>
		/// Creates a TableModify object for a particular model.
		/// </summary>
		/// <param name="model">The model to create the TableModify for.</param>
		/// <param name="snapshot">A snapshot of the model to use for layout to sync with the UI.</param>
		/// <returns>A TableModify object for the entire table.</returns>
		public override TableModify<SummaryTable> CreateModify(SummaryTable model, Snapshot<SummaryTable> snapshot)
		{
			return new SummaryTableModify(model, CreateLayout, snapshot);
		}

		protected override bool IsCellMapEvaluatedAndValidInLive()
		{
			return Model.IsCellMapEvaluatedAndValidInLive();
		}

		/// <summary>
		/// Gets the CSS classes that specify table column span for column or row headers, table row span for column or row headers and table cell for the table.
		/// </summary>
		protected override string GetTableCss(SummaryTable snapshotNode)
		{
			var css = new StringBuilder();
			// Row and column headers both use the table header font; a missing font falls back to
			// FontInfo.Null so the CSS is still produced.
			css.AppendLine(GetTableColumnHeaderFontCss(snapshotNode.TableHeaderFontInfo ?? FontInfo.Null));
			css.AppendLine(GetTableRowHeaderFontCss(snapshotNode.TableHeaderFontInfo ?? FontInfo.Null));
			css.AppendLine(GetTableCellFontCss(snapshotNode.TableFontInfo ?? FontInfo.Null));
			return css.ToString();
		}
	}
}
