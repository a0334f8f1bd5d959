/*
 * Edits three rendering flags of a WMS layer through check boxes and keeps the boxes in step with
 * the layer. The constructor stores the layer, builds the controls, registers UpdateControls
 * against triggers on the layer's CacheImages, TiledRendering and ShowWarnings properties, then
 * calls it once. OnUpdateControls copies the layer's values into the boxes, and each box's handler
 * writes its value back to the layer unless the page is updating.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
    [Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
    internal partial class WmsRenderingPropertyPage : PropertyPage
	{
        private WmsLayer layer;

	    /// <summary>
        /// Initializes a new instance of the <see cref="WmsRenderingPropertyPage"/> class.
        /// </summary>
        /// <param name="layer">The layer to edit.</param>
        public WmsRenderingPropertyPage(WmsLayer layer, string topicId) : base(topicId)
	    {
            this.layer = layer;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            EventManager.AddEventHandler(this.UpdateControls,
                Trigger.CreatePropertyTrigger(this.layer, WmsLayer.PropertyNames.CacheImages),
                Trigger.CreatePropertyTrigger(this.layer, WmsLayer.PropertyNames.TiledRendering),
                Trigger.CreatePropertyTrigger(this.layer, WmsLayer.PropertyNames.ShowWarnings));
            // Fills the boxes from the layer's current values before any trigger has fired.
            this.UpdateControls();

        }

        /// <summary>
        /// The layer stays null here, so OnUpdateControls reads from a null layer on an instance
        /// built this way.
        /// </summary>
        private WmsRenderingPropertyPage()
        {
            InitializeComponent();
        }

        protected override void OnUpdateControls()
        {
            base.OnUpdateControls();

            this.useTilesCheckBox.Checked = this.layer.TiledRendering;
            this.cacheImageCheckBox.Checked = this.layer.CacheImages;
            // The cache box is enabled only while tiled rendering is on, but its checked state
            // still mirrors CacheImages either way.
            this.cacheImageCheckBox.Enabled = this.layer.TiledRendering;
            this.showWarningsCheckBox.Checked = this.layer.ShowWarnings;
        }

        private void UseTilesCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            // Returns early while IsUpdating is true, so Checked changes made during a page update
            // are not written back to the layer.
            if (IsUpdating)
            {
                return;
            }

            this.layer.TiledRendering = this.useTilesCheckBox.Checked;
        }

        private void CacheImageCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }

            this.layer.CacheImages = this.cacheImageCheckBox.Checked;
        }

        private void ShowWarningsCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }

            this.layer.ShowWarnings = this.showWarningsCheckBox.Checked;
        }
    }
}
