/*
 * Builds the data panel's web view out of two child views, one for recommendations and one for the
 * data overview, both created and registered as children in the constructor. Column lists,
 * selected-column updates and shown/hidden notifications from the panel are passed on to the child
 * that handles them. The web client can switch the recommendations on or off through a modify
 * call, and can read both child view ids along with that visibility through "GetPanels".
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Data {
    /// <summary>
    /// Entire data panel as a web view, which instantiates recommendation and data overview views within
    /// </summary>
    [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
    internal class ExtendedDataPanelWebView : NestingWebView<DataPanel> {
        private readonly RecommendationWebView recommendationWebView;
        private readonly DataOverviewWebView dataOverviewWebView;
        /// <summary>
        /// Web control for Data Panel
        /// </summary>
        /// <param name="model">DataPanel model</param>
        public ExtendedDataPanelWebView(DataPanel model) : base(model) {
            dataOverviewWebView = new DataOverviewWebView(model.DataOverview);
            // The recommendation view is given the document found by walking up from the panel's
            // context, plus the panel's recommendation defaults.
            recommendationWebView = new RecommendationWebView(model.Context.GetAncestor<Document>(), model.ShowRecommendationsDefault, model.ShowVisualizationRecommendations);
            AddChild(recommendationWebView);
            AddChild(dataOverviewWebView);
        }

        internal void SetColumns(List<DocumentNodeHandle<DataColumn>> dataColumns) {
            // Both children receive the same list instance.
            recommendationWebView.SetColumns(dataColumns);
            dataOverviewWebView.SetColumns(dataColumns);
        }

        protected override void InvokeModifyImpl(string method, string args) {
            if ("setRecommendationsVisibility".EqualsOrdinal(method)) {
                // Args must be a JSON object. A missing "visible" key hides the recommendations
                // because the default is false, while {"visible":true} shows them.
                JsonBundle bundle = JsonBundle.Deserialize(args);
                recommendationWebView.Visible = bundle.GetBool("visible", false);
            } else {
                base.InvokeModifyImpl(method, args);
            }
        }

        protected override IReadResult InvokeReadImpl(string method, string args, DataPanel snapshotNode, ReadContext context) {
            // Only "GetPanels" is answered here; any other read method gets null.
            if ("GetPanels".Equals(method, StringComparison.Ordinal)) {
                return new JsonBundle()
                    .Add("recommendationViewId", recommendationWebView.Id)
                    .Add("dataOverviewViewId", dataOverviewWebView.Id)
                    .Add("recommendationsTabIsDefault", recommendationWebView.Visible)
                    .AsReadResult();
            }
            return null;
        }

        protected override void OnUpdateRequired(bool isStreaming) { }

        /// <summary>
        /// Selected columns reach only the data overview view.
        /// </summary>
        public void UpdateUI(ICollection<DataColumn> getSelectedColumns) {
            dataOverviewWebView.UpdateUI(getSelectedColumns);
        }

        /// <summary>
        /// Shown and hidden notifications reach only the recommendation view.
        /// </summary>
        internal void OnDataPanelShown() {
            recommendationWebView.OnDataPanelShown();
        }

        internal void OnDataPanelHidden() {
            recommendationWebView.OnDataPanelHidden();
        }
    }
}
