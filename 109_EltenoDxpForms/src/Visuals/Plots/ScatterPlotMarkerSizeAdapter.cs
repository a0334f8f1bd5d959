using System;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Adapter class that provides a common interface to scatter plot 2d or 3d properties controlling the size of markers. Internal.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ScatterPlotMarkerSizeAdapter
	{
		/// <summary>
		/// Exactly one of these two fields is set, by whichever constructor ran. Every member
		/// branches on scatterLayer and otherwise falls back to plot3D.
		/// </summary>
		private ScatterLayer scatterLayer;
		private ScatterPlot3D plot3D;

		/// <summary>
		/// Creates an instance of ScatterPlotMarkerSizeAdapter, given a plot3D as input.
		/// </summary>
		/// <param name="plot3D">
		/// The 3D plot that contains the marker size properties to be wrapped.
		/// </param>
		public ScatterPlotMarkerSizeAdapter(ScatterPlot3D plot3D)
		{
			Robustness.ValidateArgumentNotNull("plot3D", plot3D);

			this.plot3D = plot3D;
		}

		/// <summary>
		/// Creates an instance of ScatterPlotMarkerSizeAdapter, given a scatter layer as input.
		/// </summary>
		/// <param name="scatterLayer">
		/// The scatter layer that contains the marker size properties to be wrapped.
		/// </param>
		public ScatterPlotMarkerSizeAdapter(ScatterLayer scatterLayer)
		{
			Robustness.ValidateArgumentNotNull("scatterLayer", scatterLayer);

			this.scatterLayer = scatterLayer;
		}

		/// <summary>
		/// Gets the size axis.
		/// </summary>
		public SizeAxis SizeAxis
		{
			get
			{
				if (this.scatterLayer != null)
				{
					return scatterLayer.SizeAxis;
				}
				return plot3D.SizeAxis;
			}
		}

		/// <summary>
		/// Gets or sets the value to control the size of markers.
		/// </summary>
		public float MarkerSize
		{
			// The same pattern recurs through the class: if the 2D scatter layer is present it is
			// used, otherwise the 3D plot.
			get
			{
				if (this.scatterLayer != null)
				{
					return scatterLayer.MarkerSize;
				}
				return plot3D.MarkerSize;
			}
			set
			{
				if (this.scatterLayer != null)
				{
					scatterLayer.MarkerSize = value;
				}
				else
				{
					plot3D.MarkerSize = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the value indicating whether to adjust marker size to zoom level.
		/// </summary>
		public bool AdjustMarkerSizeToZoomLevel
		{
			// This setting exists only for the 2D scatter layer. For a 3D plot it reads as false
			// and the setter does nothing.
			get { return scatterLayer != null && scatterLayer.AdjustMarkerSizeToZoomLevel; }
			set
			{
				if (scatterLayer != null)
				{
					scatterLayer.AdjustMarkerSizeToZoomLevel = value;
				}
			}
		}

		/// <summary>
		/// Gets the value indicating whether to show AdjustMarkerSizeToZoomLevel.
		/// </summary>
		public bool ShowAdjustMarkerSizeToZoomLevel
		{
			get
			{
				if (this.scatterLayer == null)
				{
					return false;
				}

				// The option is shown only when the layer sits inside a MarkerLayerVisualization.
				return this.scatterLayer.Context.GetAncestor<MarkerLayerVisualization>() != null;
			}
		}

		/// <summary>
		/// Gets the value indicating whether to enable AdjustMarkerSizeToZoomLevel.
		/// </summary>
		public bool EnableAdjustMarkerSizeToZoomLevel
		{
			get
			{
				if (this.scatterLayer == null)
				{
					return false;
				}

				var vis = this.scatterLayer.Context.GetAncestor<MarkerLayerVisualization>(); 
				// The option is enabled only when the owning MarkerLayerVisualization has a
				// projection other than Projection.None.
				return vis != null && !vis.Projection.Equals(Projection.None);
			}
		}

		/// <summary>
		/// Gets the transactions.
		/// </summary>
		public ITransactions Transactions
		{
			get
			{
				if (this.scatterLayer != null)
				{
					return scatterLayer.Transactions;
				}
				return plot3D.Transactions;
			}
		}

		/// <summary>
		/// Create update controls trigger.
		/// </summary>
		/// <returns></returns>
		internal Trigger CreateUpdateControlsTrigger()
		{
			// The trigger fires when any of these change: the marker size, the size axis scale
			// type or range, or the views of the plot data model.
			if (this.scatterLayer != null)
			{
				var model = scatterLayer.Context.GetService<PlotDataModel>();
				return Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger(this.scatterLayer,
						ScatterLayer.PropertyNames.MarkerSize),
					Trigger.CreatePropertyTrigger(this.scatterLayer.SizeAxis,
						SizeAxis.PropertyNames.ScaleType, SizeAxis.PropertyNames.Range),
					Trigger.CreatePropertyTrigger(model, PlotDataModel.PropertyNames.Views));
			}
			else
			{
				var model = plot3D.Context.GetService<PlotDataModel>();
				return Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger(this.plot3D,
						ScatterPlot3D.PropertyNames.MarkerSize),
					Trigger.CreatePropertyTrigger(this.plot3D.SizeAxis,
						SizeAxis.PropertyNames.ScaleType, SizeAxis.PropertyNames.Range),
					Trigger.CreatePropertyTrigger(model, PlotDataModel.PropertyNames.Views));
			}
		}

		/// <summary>
		/// Create remove errors trigger.
		/// </summary>
		/// <returns></returns>
		internal Trigger CreateRemoveErrorsTrigger()
		{
			// This trigger fires only when the size axis expression changes.
			if (this.scatterLayer != null)
			{
				return Trigger.CreatePropertyTrigger(scatterLayer.SizeAxis, Axis.PropertyNames.Expression);
			}
			else
			{
				return Trigger.CreatePropertyTrigger(plot3D.SizeAxis, Axis.PropertyNames.Expression);
			}
		}
	}
}
