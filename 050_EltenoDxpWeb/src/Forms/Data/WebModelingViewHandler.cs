/*
 * Decides whether the web UI can edit a view in a connection, and creates the web control that
 * does it. A flyout view is used when it supports the model, and a prompt control is used
 * otherwise.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Data
{
	/// <summary>
	/// Data modeling view handler for web.
	/// </summary>
	[DoNotUseOutsideAssembly]
	sealed class WebModelingViewHandler : IModelingViewHandler
	{
		#region IModelingViewHandler implementation

		public bool SupportsEditView(VirtualJoinViewsModel model, VirtualJoinView view)
		{
			var capabilities = model.DataSource.DataSourceLink.DataAdapter.Capabilities;
			// Every rejecting check comes first and returns false. Only once the view itself
			// passes is a positive answer taken from the adapter's capabilities or, failing that,
			// from the data source link's web UI support.
			if (capabilities.PerformsImplicitAggregation)
				return false;

			if (!capabilities.SupportsIterativeSchemaLoading)
				return false;

			if (!ViewsInConnectionWebView.SupportsEditView(view))
				return false;

			if (ViewsInConnectionWebView.IsSupported(model.DataSource.DataSourceLink.DataAdapter.Capabilities))
				return true;

			var registry = model.ExecutionContext.GetService<GlobalDataAdapterRegistry>();

			return model.DataSource.DataSourceLink.SupportsWebUIs(registry);
		}

		public object CreateView(VirtualJoinViewsModel model)
		{
			// The cast to object gives both branches of the conditional a common type.
			return ViewsInConnectionFlyoutWebView.SupportsModel(model) ? (object)new ViewsInConnectionFlyoutWebView(model) : new ViewsInConnectionPromptControl(model);
		}
		#endregion
	}
}
