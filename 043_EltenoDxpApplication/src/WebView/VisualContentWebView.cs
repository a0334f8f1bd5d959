namespace Elteno.Dxp.Application.WebView
{
	using System;
	using System.Drawing;
	using System.Threading;

	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Application.Visuals.Components;
	using Elteno.Dxp.Application.Visuals.Styles;
	using Elteno.Dxp.Framework.DocumentModel;

	/// <summary>
	/// Base class for all web views for a VisualContent.
	/// </summary>
	/// <typeparam name="TModel">
	/// The model type for this web view
	/// </typeparam>
	internal abstract class VisualContentWebView<TModel> : NestingWebView<TModel>, Export.ICanvasExportView where TModel : VisualContent
	{
		private VisibilityAwareStreamingSubscriptionHandle subscription;
		/// <summary>
		/// Volatile so reads from other threads see the latest page; -1 means no page has been
		/// assigned.
		/// </summary>
		private volatile int trellisPageIndex = -1;
		private int viewContextSizeItemsHash;

		/// <summary>
		/// Initializes a new instance of the <see cref="VisualContentWebView{TModel}"/> class.
		/// </summary>
		/// <param name="model">
		/// The model.
		/// </param>
		protected VisualContentWebView(TModel model)
			: base(model)
		{
			// Static views never subscribe, so the subscription stays null and Dispose skips it.
			this.subscription = !this.IsStatic ? new VisibilityAwareStreamingSubscriptionHandle(this.SubscribeToStreamingData, this.DocumentView) : null;
		}

		/// <summary>
		/// Raised when the marker size has been updated.
		/// </summary>
		public event EventHandler<MarkerSizeState> MarkerSizeUpdated;

		/// <summary>
		/// Gets or sets a zero-based index of the trellis page this visual content represents.
		/// </summary>
		public int TrellisPageIndex
		{
			get
			{
				return this.trellisPageIndex;
			}

			set
			{
				this.trellisPageIndex = value;
			}
		}

		/// <inheritdoc/>
		public void Layout(Box visualContentBox, Size size)
		{
			this.LiveContainerBox = visualContentBox;
			this.LockContainerBox();
			this.Size = size;
		}

		/// <summary>
		/// Determines if the marker legend needs an update.
		/// </summary>
		/// <param name="markerSizeState">The current marker size state.</param>
		/// <returns>A value indicating whether the legend needs to be updated.</returns>
		protected bool LegendNeedsUpdate(MarkerSizeState markerSizeState)
		{
			// Without any marker size range set the hash is neither computed nor stored, so the
			// next call with a range compares against the older stored hash.
			if (!markerSizeState.AnyMarkerSizeRangeSet)
			{
				return false;
			}

			var newMarkerSizeHash = markerSizeState.GetMarkerSizeDependencyHash();
			// The exchange stores the new hash and returns the old one atomically, so of two
			// callers with the same new hash only the first gets true.
			return newMarkerSizeHash != Interlocked.Exchange(ref this.viewContextSizeItemsHash, newMarkerSizeHash);
		}

		/// <summary>
		/// Raises the <see cref="MarkerSizeUpdated"/> event.
		/// </summary>
		/// <param name="state">The size state.</param>
		protected void OnMarkerSizeUpdated(MarkerSizeState state)
		{
			this.MarkerSizeUpdated?.Invoke(this, state);
		}

		/// <inheritdoc/>
		protected override void Dispose(bool disposing)
		{
			// The base is disposed first; the streaming subscription is released afterwards and
			// nulled so a second Dispose does nothing.
			base.Dispose(disposing);
			if (disposing)
			{
				if (this.subscription != null)
				{
					this.subscription.Dispose();
					this.subscription = null;
				}
			}
		}

		private StreamingSubscriptionHandle SubscribeToStreamingData()
		{
			// A detached model gets no streaming subscription; null is handed back to the
			// subscription handle instead.
			return !this.Model.IsAttached ? null : this.Model.SubscribeToStreamingData();
		}
	}
}
