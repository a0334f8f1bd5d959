using System.Drawing;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.WebView
{
	/// <summary>
	/// Class that represents the rendering result.
	/// </summary>
	/// <typeparam name="T">The plot type.</typeparam>
	[Immutable]
	internal sealed class RenderResult<T> : RenderResultBase<T>
		where T : TrellisVisualization
	{
		/// <summary>
		/// Flag that signals that the plot is awaiting streaming data.
		/// </summary>
		private readonly bool isAwatingStreamingData;

		/// <summary>
		/// Flag that signals if this is an update caused by new streaming data.
		/// </summary>
		private readonly bool isStreamingUpdate;

		/// <summary>
		/// The plot for which the render was made.
		/// </summary>
		private readonly T plot;

		/// <summary>
		/// The render statistics.
		/// </summary>
		private string statistics;

		/// <summary>
		/// Initializes a new instance of the <see cref="RenderResult{T}"/> class.
		/// </summary>
		/// <param name="snapshot">The snapshot, will be cloned by the constructor.</param>
		/// <param name="plot">The plot.</param>
		/// <param name="viewContext">The view context.</param>
		/// <param name="image">The rendered image.</param>
		/// <param name="token">The token. Optional.</param>
		/// <param name="scaleFactor">The scale factor.</param>
		/// <param name="statistics">Statistics for the renderer. Optional.</param>
		/// <param name="isAwatingStreamingData">Flag that indicates if the plot is awaiting streaming data.</param>
		/// <param name="isStreamingUpdate">Flag that indicates if this result is a consequence of a streaming data update.</param>
		public RenderResult(Snapshot<T> snapshot, T plot, Plot2dViewContext viewContext, SfBitmap image, long token = 0, float scaleFactor = 1f, string statistics = null, bool isAwatingStreamingData = false, bool isStreamingUpdate = false)
			: base(snapshot, token)
		{
			this.plot = plot;
			this.ViewContext = viewContext;
			this.Image = image;
			// The size is taken from the image, so a null image throws here.
			this.Size = image.Size;
			this.ScaleFactor = scaleFactor;
			this.statistics = statistics;
			this.isStreamingUpdate = isStreamingUpdate;
			this.isAwatingStreamingData = isAwatingStreamingData;
		}

		/// <summary>
		/// Gets the image.
		/// </summary>
		public SfBitmap Image { get; private set; }

		/// <summary>
		/// Gets a flag that indicates if the plot is awaiting streaming data.
		/// </summary>
		public bool IsAwatingStreamingData
		{
			get { return this.isAwatingStreamingData; }
		}

		/// <summary>
		/// Gets a flag that indicates if this result is a consequence of a streaming data update.
		/// </summary>
		public bool IsStreamingUpdate
		{
			get { return this.isStreamingUpdate; }
		}

		/// <summary>
		/// Gets the scale factor.
		/// </summary>
		public float ScaleFactor { get; private set; }

		/// <summary>
		/// Gets the size.
		/// </summary>
		public Size Size { get; private set; }

		/// <summary>
		/// Gets or sets the rendering statistics.
		/// </summary>
		public string Statistics
		{
			get
			{
				return this.statistics ?? string.Empty;
			}

			set
			{
				this.statistics = value;
			}
		}

		/// <summary>
		/// Gets the context for the current view.
		/// </summary>
		public Plot2dViewContext ViewContext { get; private set; }

		/// <summary>
		/// Releases the unmanaged resources used by this instance, and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		public override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Each resource is set to null after disposal, so a repeated Dispose does not
				// dispose it twice.
				this.ViewContext.DisposeIfNotNull();
				this.ViewContext = null;

				this.Image.DisposeIfNotNull();
				this.Image = null;
			}

			base.Dispose(disposing);
		}
	}
}
