/*
 * Shows a select-filter prompt device's values in a list box and keeps the device's Selection in
 * step with what the user selects. The constructor used decides single or multiple selection and
 * the label text. When the device raises DataChanged with IsRefreshed, the list is refilled from
 * AllValues and the device's current Selection is restored. Selection changes and leaving the list
 * box both write the selection back to the device through ApplySelection.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Data.InformationModel.Prompts;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal.Utilities;
using System.ComponentModel.Design;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Prompts {
    [DesignTimeVisible(false)]
    class ListBoxFilterPromptDeviceControl : UserControl {
        private SelectFilterPromptDevice promptDevice;
        /// <summary>
        /// Set only by the constructors: true for the multi-select device, false for the
        /// single-select one.
        /// </summary>
        private bool multiSelect;

        private System.ComponentModel.IContainer components;
        private ToolTipListBox valuesListBox;
        private Label valuesListBoxLabel;


        private ListBoxFilterPromptDeviceControl() {
            InitializeComponent();
        }

        public ListBoxFilterPromptDeviceControl(MultiSelectFilterPromptDevice promptDevice) : this() {
            this.promptDevice = promptDevice;
            this.multiSelect = true;
            Initialize();
        }

        public ListBoxFilterPromptDeviceControl(SingleSelectFilterPromptDevice promptDevice) : this() {
            this.promptDevice = promptDevice;
            this.multiSelect = false;
            Initialize();
        }

        /// <summary>
        /// Hooks the list box and device events and sets the selection mode. For multi-select, the
        /// label includes MaxSelections when it is above zero; for example, 5 yields the
        /// max-selection text formatted with 5, while 0 yields the plain multi-select text.
        /// </summary>
        private void Initialize() {
            valuesListBox.SelectedIndexChanged += valuesListBox_SelectedIndexChanged;
            valuesListBox.Leave += valuesListBox_Leave;

            if (multiSelect) {
                valuesListBox.SelectionMode = SelectionMode.MultiExtended;
                if (promptDevice.MaxSelections > 0) {
                    valuesListBoxLabel.Text = Localization.Format(Resources.PromptWizard_MultiSelectLabel_MaxSelection, promptDevice.MaxSelections);
                } else {
                    valuesListBoxLabel.Text = Localization.Format(Resources.PromptWizard_MultiSelectLabel);
                }
            } else {
                valuesListBox.SelectionMode = SelectionMode.One;
                valuesListBoxLabel.Text = Localization.Format(Resources.PromptWizard_SingleSelectLabel);
            }

            promptDevice.DataChanged += promptDevice_DataChanged;
        }

        private void promptDevice_DataChanged(object sender, SelectFilterPromptDevice.DataChangedEventArgs arg) {
            if (arg.IsRefreshed) {
                PopulateListBox();
            }
        }

        private void valuesListBox_SelectedIndexChanged(object sender, EventArgs e) {
            ApplySelection();
        }

        private void valuesListBox_Leave(object sender, EventArgs e) {
            ApplySelection();
        }

        /// <summary>
        /// Builds an IndexSet sized to the current item count from the selected positions. It
        /// assigns it to the device only when it differs from the device's Selection, so an
        /// unchanged selection is not written back.
        /// </summary>
        private void ApplySelection() {
            Elteno.Dxp.Data.IndexSet indexes = new Elteno.Dxp.Data.IndexSet(valuesListBox.Items.Count, false);
            foreach (int index in valuesListBox.SelectedIndices) {
                indexes.AddIndex(index);
            }

            if (!indexes.Equals(promptDevice.Selection)) {
                promptDevice.Selection = indexes;
            }
        }

        /// <summary>
        /// Detaches the selection handler while refilling the list. Otherwise each restored index
        /// would trigger ApplySelection and push a partial selection to the device mid-loop.
        /// </summary>
        private void PopulateListBox() {
            valuesListBox.SelectedIndexChanged -= valuesListBox_SelectedIndexChanged;
            valuesListBox.BeginUpdate();
            valuesListBox.Items.Clear();

            foreach (object obj in promptDevice.AllValues) {
                valuesListBox.Items.Add(promptDevice.FormatItem((object)obj)); // For clarification, do a type cast here.
            }

            // Selection holds positions into AllValues, which match list box indices because items
            // were added in the same order.
            foreach (int objectId in promptDevice.Selection) {
                valuesListBox.SelectedIndices.Add(objectId);
            }

            valuesListBox.EndUpdate();
            valuesListBox.SelectedIndexChanged += valuesListBox_SelectedIndexChanged;

            // One final sync after the handler is reattached, so the device's Selection matches
            // the rebuilt list box.
            ApplySelection();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ListBoxFilterPromptDeviceControl));
            this.valuesListBox = new ToolTipListBox();
            this.valuesListBoxLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // valuesListBox
            // 
            resources.ApplyResources(this.valuesListBox, "valuesListBox");
            this.valuesListBox.FormattingEnabled = true;
            this.valuesListBox.Name = "valuesListBox";
            this.valuesListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            // 
            // valuesListBoxLabel
            // 
            resources.ApplyResources(this.valuesListBoxLabel, "valuesListBoxLabel");
            this.valuesListBoxLabel.Name = "valuesListBoxLabel";
            // 
            // ListBoxFilterPromptDeviceControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.valuesListBox);
            this.Controls.Add(this.valuesListBoxLabel);
            this.Name = "ListBoxFilterPromptDeviceControl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
