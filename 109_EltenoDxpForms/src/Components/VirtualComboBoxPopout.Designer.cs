namespace Elteno.Dxp.Forms.Components
{
    partial class VirtualComboBoxPopout
    {
        private System.ComponentModel.IContainer components;
        private Elteno.Dxp.Forms.Visuals.SearchableVirtualListBox listBox;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VirtualComboBoxPopout));
            this.listBox = new Elteno.Dxp.Forms.Visuals.SearchableVirtualListBox();
            this.SuspendLayout();
            // 
            // listBox
            // 
            resources.ApplyResources(this.listBox, "listBox");
            this.listBox.Name = "listBox";
            // 
            // VirtualComboBoxPopout
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listBox);
            this.Name = "VirtualComboBoxPopout";
            this.ResumeLayout(false);

        }
    }
}
