namespace Elteno.Dxp.Application.WebView
{
	/// <summary>
	/// Marks a web view that can render its visualization off screen into an image (for export
	/// and printing). The view registry maps each model type to such a view type.
	/// </summary>
	internal interface IOffscreenRenderableWebView
	{
	}
}
