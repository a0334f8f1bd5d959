using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Forms.WebView;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Forms.Data.Transformations.Common {
	/// <summary>
	/// Lightweight control to render the "preview" of query results. The control is rendered
	/// by our HTML / JS.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ReaderPreviewGridControl : WebViewControl<ReaderPreviewGridView> {
		public ReaderPreviewGridControl(ReaderPreviewGridView readerPreviewGridView) : base(readerPreviewGridView) {
			Margin = new Padding(0);
		}

		/// <summary>
		/// This constructor leaves the margin at its default and passes no view to the base.
		/// </summary>
		public ReaderPreviewGridControl() {
		}

		/// <summary>
		/// Update the control with a Reader Preview result, propagated to the underlying <see cref="ReaderPreviewGridView"/>.
		/// </summary>
		/// <param name="cells">Reader Preview data to populate grid with.</param>
		public void UpdateCellMap(ReaderPreviewTableCellMap cells) {
			View.UpdateData(cells);
		}

		/// <summary>
		/// Update the control with a test query result, propagated to the underlying <see cref="ReaderPreviewGridView"/>.
		/// </summary>
		/// <param name="cells">Test query data to populate grid with.</param>
		public void UpdateCellMap(CxxViewResultTableCellMap cells) {
			// The second argument is left null for test query results.
			View.UpdateData(cells, null);
		}

		/// <summary>
		/// Invoke an update of the grid without affecting the data.
		/// Useful to test things like changing error messages.
		/// </summary>
		public void UpdateWithEmptyCellMap() {
			View.UpdateWithEmptyData();
		}

		/// <summary>
		/// Handles keyboard events, currently only handles navigation.
		/// </summary>
		/// <param name="e">Event arguments for the key down event.</param>
		/// <returns>true, if the event was handled and should not propagate further</returns>
		protected override bool HandleKeyDown(PreviewKeyDownEventArgs e) {
			switch (e.KeyCode) {
				case Keys.Space:
				case Keys.Left:
				case Keys.Right:
				case Keys.Up:
				case Keys.Down:
				case Keys.PageUp:
				case Keys.PageDown:
				case Keys.Home:
				case Keys.End:
					var json = new JsonBundle();
					json["keyCode"] = e.KeyValue;
					json["shiftKey"] = e.Shift;
					json["ctrlKey"] = e.Control;
					// The web view gets the Windows key value with the Shift and Ctrl states, so
					// the script side can tell a plain arrow from a Shift or Ctrl combination.
					View.InvokeModify("KeyDown", JsonSerializer.Serialize(json));
					// Marking the key as an input key keeps Windows Forms from treating arrows,
					// paging keys and Space as dialog navigation, so the next KeyDown reaches this
					// control instead of moving focus.
					e.IsInputKey = true;
					return true;
				default:
					// All other keys, including Tab and Enter, go to the base handling, which
					// keeps the usual form behaviour.
					return base.HandleKeyDown(e);
			}
		}
	}
}
