/*
 * Supplies the properties panel for a table plot: a column-selection view control is created with
 * the panel, attached as a child, and its view's settings are nested into the panel's JSON bundle.
 */
using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	/// <summary>
	/// The properties of a Table plot.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class TablePlotPropertiesButton : VisualPropertiesWebControl<TablePlot>
	{
		public TablePlotPropertiesButton(TablePlot plot, Guid plotWebViewId) : base(plot, plotWebViewId, false)
		{
		}

		protected override VisualPropertiesBase InitializePropertiesCore(bool openingPopout, bool contextSensitive)
		{
			return new TablePlotProperties(Content);
		}

		private sealed class TablePlotProperties : VisualProperties<TablePlot>
		{
			private readonly SelectColumnsWebViewControl webView;

			public TablePlotProperties(TablePlot tablePlot) : base(tablePlot)
			{
				webView = new SelectColumnsWebViewControl(Content);
			}

			internal override void AttachChildren()
			{
				base.AttachChildren();
				// Added with no docking, unlike the fill-docked plot views.
				AddControl(webView, DockStyle.None);
			}

			protected override void CreateSettingsCore(JsonBundle bundle)
			{
				// The column-selection settings go under one key rather than being merged into the
				// top-level bundle.
				bundle["selectColumnsSettings"] = webView.View.CreateSettings();
			}
		}
	}
}
