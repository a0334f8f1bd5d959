using Elteno.Dxp.Forms.WebView;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Data;

namespace Elteno.Dxp.Forms.Data.Access
{
	/// <summary>
	/// Shows a views in connection web view (the custom views editor) in a browser control.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ViewsInConnectionControl : WebViewControl<ViewsInConnectionWebViewBase>
	{
		/// <summary>
		/// Creates the control for the given view.
		/// </summary>
		public ViewsInConnectionControl(ViewsInConnectionWebViewBase view)
			: base(view)
		{
		}
	}
}
