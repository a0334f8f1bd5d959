using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// This class encapsulates and hides the differences between <see cref="FeatureLayer"/> and <see cref="ScatterLayer"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ScatterPlotLabelsAdapter
	{
		private readonly ScatterLayer scatterLayer;
		private readonly ScatterPlot3D plot3D;
		private readonly FeatureLayer featureLayer;
		private readonly FeatureLayerVisualization featureLayerVisualization;

		/// <summary>
		/// Instantiates an instance of ScatterPlotLabelsAdapter
		/// </summary>
		/// <param name="scatterLayer">The <see cref="ScatterLayer"/> to be adapted.</param>
		public ScatterPlotLabelsAdapter(ScatterLayer scatterLayer)
		{
			Robustness.ValidateArgumentNotNull("scatterLayer", scatterLayer);
			this.scatterLayer = scatterLayer;
		}

		/// <summary>
		/// Instantiates an instance of ScatterPlotLabelsAdapter
		/// </summary>
		/// <param name="plot3D">The <see cref="ScatterPlot3D"/> to be adapted.</param>
		public ScatterPlotLabelsAdapter(ScatterPlot3D plot3D)
		{
			Robustness.ValidateArgumentNotNull("plot3D", plot3D);
			this.plot3D = plot3D;
		}

		/// <summary>
		/// Instantiates an instance of ScatterPlotLabelsAdapter
		/// </summary>
		/// <param name="featureLayer">The <see cref="FeatureLayer"/> to be adapted.</param>
		public ScatterPlotLabelsAdapter(FeatureLayer featureLayer)
		{
			// No null check here: the map chart page passes the result of FindFeatureLayer, and
			// IsEmpty reports the null case.
			this.featureLayer = featureLayer;
		}

		/// <summary>
		/// Instantiates an instance of ScatterPlotLabelsAdapter
		/// </summary>
		/// <param name="featureLayerVisualization">The <see cref="FeatureLayerVisualization"/> to be adapted.</param>
		public ScatterPlotLabelsAdapter(FeatureLayerVisualization featureLayerVisualization)
		{
			Robustness.ValidateArgumentNotNull("featureLayerVisualization", featureLayerVisualization);
			this.featureLayerVisualization = featureLayerVisualization;
		}

		/// <summary>
		/// Gets or sets the label visibility.
		/// </summary>
		public LabelVisibility LabelVisibility
		{
			// Fields are checked in a fixed order; since only one is set, the order just decides
			// which object answers.
			get
			{
				if (scatterLayer != null)
					return scatterLayer.LabelVisibility;
				if (plot3D != null)
					return plot3D.LabelVisibility;
				if (featureLayer != null)
					return featureLayer.LabelVisibility;
				if (featureLayerVisualization != null)
					return featureLayerVisualization.LabelVisibility;
				// Reached only for an empty adapter; the enum's default value is returned instead
				// of throwing.
				return default(LabelVisibility);
			}
			set
			{
				if (scatterLayer != null)
					scatterLayer.LabelVisibility = value;
				else if (plot3D != null)
					plot3D.LabelVisibility = value;
				else if (featureLayer != null)
					featureLayer.LabelVisibility = value;
				else if (featureLayerVisualization != null)
					featureLayerVisualization.LabelVisibility = value;
			}
		}

		/// <summary>
		/// Gets the label column.
		/// </summary>
		public LabelColumn LabelColumn
		{
			get
			{
				if (scatterLayer != null)
					return scatterLayer.LabelColumn;
				if (plot3D != null)
					return plot3D.LabelColumn;
				if (featureLayer != null)
					return featureLayer.LabelColumn;
				if (featureLayerVisualization != null)
					return featureLayerVisualization.LabelColumn;
				// An empty adapter yields null, so callers must check IsEmpty before building
				// expression adapters from this column.
				return null;
			}
		}

		/// <summary>
		/// Gets or sets the layout of markers and labels.
		/// </summary>
		public MarkerLabelLayout MarkerLabelLayout
		{
			get
			{
				if (scatterLayer != null)
					return scatterLayer.MarkerLabelLayout;
				// Objects other than scatter layers have no layout setting; Auto is
				// reported and writes are ignored.
				return MarkerLabelLayout.Auto;
			}
			set
			{
				if (scatterLayer != null)
					scatterLayer.MarkerLabelLayout = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show empty labels.
		/// </summary>
		public bool ShowEmptyLabels
		{
			get
			{
				// Only scatter layers support empty labels; every other wrapped object reads false
				// and ignores writes.
				return scatterLayer != null && scatterLayer.ShowEmptyLabels;
			}
			set
			{
				if (scatterLayer != null)
					scatterLayer.ShowEmptyLabels = value;
			}
		}

		/// <summary>
		/// Gets or sets the maximum number of labels.
		/// </summary>
		public int MaxNumberOfLabels
		{
			get
			{
				if (scatterLayer != null)
					return scatterLayer.MaxNumberOfLabels;
				if (plot3D != null)
					return plot3D.MaxNumberOfLabels;
				// Zero is returned for feature layers and empty adapters, which have no label
				// limit here.
				return 0;
			}
			set
			{
				if (scatterLayer != null)
					scatterLayer.MaxNumberOfLabels = value;
				else if (plot3D != null)
					plot3D.MaxNumberOfLabels = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether tiled markers are on.
		/// </summary>
		public bool IsTiledMarkersOn
		{
			get
			{
				return scatterLayer != null && scatterLayer.IsTiledMarkersOn;
			}
		}

		/// <summary>
		/// Returns whether this adapter holds a ScatterLayer.
		/// </summary>
		/// <returns><c>true</c> if this adapter holds a ScatterLayer; otherwise, <c>false</c>.</returns>
		public bool IsScatterLayer()
		{
			return scatterLayer != null;
		}

		/// <summary>
		/// Returns whether this adapter holds a ScatterPlot3D.
		/// </summary>
		/// <returns><c>true</c> if this adapter holds a ScatterPlot3D; otherwise, <c>false</c>.</returns>
		public bool Is3DScatterPlot()
		{
			return plot3D != null;
		}

		/// <summary>
		/// Returns whether this adapter holds a FeatureLayer.
		/// </summary>
		/// <returns><c>true</c> if this adapter holds a FeatureLayer; otherwise, <c>false</c>.</returns>
		public bool IsFeatureLayer()
		{
			return featureLayer != null;
		}

		/// <summary>
		/// Returns whether this adapter holds a FeatureLayerVisualization
		/// </summary>
		/// <returns><c>true</c> if this adapter holds a FeatureLayerVisualization; otherwise, <c>false</c>.</returns>
		public bool IsFeatureLayerVisualization()
		{
			return featureLayerVisualization != null;
		}

		/// <summary>
		/// Returns true if no object is wrapped.
		/// </summary>
		/// <returns></returns>
		public bool IsEmpty()
		{
			return scatterLayer == null && plot3D == null && featureLayer == null && featureLayerVisualization == null;
		}

		/// <summary>
		/// Returns true if other labels are visible.
		/// </summary>
		/// <returns></returns>
		public bool AreOtherVisibleLabels()
		{
			// True only for pie markers on a scatter layer with at least one of category, value or
			// percentage labels turned on.
			return IsScatterLayer()
				   && scatterLayer.MarkerClass == MarkerClass.Chart
				   &&
				   (scatterLayer.PieMarker.VisualAttributes.LabelCategory ||
					scatterLayer.PieMarker.VisualAttributes.LabelValue ||
					scatterLayer.PieMarker.VisualAttributes.LabelPercentage);
		}

		/// <summary>
		/// Gets a <see cref="ScatterLayerRendererSettingsAdapter"/> for the wrapped ScatterLayer, or <c>null</c> if none is wrapped.
		/// </summary>
		/// <returns></returns>
		public ScatterLayerRendererSettingsAdapter GetScatterLayerRendererSettingsAdapter()
		{
			if (this.scatterLayer != null)
			{
				// A new adapter is created on each call, so callers must not rely on getting the
				// same instance back.
				return new ScatterLayerRendererSettingsAdapter(scatterLayer);
			}
			return null;
		}

		#region CreateTrigger

		/// <summary>
		/// Creates trigger for adapter.
		/// </summary>
		/// <returns>The trigger.</returns>
		internal Trigger CreateUpdateControlsTrigger()
		{
			if (scatterLayer != null)
			{
				return CreateScatterLayerTrigger(scatterLayer);
			}
			if (plot3D != null)
			{
				return Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger(plot3D, ScatterPlot3D.PropertyNames.LabelVisibility, ScatterPlot3D.PropertyNames.MaxNumberOfLabels),
					Trigger.CreatePropertyTrigger(plot3D.LabelColumn, ExpressionColumn.PropertyNames.Expression));
			}
			if (featureLayer != null)
			{
				return Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger(featureLayer, FeatureLayer.PropertyNames.LabelVisibility),
					Trigger.CreatePropertyTrigger(featureLayer.LabelColumn, ExpressionColumn.PropertyNames.Expression));
			}
			if (featureLayerVisualization != null)
			{
				return Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger(featureLayerVisualization, FeatureLayerVisualization.PropertyNames.LabelVisibility),
					Trigger.CreatePropertyTrigger(featureLayerVisualization.LabelColumn, ExpressionColumn.PropertyNames.Expression));
			}
			// An empty adapter gets a trigger that never fires, so callers can register it without
			// a null check.
			return Trigger.NeverTrigger;
		}

		/// <summary>
		/// Creates update control trigger if adapter contains <see cref="ScatterLayer"/>.
		/// </summary>
		/// <param name="scatterLayer">The scatter layer.</param>
		/// <returns>The trigger.</returns>
		private Trigger CreateScatterLayerTrigger(ScatterLayer scatterLayer)
		{
			// The marker class is read once when the trigger is built; a later switch to or from
			// pie is not seen until triggers are rebuilt.
			var pieChartMarkerTrigger = Trigger.NeverTrigger;
			if (scatterLayer.MarkerClass == MarkerClass.Chart)
				pieChartMarkerTrigger = Trigger.CreatePropertyTrigger(scatterLayer.PieMarker.VisualAttributes,
																	   PieChartVisualAttributes.PropertyNames.LabelCategory,
																	   PieChartVisualAttributes.PropertyNames.LabelValue,
																	   PieChartVisualAttributes.PropertyNames.LabelPercentage);

			// Covers every scatter layer property the labels page shows, plus the label column
			// expression and tiled marker state.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(scatterLayer, ScatterLayer.PropertyNames.LabelVisibility, ScatterLayer.PropertyNames.MaxNumberOfLabels, ScatterLayer.PropertyNames.LabelImageSize, ScatterLayer.PropertyNames.MarkerLabelLayout, ScatterLayer.PropertyNames.ValueRendererSettings),
				Trigger.CreatePropertyTrigger(((ScatterLayer) scatterLayer).LabelColumn, ExpressionColumn.PropertyNames.Expression),
				scatterLayer.GetIsTiledMarkersOnTrigger(),
				pieChartMarkerTrigger); // for labels if marker is pie chart.
		}
		#endregion
	}
}
