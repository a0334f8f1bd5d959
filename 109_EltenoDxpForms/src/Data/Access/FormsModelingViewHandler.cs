/*
 * Chooses which views dialog to create for a virtual join views model, based on the model itself
 * and then on its data adapter's capabilities.
 */
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Forms.Data.Access.Olap;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Data;

namespace Elteno.Dxp.Forms.Data.Access
{
    // FormsModelingViewHandler is for internal use only and is subject to change without notice. Do not use.
    /// <summary>
    /// Allows for customizing views dialog
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class FormsModelingViewHandler : IModelingViewHandler
    {
        /// <inheritdoc/>
        public bool SupportsEditView(VirtualJoinViewsModel model, VirtualJoinView view)
        {
            // Every view is reported as editable, whatever the model or view.
            return true;
        }

        /// <inheritdoc/>
        public object CreateView(VirtualJoinViewsModel model)
        {
            // Checks run in order and the first match wins, so an adapter that both supports
            // custom modeling and aggregates implicitly gets the custom dialog.
            if (ViewsInConnectionFlyoutWebView.SupportsModel(model))
            {
                return new ViewsInConnectionFlyoutWebView(model);
            }

            var c = model.DataSource.DataSourceLink.DataAdapter.Capabilities;
            if (c.SupportsCustomModeling)
            {
                return new CustomViewsInConnectionDialog(model);
            }

            if (c.PerformsImplicitAggregation)
            {
                return new CubeVirtualJoinViewsDialog(model);
            }

            if (c.SupportsIterativeSchemaLoading)
            {
                return new TabularVirtualJoinViewsDialog2(model);
            }

            // Fallback when the web view does not support the model and none of the listed
            // capabilities is set.
            return new TabularVirtualJoinViewsDialog(model);
        }
    }
}
