/*
 * A labelled drop-down list of five file-type entries loaded from resources. It re-raises the
 * combo box's selection change as SelectedIndexChanged, carrying the new index. SelectedIndex
 * reads and writes the combo box directly, so setting it in code also raises the event when the
 * index changes.
 */
using System;
using System.ComponentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Application.Library.LibraryOpenSave
{
    [DoNotUseOutsideAssembly]
    internal class SelectVisibleFileTypeControl : System.Windows.Forms.UserControl
    {
        private IContainer components;
        private System.Windows.Forms.ComboBox visibleFileTypesComboBox;
        private System.Windows.Forms.Label visibleFileTypesLabel;

        public SelectVisibleFileTypeControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Triggered when selection is changed.
        /// </summary>
        public event EventHandler<SelectedIndexEventArgs> SelectedIndexChanged;

        /// <summary>
        /// Index for combobox.
        /// </summary>
        internal int SelectedIndex
        {
            get { return this.visibleFileTypesComboBox.SelectedIndex; }
            // ComboBox throws for any value outside -1 to item count minus one; -1 clears the
            // selection.
            set { this.visibleFileTypesComboBox.SelectedIndex = value; }
        }

        private void OnSelectedIndexChangedInVisibleFileTypesComboBox(object sender, EventArgs e)
        {
            if (this.SelectedIndexChanged != null)
            {
                // The index is read from the combo box when the event fires, so it is -1 when the
                // selection was cleared.
                SelectedIndexChanged(this, new SelectedIndexEventArgs(this.visibleFileTypesComboBox.SelectedIndex));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SelectVisibleFileTypeControl));
            this.visibleFileTypesComboBox = new System.Windows.Forms.ComboBox();
            this.visibleFileTypesLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // visibleFileTypesComboBox
            // 
            resources.ApplyResources(this.visibleFileTypesComboBox, "visibleFileTypesComboBox");
            this.visibleFileTypesComboBox.BackColor = System.Drawing.SystemColors.Window;
            this.visibleFileTypesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.visibleFileTypesComboBox.FormattingEnabled = true;
            this.visibleFileTypesComboBox.Items.AddRange(new object[] {
                resources.GetString("visibleFileTypesComboBox.Items"),
                resources.GetString("visibleFileTypesComboBox.Items1"),
                resources.GetString("visibleFileTypesComboBox.Items2"),
                resources.GetString("visibleFileTypesComboBox.Items3"),
                resources.GetString("visibleFileTypesComboBox.Items4")});
            this.visibleFileTypesComboBox.Name = "visibleFileTypesComboBox";
            this.visibleFileTypesComboBox.SelectedIndexChanged += new EventHandler(this.OnSelectedIndexChangedInVisibleFileTypesComboBox);
            // 
            // visibleFileTypesLabel
            // 
            resources.ApplyResources(this.visibleFileTypesLabel, "label1");
            this.visibleFileTypesLabel.Name = "label1";
            // 
            // SelectVisibleFileTypeControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.visibleFileTypesComboBox);
            this.Controls.Add(this.visibleFileTypesLabel);
            this.Name = "SelectVisibleFileTypeControl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// Holds the index passed on by SelectVisibleFileTypeControl; the int is copied when the event
    /// is raised and does not follow later changes to the combo box.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class SelectedIndexEventArgs : EventArgs
    {
        private int selectedIndex;

        /// <summary>
        /// Gets or sets the selected index.
        /// </summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set { selectedIndex = value; }
        }
        internal SelectedIndexEventArgs(int selectedIndex)
        {
            this.selectedIndex = selectedIndex;
        }
    }

}
