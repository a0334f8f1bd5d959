using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Visuals;

namespace Elteno.Dxp.Forms.WebView
{
	/// <summary>
	/// The controller of an axis tray web view: the context menu of a tray item is the native
	/// menu of the tray's expression, built by an <see cref="AxisTrayViewController"/> on the
	/// view's live expression adapter.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class AxisTrayWebViewController : WebViewController
	{
		private readonly AxisTrayWebView view;
		private AxisTrayViewController trayController;

		public AxisTrayWebViewController(AxisTrayWebView view) : base(view)
		{
			this.view = view;
		}

		/// <summary>
		/// Shows the context menu of the tray item whose index the message holds (the first item
		/// when it names none).
		/// </summary>
		protected override void ShowContextMenu(JsonBundle message)
		{
			if (trayController == null)
			{
				trayController = new AxisTrayViewController(view.LiveAdapter, Host);
			}
			trayController.ShowContextMenu(message.GetInt("index", 0));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && trayController != null)
			{
				trayController.Dispose();
				trayController = null;
			}
			base.Dispose(disposing);
		}
	}
}
