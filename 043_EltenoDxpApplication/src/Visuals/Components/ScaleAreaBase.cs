using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal.Utilities;
using System.Drawing;


namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Base class for scale areas. Contains common code for common operations for scale areas.
	/// </summary>
	internal abstract class ScaleAreaBase : IPlot2dResizeableArea
	{
		private readonly bool supportPlotInteraction;
		private readonly Scale scale;
		private readonly ScaleRenderSettings scaleRenderSettings;
		private readonly CategoryKey categoryKey;

		/// <summary>
		/// Gets the span(height or width) of the scale.
		/// </summary>
		public abstract float Span
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the preferred span.
		/// </summary>
		/// <param name="ctx">The rendering context to use to measure text etc.</param>
		/// <returns></returns>
		public abstract float GetPreferredSpan(RenderContext ctx);

		/// <summary>
		/// Gets the string identifier for the area.
		/// This identifier is not unique and can not be used for identification of the
		/// area.
		/// </summary>
		public abstract string Id
		{
			get;
		}

		/// <summary>
		/// Pick the area at &lt;x,y&gt;.
		/// </summary>
		/// <param name="layout">The layout for retreiving further information.</param>
		/// <param name="ctx">The rendering context to use when PickInfo does not yield enough information.</param>
		/// <param name="pickInfo">Position and index of pick.</param>
		/// <param name="area">The rendering region provided by the layout.</param>
		/// <param name="plotView">The data view for which the current rendering is being performed. Possibly an empty set.</param>
		/// <param name="viewContext">Viewing properties.</param>
		public abstract void Pick(Plot2dLayout layout, RenderContext ctx, Plot2dPickInfo pickInfo, RectangleF area, DataView2 plotView, Plot2dViewContext viewContext);

		/// <summary>
		/// Gets the resize handle that corresponds to the current position.
		/// </summary>
		/// <param name="range">The range used for the resize handle.</param>
		/// <param name="currentWidth">The current width of the area.</param>
		/// <returns>The resize middle handle.</returns>
		protected abstract ResizeHandle GetResizeHandle(RangeF range, float currentWidth);

		/// <summary>
		/// Create a new abstract scale area.
		/// </summary>
		/// <param name="scale">The scale.</param>
		/// <param name="scaleRenderSettings">The render settings for the scale.</param>
		/// <param name="categoryKey">Category key for axis labels.</param>
		/// <param name="supportPlotInteraction">Indicates if this scale should support plot interaction or not.</param>
		protected ScaleAreaBase(Scale scale, ScaleRenderSettings scaleRenderSettings, CategoryKey categoryKey, bool supportPlotInteraction)
		{
			this.scale = scale;
			this.scaleRenderSettings = scaleRenderSettings;
			this.categoryKey = categoryKey;
			this.supportPlotInteraction = supportPlotInteraction;
		}

		/// <summary>
		/// Gets the scale render settings.
		/// </summary>
		protected ScaleRenderSettings ScaleRenderSettings
		{
			get
			{
				return this.scaleRenderSettings;
			}
		}

		internal Scale Scale
		{
			get
			{
				return this.scale;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this scale has support plot interaction or not.
		/// </summary>
		public bool SupportsPlotInteraction
		{
			get
			{
				return this.supportPlotInteraction;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this scale area supports axis marking or not.
		/// </summary>
		public bool SupportsAxisMarking
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Creates the default box for the area.
		/// </summary>
		/// <param name="parent">The parent box of this area.</param>
		/// <returns></returns>
		public Box CreateBox(Box parent)
		{
			return new Box(ContainmentModel.ScaleArea, parent, null);
		}

		/// <summary>
		/// Ends all rendering for the area.
		/// This method is called once all rendering for the area is performed.
		/// </summary>
		public void EndRender()
		{
		}

		/// <summary>
		/// Gets the value indicating if this area is visible or not.
		/// </summary>
		/// <value>A <see cref="bool"/> value indicating if this area is visible or not.</value>
		public bool Visible
		{
			get
			{
				return this.scale.Visible;
			}

			set
			{
				this.scale.Visible = value;
			}
		}

		/// <summary>
		/// Returns the alignment of the area.
		/// </summary>
		/// <value>The alignment of the area.</value>
		public Alignment Alignment
		{
			get
			{
				return this.ScaleRenderSettings.Alignment;
			}
		}

		/// <summary>
		/// Gets the auto-hide priority.
		/// </summary>
		public float AutoHidePriority
		{
			get
			{
				// A fixed priority shared by every scale area.
				return 100.0f;
			}
		}

		/// <summary>
		/// Start the animation for selecting area.
		/// </summary>
		/// <param name="ctx">Context to be used when searching for hits.</param>
		/// <param name="point">Point for searching for area.</param>
		public void Activate(RenderContext ctx, PointF point)
		{
			// Do nothing.
		}

		/// <summary>
		/// Perform a marking of the area.
		/// </summary>
		/// <param name="markInfo">Range for of mark.</param>
		/// <param name="viewContext">The view context.</param>
		public void Mark(Plot2dMarkInfo markInfo, Plot2dViewContext viewContext)
		{
		}

		/// <summary>
		/// Performs a zoom around a point.
		/// </summary>
		/// <param name="zoomResult">The result to zoom.</param>
		/// <param name="ctx">The rendering context.</param>
		/// <param name="area">The rectangle in which the plot was rendered.</param>
		/// <param name="p">The point to zoom around.</param>
		/// <param name="zoomFactor">The zoom factor.</param>
		public void ZoomAroundPoint(IPlot2dZoomAroundPointResult zoomResult, RenderContext ctx, RectangleF area, PointF p, double zoomFactor)
		{
		}

		/// <summary>
		/// Gets a value indicating if the area is horizontal or not.
		/// </summary>
		/// <value>A value indicating if the area is horizontal or not.</value>
		public bool IsHorizontal
		{
			get
			{
				return this.ScaleRenderSettings.IsHorizontal;
			}
		}

		/// <summary>
		/// Get a method that will handle resizing for this scale area.
		/// </summary>
		/// <param name="layout">The layout for retreiving further information.</param>
		/// <param name="ctx">The rendering context.</param>
		/// <param name="area">The render area for this plot area.</param>
		public ResizeHandle CreateResizeHandle(Plot2dLayout layout, RenderContext ctx, RectangleF area)
		{
			RangeF availableSpanRange = this.GetAvailableSpanRange(layout, ctx);

			// A horizontal area is resized in height and a vertical one in width.
			return this.GetResizeHandle(availableSpanRange, this.IsHorizontal ? area.Height : area.Width);
		}

		/// <summary>
		/// Returns the range of the available space for a resize handle.
		/// </summary>
		/// <param name="layout">The layout to ask for other information.</param>
		/// <param name="ctx">The render context.</param>
		/// <returns>A range measured in pixels. The range is always positive - and is limited from zero(exclusive).</returns>
		private RangeF GetAvailableSpanRange(Plot2dLayout layout, RenderContext ctx)
		{
			Size layoutSize = layout.RemainingSizeUntilAutoHide;
			// A span of -1 means no explicit size, so the preferred span measured with ctx is
			// used.
			float currentSpan = (this.Span == -1) ? this.GetPreferredSpan(ctx) : this.Span;

			if (this.IsHorizontal)
			{
				// The upper bound is the current span plus the space left before areas start
				// auto-hiding; the lower bound is 1 so the span never reaches zero.
				return new RangeF(1f, layoutSize.Height + currentSpan);
			}
			else
			{
				return new RangeF(1f, layoutSize.Width + currentSpan);
			}
		}

		/// <summary>
		/// Gets the category key for axis labels.
		/// </summary>
		/// <value>The category key for axis labels.</value>
		internal CategoryKey CategoryKey
		{
			get
			{
				return this.categoryKey;
			}
		}

		/// <summary>
		/// Creates a rendering area for rendering the axes and intersection areas.
		/// This area will be clipped when rendering the scale in the plot so that the selected rows do not bleed onto the axes.
		/// </summary>
		/// <param name="drawArea">A draw area describing the inner and outer bounds for the rendering area that will be clipped.</param>
		/// <returns>An updated rendering area.</returns>
		protected RectangleF CreateClipArea(DrawArea drawArea)
		{
			RectangleF outerBounds = drawArea.OuterBounds;

			if (this.IsHorizontal)
			{
				// Widened by one pixel on each side along the axis so the axis line at the edge is
				// included in the clip.
				return new RectangleF(outerBounds.Left - 1, outerBounds.Top, outerBounds.Width + 2, outerBounds.Height);
			}
			else
			{
				// Grown one pixel up and down and one to the right only, so the left edge stays at
				// the outer bound.
				return new RectangleF(outerBounds.Left, outerBounds.Top - 1, outerBounds.Width + 1, outerBounds.Height + 2);
			}
		}

		public static void InitViewContext(Plot2dViewContext viewContext, ScaleAxis xAxis, ScaleAxis yAxis, Trellis trellis)
		{
			if (yAxis.IsIndividualScaling)
			{
				// Individual scaling hands the whole y axis to the panels rather than one scale,
				// so each panel can map with its own scale.
				viewContext.PlotLayout.SetPanelDeviceMapperProviders(xAxis.Scale, yAxis);

				IndividualScalingMode individualScalingMode = yAxis.IndividualScalingMode;
				// Per-trellis scales apply only while trellising is active; otherwise Trellis mode
				// falls through to the color-based page areas.
				if (trellis.IsTrellising && individualScalingMode == IndividualScalingMode.Trellis)
				{
					viewContext.PlotLayout.AddPanelArea(new MultipleScalesByTrellisScalePanelArea(yAxis));
				}
				else if (individualScalingMode == IndividualScalingMode.Dual)
				{
					// Dual scaling adds one page area at each side of the plot.
					viewContext.PlotLayout.AddPageArea(new DualScalesScalePageArea(yAxis, ScaleDock.Near));
					viewContext.PlotLayout.AddPageArea(new DualScalesScalePageArea(yAxis, ScaleDock.Far));
				}
				else
				{
					viewContext.PlotLayout.AddPageArea(new MultipleScalesByColorScalePageArea(yAxis, ScaleDock.Near));
					viewContext.PlotLayout.AddPageArea(new MultipleScalesByColorScalePageArea(yAxis, ScaleDock.Far));
				}
			}
			else
			{
				viewContext.PlotLayout.SetPanelDeviceMapperProviders(xAxis.Scale, yAxis.Scale);
				viewContext.PlotLayout.AddPageArea(new SingleScalePageArea(yAxis, true));
			}

			// The x axis always gets a single page area, whatever the y axis scaling.
			viewContext.PlotLayout.AddPageArea(new SingleScalePageArea(xAxis, true));
		}
	}
}
