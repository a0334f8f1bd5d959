/*
 * Hosts SelectColumnsWebView as a script node. When content is initialized, it appends the view's
 * update script after the base initialization scripts, so the client dialog receives the current
 * settings.
 */
namespace Elteno.Dxp.Web.Forms.Visuals
{
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Json;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Web.Forms.Visuals.Plots;

	/// <summary>
	/// A WebView control responsible for controling the client-side WebView.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SelectColumnsWebViewControl : WebViewControl<DocumentNode, SelectColumnsWebView>
	{
		public SelectColumnsWebViewControl(DocumentNode node) : base(node)
		{
		}

		protected override bool IsScriptNode => true;

		protected override void GetContentInitializationScripts(ScriptChanges scripts)
		{
			base.GetContentInitializationScripts(scripts);
			scripts.Add(new ScriptChange(View.GetUpdateScript()));
		}
	}
}
