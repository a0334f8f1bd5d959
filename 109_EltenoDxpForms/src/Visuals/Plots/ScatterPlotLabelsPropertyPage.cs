using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

using ExpressionAdapter = Elteno.Dxp.Application.ExpressionAdapter;
using MapChart = Elteno.Dxp.Application.Visuals.MapChart;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// The ScatterPlotLabelsPropertyPage is used to set various settings for labels in a <see cref="ScatterPlot"/>.
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal class ScatterPlotLabelsPropertyPage : PropertyPage
	{
		private ScatterPlotLabelsAdapter adapter;
		private readonly MapChart mapChart;
		private ExternalEventManager eventManager;

		private IContainer components;
		private AxisTrayControl axisTrayControl1;
		private System.Windows.Forms.Label label1;
		private LabelWithDivider labelWithDivider;
		private ValueRendererSettingsControl valueRendererSettingsControl;
		private LabelVisibilityControl labelVisibilityControl;

		// Needed for designer
		private ScatterPlotLabelsPropertyPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Creates an instance of ScatterPlotPropertyPage bound to the given <see cref="ScatterLayer"/>.
		/// </summary>
		/// <param name="layer">The <see cref="ScatterLayer"/> to be bound to.</param>
		/// <param name="topicId">The help topic relevant for this page. May be <c>null</c>.</param>
		public ScatterPlotLabelsPropertyPage(ScatterLayer layer, string topicId)
			: base(topicId)
		{
			Robustness.ValidateArgumentNotNull("layer", layer);

			InitializeComponent();
			this.adapter = new ScatterPlotLabelsAdapter(layer);
			SetUpTriggers();
			InitControls();
		}

		/// <summary>
		/// Creates an instance of ScatterPlotPropertyPage bound to the given <see cref="ScatterPlot3D"/>.
		/// </summary>
		/// <param name="plot3D">The <see cref="ScatterPlot3D"/> to be bound to.</param>
		/// <param name="topicId">The help topic relevant for this page. May be <c>null</c>.</param>
		public ScatterPlotLabelsPropertyPage(ScatterPlot3D plot3D, string topicId)
			: base(topicId)
		{
			Robustness.ValidateArgumentNotNull("plot3D", plot3D);

			InitializeComponent();
			this.adapter = new ScatterPlotLabelsAdapter(plot3D);
			SetUpTriggers();
			InitControls();
		}

		/// <summary>
		/// Creates an instance of ScatterPlotPropertyPage bound to the given <see cref="MapChart"/>.
		/// </summary>
		/// <param name="mapChart">The <see cref="MapChart"/> to be bound to.</param>
		/// <param name="topicId">The help topic relevant for this page. May be <c>null</c>.</param>
		public ScatterPlotLabelsPropertyPage(MapChart mapChart, string topicId)
			: base(topicId)
		{
			Robustness.ValidateArgumentNotNull("mapChart", mapChart);

			InitializeComponent();
			this.mapChart = mapChart;
			// The map chart constructor picks its adapter from the background type instead of
			// taking it from the argument.
			UpdateMapChartAdapter();
			SetUpTriggers();
			InitControls();
		}

		/// <summary>
		/// Creates an instance of ScatterPlotPropertyPage bound to the given <see cref="FeatureLayerVisualization"/>.
		/// </summary>
		/// <param name="featureLayerVisualization">The <see cref="FeatureLayerVisualization"/> to be bound to.</param>
		/// <param name="topicId">The help topic relevant for this page. May be <c>null</c>.</param>
		public ScatterPlotLabelsPropertyPage(FeatureLayerVisualization featureLayerVisualization, string topicId)
			: base(topicId)
		{
			Robustness.ValidateArgumentNotNull("featureLayerVisualization", featureLayerVisualization);

			InitializeComponent();
			this.adapter = new ScatterPlotLabelsAdapter(featureLayerVisualization);
			SetUpTriggers();
			InitControls();
		}

		/// <summary>
		/// Sets up the triggers.
		/// </summary>
		private void SetUpTriggers()
		{
			// Disposing the old manager detaches handlers bound to the previous adapter before
			// triggers for the new one are added.
			if (eventManager != null)
				eventManager.Dispose();
			eventManager = new ExternalEventManager();
			if (mapChart != null)
			{
				// Only map charts can switch their labelled object, so only they listen for
				// background type changes.
				eventManager.AddEventHandler(MapChartBackgroundTypeChanged,
											 Trigger.CreatePropertyTrigger(mapChart, MapChart.PropertyNames.BackgroundType));
			}
			eventManager.AddEventHandler(UpdateControls, adapter.CreateUpdateControlsTrigger());
		}

		/// <summary>
		/// Updates the controls when background type is changed.
		/// </summary>
		private void MapChartBackgroundTypeChanged()
		{
			UpdateMapChartAdapter();
			// An adapter can be empty when the map has no feature layer; the tray is then disabled
			// and cleared rather than bound to a null column.
			if (adapter.IsEmpty())
			{
				axisTrayControl1.Enabled = false;
				axisTrayControl1.Reset();
			}
			else
			{
				axisTrayControl1.Enabled = true;
				// ReplaceExpressionAdapter is used here because Init has already run once in
				// InitControls.
				axisTrayControl1.ReplaceExpressionAdapter(new ExpressionAdapter.PlotColumnExpressionAdapter(adapter.LabelColumn, true, true));
			}
			ChangeImageRenderingControlVisibility();
			// Triggers are rebuilt after the adapter swap; otherwise updates would still come from
			// the old layer.
			SetUpTriggers();
			UpdateControls();
		}

		private void UpdateMapChartAdapter()
		{
			if (mapChart.BackgroundType != BackgroundType.CoordinateSystem)
			{
				this.adapter = new ScatterPlotLabelsAdapter(mapChart.ScatterLayer);
			}
			else
			{
				this.adapter = new ScatterPlotLabelsAdapter(mapChart.FindFeatureLayer());
			}
		}

		/// <summary>
		/// Initiates the controls.
		/// </summary>
		private void InitControls()
		{
			if (adapter.IsEmpty())
			{
				axisTrayControl1.Enabled = false;
			}
			else
			{
				axisTrayControl1.Enabled = true;
				axisTrayControl1.ExcludeExpressionAlias = true;
				axisTrayControl1.AutoSize = false;
				axisTrayControl1.Init(new ExpressionAdapter::PlotColumnExpressionAdapter(adapter.LabelColumn, true, true));
			}
			ChangeImageRenderingControlVisibility();
			UpdateControls();
		}

		/// <summary>
		/// Changes the image rendering control visibility.
		/// </summary>
		private void ChangeImageRenderingControlVisibility()
		{
			labelVisibilityControl.Init(adapter);
			// Rendering settings are hidden for 3D scatter plots and shown but disabled for
			// feature layers, which have no renderer settings adapter.
			bool visible = !adapter.Is3DScatterPlot();
			this.valueRendererSettingsControl.Visible = visible;
			labelWithDivider.Visible = visible;
			if (visible)
			{
				if(adapter.IsScatterLayer())
				{
					valueRendererSettingsControl.Enabled = true;
					labelWithDivider.Enabled = true;
					valueRendererSettingsControl.Init(adapter.GetScatterLayerRendererSettingsAdapter(), true);
				}
				else
				{
					valueRendererSettingsControl.Enabled = false;
					labelWithDivider.Enabled = false;
				}
			}
		}

		/// <inheritdoc/>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
				if (eventManager != null)
				{
					eventManager.Dispose();
					eventManager = null;
				}
				// Dropping the adapter releases the document objects it wraps.
				this.adapter = null;
			}
			base.Dispose(disposing);
		}

		/// <inheritdoc/>
		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();
			labelVisibilityControl.OnUpdateControls();
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ScatterPlotLabelsPropertyPage));
			this.axisTrayControl1 = new AxisTrayControl();
			this.label1 = new System.Windows.Forms.Label();
			this.labelWithDivider = new LabelWithDivider();
			this.valueRendererSettingsControl = new ValueRendererSettingsControl();
			this.labelVisibilityControl = new LabelVisibilityControl();
			this.SuspendLayout();
			// 
			// axisTrayControl1
			// 
			this.axisTrayControl1.AllowDrop = true;
			resources.ApplyResources(this.axisTrayControl1, "axisTrayControl1");
			this.axisTrayControl1.BackColor = System.Drawing.Color.White;
			this.axisTrayControl1.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.axisTrayControl1.Centered = false;
			this.axisTrayControl1.Name = "axisTrayControl1";
			this.axisTrayControl1.ShowBorder = true;
			this.axisTrayControl1.ShowCumulativeSum = false;
			this.axisTrayControl1.Vertical = false;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// labelWithDivider
			// 
			resources.ApplyResources(this.labelWithDivider, "labelWithDivider");
			this.labelWithDivider.Name = "labelWithDivider";
			// 
			// valueRendererSettingsControl
			// 
			resources.ApplyResources(this.valueRendererSettingsControl, "valueRendererSettingsControl");
			this.valueRendererSettingsControl.MinimumSize = new System.Drawing.Size(200, 122);
			this.valueRendererSettingsControl.Name = "valueRendererSettingsControl";
			// 
			// labelVisibilityControl
			// 
			resources.ApplyResources(this.labelVisibilityControl, "labelVisibilityControl");
			this.labelVisibilityControl.Name = "labelVisibilityControl";
			// 
			// ScatterPlotLabelsPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.labelVisibilityControl);
			this.Controls.Add(this.valueRendererSettingsControl);
			this.Controls.Add(this.labelWithDivider);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.axisTrayControl1);
			this.MinimumSize = new System.Drawing.Size(310, 335);
			this.Name = "ScatterPlotLabelsPropertyPage";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
