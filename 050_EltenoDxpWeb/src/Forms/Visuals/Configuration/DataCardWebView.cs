/*
 * Handles client requests for one or more selected visual properties in a document. One request
 * opens a streaming-data limitation child view over the properties' node IDs, and another opens a
 * where-clause expression dialog. Any other method name goes to the base class. The nested adapter
 * builds a single expression adapter spanning every selected property, and produces none unless
 * each property is a data configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Json;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.Data;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Web.Forms.Visuals.Configuration;
using VisualProperty = Elteno.Dxp.Web.Forms.Visuals.Configuration.ConfigurablePropertyWebView.VisualProperty;

namespace Elteno.Dxp.Web.Forms.Visuals.Configuration {

	internal class DataCardWebView : NestingWebView<Document>, ICompanionWebView {
		/// <summary>
		/// Selected properties, kept as passed in; both dialogs are built from them.
		/// </summary>
		private readonly VisualProperty[] visualProperties; 

		public DataCardWebView(Document document, params VisualProperty[] properties) : base(document) {
			visualProperties = properties;
		}

		/// <summary>
		/// Always the default key value.
		/// </summary>
		public WebViewKey Key => default;

		/// <summary>
		/// Yields exactly one view, and only when the sequence is enumerated.
		/// </summary>
		internal static IEnumerable<ICompanionWebView> Create(Document document, VisualProperty[] properties) {
			yield return new DataCardWebView(document, properties);
		}

		protected override void InvokeModifyImpl(string method, string args) {
			if ("ShowStreamingDataLimitationDialog".Equals(method, StringComparison.Ordinal)) {
				// The "isEditMode" flag in the JSON arguments, false when absent.
				var showDialogFromWidget = JsonBundle.Deserialize(args).GetBool("isEditMode", false);

				var visualPropertyIds = visualProperties.Select(p => p.NodeMetadata.Id).ToList();
				// The child gets a callback that removes and disposes it, so it can close itself;
				// it is added before it is initialized.
				var limitationWebView = new StreamingDataLimitationWebView(this.Model, this.RemoveAndDisposeChild<StreamingDataLimitationWebView>, visualPropertyIds, showDialogFromWidget);
				AddChild(limitationWebView);
				limitationWebView.Initialize();
				return;
			}

			if ("ShowWhereClauseExpressionDialog".Equals(method, StringComparison.Ordinal)) {
				var whereXPressionWebViewAdapter = new WhereClauseExpressionAdapter(visualProperties);
				var webView = whereXPressionWebViewAdapter.CreateWhereClauseExpressionWebView();
				ShowDialog(webView);
				return;
			}

			base.InvokeModifyImpl(method, args);
		}

		/// <summary>
		/// Nothing to refresh here on update, streaming or not.
		/// </summary>
		protected override void OnUpdateRequired(bool isStreaming) {
		}

		internal sealed class WhereClauseExpressionAdapter {
			private readonly VisualProperty[] visualProperties;

			internal WhereClauseExpressionAdapter(VisualProperty[] visualProperties) {
				this.visualProperties = visualProperties;
			}

			internal WhereClauseExpressionWebView CreateWhereClauseExpressionWebView() {
				// All is true for an empty array, so an empty selection passes here and is
				// rejected in CreateAdapter.
				var allDataConfigurations = visualProperties.All(p => p.Property is DataConfiguration);
				if (!allDataConfigurations) {
					return null;
				}

				var multiSelectedExpressionAdapter = CreateAdapter(visualProperties);
				return multiSelectedExpressionAdapter != null ? new WhereClauseExpressionWebView(multiSelectedExpressionAdapter.Node, multiSelectedExpressionAdapter) : null;
			}

			private static MultiSelectExpressionAdapter CreateAdapter(VisualProperty[] visualProperties) {
				var expressionAdapters = visualProperties.Select(p => WhereClauseExpressionWebView.CreateExpressionAdapter(p.Property.Node)).ToArray();

				// Title of the adapter's visualization seen as visual content; a null
				// visualization gives an empty title.
				string GetTitle(IExpressionAdapter adapter) => ((VisualContent)adapter.Visualization)?.Title ?? string.Empty;

				// No adapters means there is nothing to combine, so no dialog is built.
				if (expressionAdapters.Length != visualProperties.Length || expressionAdapters.Length == 0) {
					return null;
				}

				return MultiSelectExpressionAdapter.Create(GetTitle, expressionAdapters);
			}
		}
	}
}
