/*
 * Shows a dropdown of value renderer factories and a settings button, and reports user actions
 * through two callbacks passed in by the owner. The owner fills the list with
 * SetAvailableRenderers and selects an entry with SetSelectedRenderer. A user's choice calls the
 * renderer-changed callback with the chosen factory, and the button calls the settings callback
 * with true. Every programmatic change to the combobox is wrapped in the updatingControls flag so
 * it does not echo back through the callbacks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class TableValueRendererSelectionControl : UserControl
    {
        /// <summary>
        /// Wraps a factory so the combobox can display it. ToString provides the text shown, and a
        /// null factory appears as the null-renderer name from the resources.
        /// </summary>
        class RendererEntry
        {
            ValueRendererFactory factory;

            public RendererEntry(ValueRendererFactory factory)
            {
                this.factory = factory;
            }

            public ValueRendererFactory Factory { get { return this.factory; } }

            public override string ToString()
            {

                return this.factory == null ? Resources.TablePlotNullRendererDisplayName : this.factory.TypeId.DisplayName;
            }
        }

        /// <summary>
        /// Called with the factory of the entry the user selects.
        /// </summary>
        Action<ValueRendererFactory> rendererChangedCallback;
        /// <summary>
        /// Called with true when the settings button is clicked.
        /// </summary>
        Action<bool> rendererSettingsButtonCallback;
        
        // State
        bool updatingControls = false; // Don't trigger events from the controls when true

        private TableValueRendererSelectionControl() // No parameterless constructor for this class
        {
            InitializeComponent();
        }

        internal TableValueRendererSelectionControl(Action<ValueRendererFactory> rendererChangedCallback, Action<bool> rendererSettingsButtonCallback)
        {
            // Set before InitializeComponent so that events raised while the controls are built
            // are ignored.
            this.updatingControls = true;

            this.rendererChangedCallback = rendererChangedCallback;
            this.rendererSettingsButtonCallback = rendererSettingsButtonCallback;

            InitializeComponent();
            this.updatingControls = false;
        }

        internal bool RendererComboboxEnabled
        {
            get { return this.rendererComboBox.Enabled; }
            set { this.rendererComboBox.Enabled = value; }
        }

        internal bool RendererSettingsButtonEnabled
        {
            get { return this.rendererSettingsButton.Enabled; }
            set { this.rendererSettingsButton.Enabled = value; }
        }

        internal void ResetAvailableRenderers()
        {
            this.updatingControls = true;

            this.rendererComboBox.Items.Clear();
            // An empty list leaves the combobox disabled; SetAvailableRenderers enables it again
            // only when at least one factory is added.
            this.RendererComboboxEnabled = false;

            this.updatingControls = false;
        }

        /// <summary>
        /// Replaces the entries with one per factory, in list order. An empty list leaves the box
        /// cleared and disabled.
        /// </summary>
        internal void SetAvailableRenderers(IList<ValueRendererFactory> factories)
        {
            this.ResetAvailableRenderers();

            this.updatingControls = true;

            foreach (var factory in factories)
            {
                RendererEntry entry = new RendererEntry(factory);
                this.rendererComboBox.Items.Add(entry);
                this.RendererComboboxEnabled = true;
            }
            this.updatingControls = false;
        }

        internal void SetSelectedRendererToEmpty()
        {
            this.updatingControls = true;
            this.rendererComboBox.SelectedIndex = -1;
            this.updatingControls = false;
        }

        /// <summary>
        /// Clears the selection, then selects the first entry whose factory compares equal with ==.
        /// A null factory matches a null-factory entry, and when nothing matches the selection
        /// stays empty.
        /// </summary>
        internal void SetSelectedRenderer(ValueRendererFactory selectedFactory)
        {
            this.SetSelectedRendererToEmpty();

            this.updatingControls = true;
            foreach (object obj in this.rendererComboBox.Items)
            {
                RendererEntry entry = obj as RendererEntry;
                if (entry.Factory == selectedFactory)
                {
                    this.rendererComboBox.SelectedItem = obj;
                    break;
                }
            }
            this.updatingControls = false;
        }

        /// <summary>
        /// Reacts only to user changes. A cleared selection also empties and disables the list, and
        /// a callback is made only when an entry is actually selected.
        /// </summary>
        private void rendererComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.updatingControls)
            {
                return;
            }

            if (this.rendererComboBox.SelectedIndex == -1)
            {
                this.ResetAvailableRenderers();
            }

            RendererEntry entry = this.rendererComboBox.SelectedItem as RendererEntry;
            if (entry != null)
            {
                this.rendererChangedCallback(entry.Factory);
            }
        }

        private void rendererSettingsButton_Click(object sender, EventArgs e)
        {
            // The button always passes true; it has no state of its own to report.
            this.rendererSettingsButtonCallback(true);
        }

        #region ControlOnlyCode
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label rendererLabel;
        private System.Windows.Forms.Button rendererSettingsButton;
        private System.Windows.Forms.ComboBox rendererComboBox;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TableValueRendererSelectionControl));
            this.rendererLabel = new System.Windows.Forms.Label();
            this.rendererSettingsButton = new System.Windows.Forms.Button();
            this.rendererComboBox = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            //
            // rendererLabel
            // 
            resources.ApplyResources(this.rendererLabel, "rendererLabel");
            this.rendererLabel.Name = "rendererLabel";
            //
            // rendererSettingsButton
            // 
            resources.ApplyResources(this.rendererSettingsButton, "rendererSettingsButton");
            this.rendererSettingsButton.Name = "rendererSettingsButton";
            this.rendererSettingsButton.UseVisualStyleBackColor = true;
            this.rendererSettingsButton.Click += new System.EventHandler(this.rendererSettingsButton_Click);
            //
            // rendererComboBox
            // 
            resources.ApplyResources(this.rendererComboBox, "rendererComboBox");
            this.rendererComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.rendererComboBox.FormattingEnabled = true;
            this.rendererComboBox.Name = "rendererComboBox";
            this.rendererComboBox.SelectedIndexChanged += new System.EventHandler(this.rendererComboBox_SelectedIndexChanged);
            //
            // TableValueRendererSelectionControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.rendererComboBox);
            this.Controls.Add(this.rendererSettingsButton);
            this.Controls.Add(this.rendererLabel);
            this.Name = "TableValueRendererSelectionControl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
