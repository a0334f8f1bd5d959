/*
 * Builds the graphical table plot from two children: a row-axis tray and the table web view. The
 * constructor creates both, and AttachChildren docks the tray left and the view as fill. The base
 * class reaches the web view, its view object and its id through the overrides. The tray's
 * visibility comes from ShowRowAxisSelector and is tied to a trigger that also watches the row
 * axis expression, with InvalidateLayout as the callback.
 */
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using System;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	/// <summary>
	/// Control for the Graphical Table.
	/// </summary>
	[Internal.DoNotUseOutsideAssembly]
	internal sealed class GraphicalTableWebControl : ExportableTabularPlotWebControl<GraphicalTable>
	{
		private readonly GraphicalTable _visualization;
		private readonly AxisTrayWebControl _rowControl;
		private readonly GraphicalTableWebViewControl _webViewControl;

		/// <summary>
		/// Creates a new webview.
		/// </summary>
		/// <param name="visualization">Visualization.</param>
		public GraphicalTableWebControl(GraphicalTable visualization) : base(visualization)
		{
			_visualization = visualization;

			_webViewControl = new GraphicalTableWebViewControl(_visualization);

			// The composite trigger covers changes to either ShowRowAxisSelector or the row axis
			// expression. It is passed to the tray together with InvalidateLayout, so a change to
			// either property can reach the layout.
			var properties = Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(_visualization, Dxp.Application.Visuals.Miniatures.GraphicalTable.PropertyNames.ShowRowAxisSelector),
				Trigger.CreatePropertyTrigger(_visualization.RowAxis, Dxp.Application.Visuals.Axis.PropertyNames.Expression));
			_rowControl = new AxisTrayWebControl(_visualization.RowAxis, false, () => _visualization.ShowRowAxisSelector, properties,
				InvalidateLayout, Dxp.Application.Visuals.ScaleDock.Near);
		}

		/// <inheritdoc/>
		internal override void AttachChildren()
		{
			base.AttachChildren();

			// The row tray is added first, and then the web view fills the space that remains.
			this.AddPlotControl(_rowControl, DockStyle.Left);
			this.AddPlotControl(_webViewControl, DockStyle.Fill);
		}

		/// <inheritdoc/>
		protected override WebControlBase GetPlotWebViewControl()
		{
			return _webViewControl;
		}

		/// <inheritdoc/>
		protected override Dxp.Application.WebView.Plots.TabularWebView<GraphicalTable> GetWebView()
		{
			return _webViewControl.View;
		}
		
		/// <inheritdoc/>
		protected override VisualPropertiesWebControl<GraphicalTable>? CreatePropertiesControl()
		{
			// Only professional users get a properties button; otherwise no properties control is
			// created.
			return this.IsProfessional ? new VisualContentSimplePropertiesButton<GraphicalTable>(_visualization, GetPlotWebViewId()) : null;
		}

		/// <inheritdoc/>
		protected override Guid GetPlotWebViewId()
		{
			// The properties button is created with this id, which ties it to this web view.
			return _webViewControl.View.Id;
		}
	}

	/// <summary>
	/// WebViewControl for the graphical table.
	/// </summary>
	internal class GraphicalTableWebViewControl : WebViewControlWithDropTargetArea<GraphicalTable, GraphicalTableWebView>
	{
		/// <summary>
		/// Create a new instance of <see cref="GraphicalTableWebViewControl"/>.
		/// </summary>
		/// <param name="model">The model.</param>
		public GraphicalTableWebViewControl(GraphicalTable model)
			: base(model)
		{
		}

		/// <inheritdoc />
		protected override Dxp.Application.Visuals.Styles.Box CreateBoxCore(Dxp.Application.Visuals.Styles.Box parentBox)
		{
			// The box uses TabularContent containment, with this control as its owner, nested
			// inside the parent box.
			return new WebControlBox(ContainmentModel.TabularContent, this, parentBox);
		}
	}
}
