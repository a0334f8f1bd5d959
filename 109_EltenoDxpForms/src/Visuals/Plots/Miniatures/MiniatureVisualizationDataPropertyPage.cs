using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Visuals.Plots.Miniatures {
    /// <summary>
    /// Property page for miniatures visualization specifics
    /// </summary>
    [DesignTimeVisible(false)]
    [DoNotUseOutsideAssembly]
    internal partial class MiniatureVisualizationDataPropertyPage : PropertyPage {

        private readonly MiniatureVisualization plot;

        private MiniatureVisualizationDataPropertyPage() {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MiniatureVisualizationDataPropertyPage"/> class
        /// </summary>
        public MiniatureVisualizationDataPropertyPage(MiniatureVisualization plot, string topicId) : base(topicId) {
            Robustness.ValidateArgumentNotNull(nameof(plot), plot);
            // Must run before Init and the Visualization assignment, because it creates those
            // controls.
            InitializeComponent();

            this.plot = plot;
            this.dataLimitingControl.Init(this.plot);
            this.multipleTablesPropertyControl1.Visualization = this.plot;

            // Re-syncs the radios whenever InheritFiltering changes, including changes made
            // outside this page.
            var inheritTrigger = Trigger.CreatePropertyTrigger(this.plot, MiniatureVisualization.PropertyNames.InheritFiltering);
            EventManager.AddEventHandler(this.UpdateControls, inheritTrigger);
            UpdateControls();
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="MiniatureVisualizationDataPropertyPage"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        protected override void OnUpdateControls() {
            base.OnUpdateControls();
            var inherit = this.plot.InheritFiltering;

            // Explicit limits are only editable when the plot does not inherit filtering from its
            // host.
            this.useDefaultDataLimitingRadioButton.Checked = inherit;
            this.useExplicitDataLimitingRadioButton.Checked = !inherit;
            this.dataLimitingControl.Enabled = !inherit;
            this.dataLimitingControl.UpdateControls();
        }

        protected override void NavigateToCore(PropertyContext context) {

            // Scroll to multiple tables control if target is a column relation.
            if (context.Target != null && context.Target is ColumnRelationCollection) {
                // Brings the matching settings into view when navigation targets a column
                // relation.
                ScrollControlIntoView(multipleTablesPropertyControl1);
            }
        }

        private void UseDefaultDataLimitingRadioButton_CheckedChanged(object sender, EventArgs e) {
            if (IsUpdating) {
                return;
            }
            this.plot.InheritFiltering = true;
        }

        private void UseExplicitDataLimitingRadioButton_CheckedChanged(object sender, EventArgs e) {
            if (IsUpdating) {
                return;
            }

            // Clearing the flag and copying the host filtering run in one transaction.
            this.plot.Transactions.ExecuteTransaction(() => {
                this.plot.InheritFiltering = false;
                // Filtering is copied only while it is still the default, so existing explicit
                // filtering is kept. Without a host service, the default stays.
                if (this.plot.Data.IsDefaultFiltering) {
                    // Copy Filtering from parent if there's no explict Filtering for this visualization

                    var host = this.plot.Context.GetService<IMiniatureVisualizationHost>();


                    if (host != null) {
                        plot.Data.CopyFiltering(host.VisualizationData);
                    }
                }
            });
        }
    }
}
