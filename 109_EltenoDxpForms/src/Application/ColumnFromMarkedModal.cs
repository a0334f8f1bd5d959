using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Forms.WebView;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Data;

namespace Elteno.Dxp.Forms.Application
{
	/// <summary>
	/// The "column from marked" dialog of an axis, for when the axis is shown in a modal window:
	/// shows the column from marked web view of the axis in a dialog of its own, which closes when
	/// the view closes. Written from its caller, without a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ColumnFromMarkedModal : Form
	{
		/// <param name="axis">The axis to make the column for.</param>
		public ColumnFromMarkedModal(Axis axis)
		{
			Robustness.ValidateArgumentNotNull("axis", axis);
			ClientSize = new Size(480, 420);
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			MinimizeBox = false;
			MaximizeBox = false;

			var view = new ColumnFromMarkedWebView(axis, true);
			((IDialogWebView)view).AssignOnClosedHandler(Close);
			Controls.Add(new ColumnFromMarkedWebViewControl(view) { Dock = DockStyle.Fill });
		}

		/// <summary>
		/// The browser control that shows the column from marked web view.
		/// </summary>
		private sealed class ColumnFromMarkedWebViewControl : WebViewControl<ColumnFromMarkedWebView>
		{
			public ColumnFromMarkedWebViewControl(ColumnFromMarkedWebView view)
				: base(view)
			{
			}
		}
	}
}
