namespace Elteno.Dxp.Forms.Data
{
    partial class ColumnSelectorComboBox
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Button comboBoxButton;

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColumnSelectorComboBox));
            this.comboBoxButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // comboBoxButton
            // 
            resources.ApplyResources(this.comboBoxButton, "comboBoxButton");
            this.comboBoxButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.ArrowDown;
            this.comboBoxButton.Name = "comboBoxButton";
            this.comboBoxButton.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.ComboBoxButton_PreviewKeyDown);
            this.comboBoxButton.Click += new System.EventHandler(this.ComboBoxButton_Click);
            // 
            // ColumnSelectorComboBox
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.comboBoxButton);
            this.Name = "ColumnSelectorComboBox";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);
        }

        #endregion
    }
}
