/*
 * Wraps an axis-tray web view around one of several document nodes: an axis, an expression column,
 * a filter rule collection or error bars. Each constructor stores the extra settings its source
 * needs on the view. CreateSettings pairs those settings with the view id for the client. Event
 * handlers are attached once services are available, and author mode is recomputed each time a box
 * is built.
 */
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Framework;
using Elteno.Dxp.Web.Forms.Visuals.Plots;

namespace Elteno.Dxp.Web.Forms.Visuals
{
	/// <summary>
	/// Controls the web user interface of an axis tray.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class AxisTrayWebViewControl : WebViewControl<DocumentNode, AxisTrayWebView>
	{
		public AxisTrayWebViewControl(Axis axis)
			: base(axis)
		{
		}

		public AxisTrayWebViewControl(ExpressionColumn expressionColumn)
			: base(expressionColumn)
		{
		}

		public AxisTrayWebViewControl(FilterRuleCollection ruleCollection, DetachedColumnExpressionAdapter adapter)
			: base(ruleCollection)
		{
			// The adapter is not passed to the base, so it is kept on the view settings instead.
			View.Settings.DetachedExpressionAdapter = adapter;
		}

		public AxisTrayWebViewControl(ErrorBarsWrapper wrapper, bool upper)
			: base(wrapper.ErrorBars)
		{
			// The base receives the whole error bars node, and the sub-expression index and the
			// upper flag narrow the settings to one part of it.
			View.Settings.ErrorBarsIndex = wrapper.SubExpressionIndex;
			View.Settings.ErrorBarsUpper = upper;
		}

		protected override bool IsScriptNode
		{
			get { return true; }
		}

		public JsonBundle CreateSettings()
		{
			return new JsonBundle
			{
				["viewId"] = View.Id.ToString(),
				["settings"] = View.CreateSettings()
			};
		}

		protected override void ServicesAvailable()
		{
			base.ServicesAvailable();
			// Handlers are attached only after the base has finished its own service setup.
			View.AttachEventHandlers();
		}

		protected override Box CreateBoxCore(Box parentBox)
		{
			// Author mode is on only when the control is in author mode and the parent box renders
			// for display; any other render purpose turns it off.
			View.IsInAuthorMode = this.IsInAuthorMode && parentBox.ViewSettings.RenderPurpose == RenderPurpose.Display;
			return base.CreateBoxCore(parentBox);
		}
	}
}
