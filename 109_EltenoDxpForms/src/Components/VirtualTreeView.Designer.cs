using Elteno.Dxp.Forms.Visuals;

namespace Elteno.Dxp.Forms.Components
{
    partial class VirtualTreeView
    {
        private System.ComponentModel.IContainer components;
        private VirtualListBox valuesListBox;
        private System.Windows.Forms.ToolTip toolTip;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VirtualTreeView));
            this.valuesListBox = new Elteno.Dxp.Forms.Visuals.VirtualListBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // valuesListBox
            // 
            this.valuesListBox.AccessibleRole = System.Windows.Forms.AccessibleRole.ListItem;
            this.valuesListBox.AllowMultiSelection = false;
            this.valuesListBox.BottomMargin = 2;
            resources.ApplyResources(this.valuesListBox, "valuesListBox");
            this.valuesListBox.DrawMarkingBorder = false;
            this.valuesListBox.DrawMarkingOnlyWhenFocused = false;
            this.valuesListBox.DrawMarkingOnTextOnly = false;
            this.valuesListBox.DrawTopLine = false;
            this.valuesListBox.LeftMargin = 2;
            this.valuesListBox.MarkAtMouseMove = false;
            this.valuesListBox.MarkAtRightMouseButtonDown = false;
            this.valuesListBox.MultiSelectMode = false;
            this.valuesListBox.Name = "valuesListBox";
            this.valuesListBox.RightMargin = 2;
            this.valuesListBox.ScrollBarEnabled = true;
            this.valuesListBox.SelectedIndex = -1;
            this.valuesListBox.SelectedIndices = ((Elteno.Dxp.Data.IndexSet)(resources.GetObject("valuesListBox.SelectedIndices")));
            this.valuesListBox.TopIndex = 0;
            this.valuesListBox.TopMargin = 2;
            this.valuesListBox.VirtualListSize = 1;
            // 
            // VirtualTreeView
            // 
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.List;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.valuesListBox);
            this.Name = "VirtualTreeView";
            this.ResumeLayout(false);
        }
    }
}
