/*
 * Base for sheet element views that ignore update requests and, on cancel, stop pending reads in
 * all descendant views before their own.
 */
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Web.Export
{
	[Internal.DoNotUseOutsideAssembly]
	internal abstract class ExportSheetElementView<T> : NestingWebView<T>, IRenderCancelable
        where T : DocumentNode
	{
		protected ExportSheetElementView(T model)
			: base(model)
		{
		}

		protected override void OnUpdateRequired(bool isStreaming)
		{
		}

		void IRenderCancelable.Cancel()
		{
			ForEachDescendant(view =>
			{
				view.CancelAllReadOperations();
			});
			CancelAllReadOperations();
		}
	}
}
