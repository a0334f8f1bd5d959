/*
 * Edits a map layer's title and, where the layer supports it, its transparency. Each edit runs in
 * a sticky transaction keyed by stickyGuid, which gets a new value when the track bar is entered
 * or the title box gains focus, so edits made in one focus share a key. Model changes to Title or
 * Transparency, and loading the page, call UpdateControls, which copies the model into the
 * controls.
 */
using System;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
	/// <summary>
	/// A property page used for modifying contents of a layer for a map chart.
	/// </summary>
	[DoNotUseOutsideAssembly]
    internal partial class LayerGeneralPropertyPage : PropertyPage
    {
		private MapChartLayer layer;
		/// <summary>
		/// Guid.Empty until one of the controls first gets focus.
		/// </summary>
		private Guid stickyGuid;

		public LayerGeneralPropertyPage(MapChartLayer layer,string topicId) : base(topicId)
        {
			this.layer = layer;
			InitializeComponent();
			transparencyTrackBar.Minimum = 0;
			transparencyTrackBar.Maximum = 100;
			transparencyTrackBar.Enter += delegate(object sender, EventArgs args) { UpdateStickyGuid(); };
			titleTextBox.GotFocus += delegate (object sender, EventArgs args) { UpdateStickyGuid(); };
			EventManager.AddEventHandler(UpdateControls,
										 Trigger.CreatePropertyTrigger(this.layer, MapChartLayer.PropertyNames.Title,
																	   MapChartLayer.PropertyNames.Transparency));
		}

		/// <summary>
		/// Used by the <see cref="System.ComponentModel"/> designer.
		/// </summary>
		private LayerGeneralPropertyPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="Control"></see> class and the managed resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();

				layer = null;
			}
			base.Dispose(disposing);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			UpdateControls();
		}

		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();

			titleTextBox.Text = layer.Title;
			if (layer.SupportsTransparency)
				transparencyTrackBar.Value = (int)Math.Round(layer.Transparency * 100d);
			else
			{
				// Nothing here makes these visible again once hidden.
				transparencyLabel.Visible = false;
				transparencyTrackBar.Visible = false;
			}
		}

		private void DisplayNameTextBoxTextChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
				return;

			// layer is null after Dispose.
			if (layer != null)
				layer.Transactions.ExecuteStickyTransaction(stickyGuid, delegate
				                                            	{
				                                            		layer.Title = titleTextBox.Text;
																});
		}

		private void TransparencyTrackBar_Scroll(object sender, EventArgs e)
		{
			if (IsUpdating)
				return;

			layer.Transactions.ExecuteStickyTransaction(stickyGuid, delegate
			                                        	{
															// The inverse of the display scale, e.g. 26 becomes
															// 0.26.
															layer.Transparency = transparencyTrackBar.Value / 100d;
			                                        	});
		}


		private void UpdateStickyGuid()
		{
			stickyGuid = Guid.NewGuid();
		}
	}
}
