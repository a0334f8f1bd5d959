/*
 * Binds a Visualization's Transparency, a fraction from 0 to 1, to a track bar in both directions
 * on a 0 to 2550 integer scale. The constructor sets the scale, subscribes UpdateTrackBar to the
 * Transparency property trigger and sets the initial position. Scrolling writes back through a
 * sticky transaction whose key is renewed on Enter. Dispose releases the event manager and
 * detaches the track bar handlers.
 */
using System;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Visualization transparency synchronization for track bars.
	/// </summary>
	[DoNotUseOutsideAssembly]
	class VisualizationTransparencyTrackBarValueSynchronizer : IDisposable
	{
		private readonly ExternalEventManager eventManager;
		private readonly TrackBar trackBar;
		private readonly Visualization visualization;
		/// <summary>
		/// Guid.Empty until the track bar first gains focus.
		/// </summary>
		private Guid stickyGuidTransparency = Guid.Empty;

		/// <summary>
		/// Creates a new VisualizationTransparencyTrackBarValueSynchronizer.
		/// </summary>
		/// <param name="visualization">The visualization to synchronize.</param>
		/// <param name="trackBar">The track bar to synchronize with the visualization.</param>
		public VisualizationTransparencyTrackBarValueSynchronizer(Visualization visualization, TrackBar trackBar)
		{
			this.visualization = visualization;
			this.trackBar = trackBar;
			this.eventManager = new ExternalEventManager();
			this.eventManager.AddEventHandler(this.UpdateTrackBar, Trigger.CreatePropertyTrigger(visualization,
				Visualization.PropertyNames.Transparency));
			this.trackBar.Minimum = 0;
			// For example, transparency 0.5 maps to 1275; SmallChange 10 moves about 0.004 and
			// LargeChange 255 moves 0.1.
			this.trackBar.Maximum = 2550;
			this.trackBar.SmallChange = 10;
			this.trackBar.LargeChange = 255;
			this.trackBar.Enter += this.TrackBarEnter;
			this.trackBar.Scroll += this.TrackBarScroll;
			this.UpdateTrackBar();
		}

		#region IDisposable implementation

		/// <summary>
		/// Releases the resources of this synchronizer.
		/// </summary>
		void IDisposable.Dispose()
		{
			this.eventManager.Dispose();
			this.trackBar.Enter -= this.TrackBarEnter;
			this.trackBar.Scroll -= this.TrackBarScroll;
		}

		#endregion

		#region Event handlers

		private void TrackBarEnter(object sender, EventArgs e)
		{
			this.stickyGuidTransparency = Guid.NewGuid();
		}

		private void TrackBarScroll(object sender, EventArgs e)
		{
			// Skips writing when the bar already matches the rounded transparency: with value 1275
			// and transparency 0.5, nothing is written.
			if (this.TransformTransparencyToTrackBarValue() != this.trackBar.Value)
			{
				this.visualization.Transactions.ExecuteStickyTransaction(this.stickyGuidTransparency, () =>
				{
					// Scroll events between two Enter events merge into one sticky transaction.
					this.visualization.Transparency = (double)this.trackBar.Value / this.trackBar.Maximum;
				});
			}
		}

		private int TransformTransparencyToTrackBarValue()
		{
			// Math.Round uses its default rounding of midpoints to even.
			return (int)Math.Round(visualization.Transparency * this.trackBar.Maximum);
		}

		private void UpdateTrackBar()
		{
			// Transparency must lie within 0 to 1, or TrackBar rejects the value as out of range.
			this.trackBar.Value = this.TransformTransparencyToTrackBarValue();
		}

		#endregion
	}
}
