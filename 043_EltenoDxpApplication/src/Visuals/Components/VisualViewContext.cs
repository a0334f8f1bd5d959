namespace Elteno.Dxp.Application.Visuals.Components
{
	using System;
	using System.Drawing;
	using Elteno.Dxp.Application.Visuals.Styles;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// This context class is used to store necessary information when exporting visualizations
	/// or rendering visualizations for IronPython.
	/// </summary>
	internal class VisualViewContext : IDisposable
	{
		private readonly VisualizationIssueCollection plotIssues;
		private readonly VisualViewContextItems items;
		private Elteno.Dxp.Internal.DisposeTracker disposeTracker;
		private System.Drawing.RectangleF bounds;
		private ImageFactoryManager labelImageFactoryManager;
		private ImageFactoryManager scaleLabelImageFactoryManager;
		private Elteno.Dxp.Internal.Utilities.DisposeHandle<VisualViewContextLayoutItems> visualViewContextLayoutItemsHandle;
		private readonly object visualViewContextLayoutItemsHandleLock = new object();
		private ImageFactoryManager tooltipImageFactoryManager;
		private volatile bool isDisposed;

		/// <summary>
		/// Creates a context to use when exporting a visualization.
		/// </summary>
		/// <param name="containerBox">The AllText color box.</param>
		[DoNotUseOutsideAssembly]
		internal VisualViewContext(Box containerBox)
		{
			Robustness.ValidateArgumentNotNull("containerBox", containerBox);

			this.ContainerBox = containerBox;
			this.items = new VisualViewContextItems();
			this.plotIssues = new VisualizationIssueCollection();
			this.disposeTracker = DisposeTrackerLog<VisualViewContext>.CreateDisposeTracker(DisposeTrackerLogOverhead.Normal);
		}

		/// <summary>
		/// Gets or sets the container or parent box whose foreground color is used as the
		/// parent to lookup colors.
		/// </summary>
		/// <value>
		/// Defaults to the AllText color box.
		/// </value>
		public Box ContainerBox { get; set; }

		/// <summary>
		/// Gets or sets the offset of the requested visualization page. The offset is used
		/// when rendering a visualization that spans multiple pages.
		/// </summary>
		public Point PageOffset { get; set; }

		/// <summary>
		/// Gets or sets the bounds in export dimensions that should be rendered from
		/// the visualization. The bounds are used when rendering a visualization that
		/// spans multiple pages.
		/// </summary>
		public RectangleF Bounds
		{
			get { return this.bounds; }
			set { this.bounds = value; }
		}

		public VisualViewContextItems Items
		{
			get { return this.items; }
		}

		public ImageFactoryManager LabelImageFactoryManager
		{
			get { return this.labelImageFactoryManager; }
			set
			{
				// Each image factory manager may be set once; a second assignment, even of null,
				// throws.
				if (this.labelImageFactoryManager != null)
				{
					throw ExceptionHelper.InvalidOperation("LabelImageFactoryManager is created twice.");
				}

				this.labelImageFactoryManager = value;
			}
		}

		public ImageFactoryManager ScaleLabelImageFactoryManager
		{
			get { return this.scaleLabelImageFactoryManager; }
			set
			{
				if (this.scaleLabelImageFactoryManager != null)
				{
					throw ExceptionHelper.InvalidOperation("ScaleLabelImageFactoryManager is created twice.");
				}

				this.scaleLabelImageFactoryManager = value;
			}
		}

		public DisposeHandle<VisualViewContextLayoutItems> LayoutItemsHandle
		{
			get
			{
				// Volatile read of the disposed flag before touching shared state under the lock.
				_ = this.isDisposed;

				lock (this.visualViewContextLayoutItemsHandleLock)
				{
					if (this.visualViewContextLayoutItemsHandle is null)
					{
						return null;
					}

					// Callers get a clone and own it, so they must dispose it; the stored handle
					// stays owned by this context.
					return this.visualViewContextLayoutItemsHandle.Clone();
				}
			}

			set
			{
				_ = this.isDisposed;

				lock (this.visualViewContextLayoutItemsHandleLock)
				{
					// Assigning a new handle disposes the previous one, so callers must not keep
					// using a handle they already handed over.
					if (this.visualViewContextLayoutItemsHandle != null)
					{
						this.visualViewContextLayoutItemsHandle.Dispose();
						this.visualViewContextLayoutItemsHandle = null;
					}

					this.visualViewContextLayoutItemsHandle = value;
				}
			}
		}

		public VisualizationIssueCollection PlotIssues
		{
			get
			{
				_ = this.isDisposed;
				return this.plotIssues;
			}
		}

		public ImageFactoryManager TooltipImageFactoryManager
		{
			get { return this.tooltipImageFactoryManager; }
			set
			{
				if (this.tooltipImageFactoryManager != null)
				{
					throw ExceptionHelper.InvalidOperation("TooltipImageFactoryManager is created twice.");
				}

				this.tooltipImageFactoryManager = value;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			// The tracker is cleared after the resources are released, marking this instance as
			// properly disposed.
			DisposeTracker.DisposeAndClear(ref this.disposeTracker);
		}

		protected void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Takes the same lock as the property so a concurrent getter cannot clone a handle
				// while it is being disposed.
				lock (this.visualViewContextLayoutItemsHandleLock)
				{
					if (this.visualViewContextLayoutItemsHandle != null)
					{
						this.visualViewContextLayoutItemsHandle.Dispose();
						this.visualViewContextLayoutItemsHandle = null;
					}
				}
				if (this.Items.MapChartViewContext != null)
				{
					// Clear up Mapchart's cache
					this.Items.MapChartViewContext.RenderCache.Dispose();
					this.Items.MapChartViewContext = null;
				}
			}

			this.isDisposed = true;
		}

		public MarkerSizeState GetMarkerSizeState()
		{
			return new MarkerSizeState(this.Bounds,
				this.Items.MarkerSizeRangeInPixels,
				this.Items.MarkerSizeRange3D,
				this.Items.MarkerSizeRangesForLayers,
				-1);
		}

		public MarkerSizeState GetMarkerSizeState(int scaleStepIndex)
		{
			return new MarkerSizeState(this.Bounds,
				this.Items.MarkerSizeRangeInPixels,
				this.Items.MarkerSizeRange3D,
				this.Items.MarkerSizeRangesForLayers,
				scaleStepIndex);
		}
	}
}
