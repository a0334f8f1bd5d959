/*
 * Property page with one check box bound both ways to a heat map's UseSeparateColorForMarkedItems:
 * a property trigger refreshes the box through UpdateControls, and the box's change handler writes
 * its state back unless a refresh is in progress.
 */
namespace Elteno.Dxp.Forms.Visuals.Plots
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Elteno.Dxp.Application.Visuals;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;

    [DesignTimeVisible(false)]
    [DoNotUseOutsideAssembly]
    internal class HeatmapAppearancePropertyPage : PropertyPage
    {
        private HeatMap plot;

        private IContainer components;
        private CheckBox useSeparateColorForMarkedItems;

        private HeatmapAppearancePropertyPage()
        {
            this.InitializeComponent();
        }

        public HeatmapAppearancePropertyPage(HeatMap plot, string topicId)
            : base(topicId)
        {
            Robustness.ValidateArgumentNotNull("plot", plot);

            this.plot = plot;

            this.InitializeComponent();

            // The trigger is registered before the first refresh, and UpdateControls is called
            // right away so the box is correct before the page loads.
            EventManager.AddEventHandler(this.UpdateControls, Trigger.CreatePropertyTrigger(this.plot, Visualization.PropertyNames.UseSeparateColorForMarkedItems));
            this.UpdateControls();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }

                // Cleared on dispose; OnUpdateControls and the handler dereference plot without a
                // check.
                this.plot = null;
            }

            base.Dispose(disposing);
        }

        protected override void OnUpdateControls()
        {
            base.OnUpdateControls();
            this.useSeparateColorForMarkedItems.Checked = this.plot.UseSeparateColorForMarkedItems;
        }

        private void UseSeparateColorForMarkedItemsCheckedChanged(object sender, EventArgs e)
        {
            // Prevents the Checked value set by OnUpdateControls from being written back to the
            // plot.
            if (this.IsUpdating)
            {
                return;
            }

            this.plot.UseSeparateColorForMarkedItems = this.useSeparateColorForMarkedItems.Checked;
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(HeatmapAppearancePropertyPage));
            this.useSeparateColorForMarkedItems = new CheckBox();
            this.SuspendLayout();

            // useSeparateColorForMarkedItems
            resources.ApplyResources(this.useSeparateColorForMarkedItems, "useSeparateColorForMarkedItems");
            this.useSeparateColorForMarkedItems.Name = "useSeparateColorForMarkedItems";
            this.useSeparateColorForMarkedItems.UseVisualStyleBackColor = true;
            this.useSeparateColorForMarkedItems.CheckedChanged += this.UseSeparateColorForMarkedItemsCheckedChanged;

            // HeatmapAppearancePropertyPage
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.useSeparateColorForMarkedItems);
            this.Name = "HeatmapAppearancePropertyPage";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
