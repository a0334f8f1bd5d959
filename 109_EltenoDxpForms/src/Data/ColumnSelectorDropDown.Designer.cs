namespace Elteno.Dxp.Forms.Data
{
    partial class ColumnSelectorDropDown
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private Elteno.Dxp.Forms.Data.Transformations.Common.SimpleColumnSelector columnSelector;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.columnSelector = new Elteno.Dxp.Forms.Data.Transformations.Common.SimpleColumnSelector();
            this.SuspendLayout();
            // 
            // columnSelector
            // 
            this.columnSelector.AllowNoneSelection = false;
            this.columnSelector.ColumnIncludePredicate = null;
            this.columnSelector.DataTable = null;
            this.columnSelector.Dock = System.Windows.Forms.DockStyle.Fill;
            this.columnSelector.HideSelection = false;
            this.columnSelector.IncludeHierarchies = false;
            this.columnSelector.Location = new System.Drawing.Point(0, 0);
            this.columnSelector.Margin = new System.Windows.Forms.Padding(0);
            this.columnSelector.MinimumSize = new System.Drawing.Size(110, 97);
            this.columnSelector.MultiSelection = true;
            this.columnSelector.Name = "columnSelector";
            this.columnSelector.SelectWithMouseOver = false;
            this.columnSelector.ShowDataType = false;
            this.columnSelector.Size = new System.Drawing.Size(284, 264);
            this.columnSelector.SwitchTab = null;
            this.columnSelector.TabIndex = 0;
            this.columnSelector.ColumnSelectionClick += new System.EventHandler<System.EventArgs>(this.DataViewColumnSelector_ColumnSelectionClick);
            this.columnSelector.ColumnSelectionChanged += new System.EventHandler<System.EventArgs>(this.ColumnSelector_ColumnSelectionChanged);
            this.columnSelector.ColumnSelectionDoubleClick += new System.EventHandler<System.EventArgs>(this.DataViewColumnSelector_ColumnSelectionDoubleClick);
            this.columnSelector.EscapePressed += new System.EventHandler(this.ColumnSelector_EscapePressed);
            // 
            // ColumnSelectorDropDown
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 264);
            this.Controls.Add(this.columnSelector);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ColumnSelectorDropDown";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "ColumnSelectorDropDown";
            this.Deactivate += new System.EventHandler(this.ColumnSelectorDropDown_Deactivate);
            this.Load += new System.EventHandler(this.ColumnSelectorDropDown_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
