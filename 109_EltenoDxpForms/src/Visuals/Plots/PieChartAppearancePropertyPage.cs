/*
 * Shows two checkboxes bound to two document settings: SortSectorsBySize on the plot's visual
 * attributes and UseSeparateColorForMarkedItems on the plot itself. The constructor keeps both
 * objects, builds the controls, and registers UpdateControls on property triggers for those two
 * properties. It then refreshes once so the boxes start with the current values. Clicks flow the
 * other way through the CheckedChanged handlers, which write into the document unless the page is
 * in an update. The triggers then bring any document change back into the boxes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Visuals.Plots {

    /// <summary>
    /// Property page for the Appearance section in the pie chart properties dialog.
    /// </summary>
    [DoNotUseOutsideAssembly, System.ComponentModel.DesignTimeVisible(false)]
    internal class PieChartAppearancePropertyPage : PropertyPage {
        /// <summary>
        /// Read once from plot.VisualAttributes in the constructor; the page keeps this instance
        /// and does not read the property again.
        /// </summary>
        private PieChartVisualAttributes visualAttributes;
        private PieChart plot;

        private IContainer components;
        private CheckBox checkBoxSortSectorsBySize;
        private CheckBox useSeparateColorForMarkedItems;

        /// <summary>
        /// Builds the controls only; plot and visualAttributes stay null, so OnUpdateControls
        /// cannot run against this instance.
        /// </summary>
        private PieChartAppearancePropertyPage() {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the PieChartAppearancePropertyPage class.
        /// </summary>
        public PieChartAppearancePropertyPage(PieChart plot, string topicId)
            : base(topicId) {

            Robustness.ValidateArgumentNotNull("plot", plot);

            this.plot = plot;
            visualAttributes = plot.VisualAttributes;

            // Controls must exist before the trigger registration and the first UpdateControls,
            // because OnUpdateControls writes straight into both checkboxes.
            InitializeComponent();

            // Each trigger watches one property on one node, so a change to either setting, from
            // this page or elsewhere, re-runs UpdateControls.
            EventManager.AddEventHandler(UpdateControls,
                 Trigger.CreatePropertyTrigger((DocumentNode)visualAttributes,
                   PieChartVisualAttributes.PropertyNames.SortSectorsBySize),
                Trigger.CreatePropertyTrigger((DocumentNode)plot,
                   Visualization.PropertyNames.UseSeparateColorForMarkedItems)
            );

            UpdateControls();
        }

        /// <summary>
        /// Releases the resources used by the PieChartAppearancePropertyPage.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
                // Dropped after the components are disposed, so the disposed page no longer
                // references the plot or its attributes.
                plot = null;
                visualAttributes = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Updates the controls on the PieChartAppearancePropertyPage.
        /// </summary>
        protected override void OnUpdateControls() {
            base.OnUpdateControls();
            // Setting Checked raises CheckedChanged when the value differs; the handlers'
            // IsUpdating guard keeps this refresh from being written back to the document.
            checkBoxSortSectorsBySize.Checked = visualAttributes.SortSectorsBySize;
            useSeparateColorForMarkedItems.Checked = plot.UseSeparateColorForMarkedItems;
        }


        /// <summary>
        /// Handler for the CheckedChanged event of the checkBoxSortSectorsBySize control.
        /// </summary>
        private void checkBoxSortSectorsBySize_CheckedChanged(object sender, EventArgs e) {
            if (IsUpdating) return;
            // Writes only on a real difference, so an unchanged value does not set the property
            // and fire its trigger again.
            if (visualAttributes.SortSectorsBySize != checkBoxSortSectorsBySize.Checked) {
                visualAttributes.SortSectorsBySize = checkBoxSortSectorsBySize.Checked;
            }
        }

        private void UseSeparateColorForMarkedItemsCheckedChanged(object sender, EventArgs e) {
            if (IsUpdating) return;
            // Assigns without comparing first, unlike the sort handler above.
            plot.UseSeparateColorForMarkedItems = useSeparateColorForMarkedItems.Checked;
        }

        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PieChartAppearancePropertyPage));
            this.checkBoxSortSectorsBySize = new CheckBox();
            this.useSeparateColorForMarkedItems = new CheckBox();
            this.SuspendLayout();
            // 
            // checkBoxSortSectorsBySize
            // 
            resources.ApplyResources(this.checkBoxSortSectorsBySize, "checkBoxSortSectorsBySize");
            this.checkBoxSortSectorsBySize.Name = "checkBoxSortSectorsBySize";
            this.checkBoxSortSectorsBySize.UseVisualStyleBackColor = true;
            this.checkBoxSortSectorsBySize.CheckedChanged += new EventHandler(this.checkBoxSortSectorsBySize_CheckedChanged);
            // 
            // useSeparateColorForMarkedItems
            // 
            resources.ApplyResources(this.useSeparateColorForMarkedItems, "useSeparateColorForMarkedItems");
            this.useSeparateColorForMarkedItems.Name = "useSeparateColorForMarkedItems";
            this.useSeparateColorForMarkedItems.UseVisualStyleBackColor = true;
            this.useSeparateColorForMarkedItems.CheckedChanged += new EventHandler(this.UseSeparateColorForMarkedItemsCheckedChanged);
            // 
            // PieChartAppearancePropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.useSeparateColorForMarkedItems);
            this.Controls.Add(this.checkBoxSortSectorsBySize);
            this.Name = "PieChartAppearancePropertyPage";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
