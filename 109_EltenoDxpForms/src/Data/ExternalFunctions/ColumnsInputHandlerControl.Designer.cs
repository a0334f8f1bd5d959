namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
    partial class ColumnsInputHandlerControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColumnsInputHandlerControl));
            this.SelectColumnsButton = new System.Windows.Forms.Button();
            this.DataTableComboBox = new System.Windows.Forms.ComboBox();
            this.label13 = new System.Windows.Forms.Label();
            this.RowsSelector = new Elteno.Dxp.Forms.Data.ExternalFunctions.RowsSelectorControl();
            this.SelectedColumnsListBox = new Elteno.Dxp.Forms.Data.Transformations.Common.ToolTipListBox();
            this.ColumnsRadioButton = new System.Windows.Forms.RadioButton();
            this.SearchRadioButton = new System.Windows.Forms.RadioButton();
            this.SearchExpressionTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SearchResultListBox = new Elteno.Dxp.Forms.Data.Transformations.Common.ToolTipListBox();
            this.SuspendLayout();
            // 
            // SelectColumnsButton
            // 
            resources.ApplyResources(this.SelectColumnsButton, "SelectColumnsButton");
            this.SelectColumnsButton.Name = "SelectColumnsButton";
            this.SelectColumnsButton.UseVisualStyleBackColor = true;
            this.SelectColumnsButton.Click += new System.EventHandler(this.SelectColumnsButtonClick);
            // 
            // DataTableComboBox
            // 
            resources.ApplyResources(this.DataTableComboBox, "DataTableComboBox");
            this.DataTableComboBox.DisplayMember = "Name";
            this.DataTableComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.DataTableComboBox.FormattingEnabled = true;
            this.DataTableComboBox.Name = "DataTableComboBox";
            this.DataTableComboBox.SelectedIndexChanged += new System.EventHandler(this.DataTableComboBoxSelectedIndexChanged);
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // RowsSelector
            // 
            resources.ApplyResources(this.RowsSelector, "RowsSelector");
            this.RowsSelector.Name = "RowsSelector";
            // 
            // SelectedColumnsListBox
            // 
            resources.ApplyResources(this.SelectedColumnsListBox, "SelectedColumnsListBox");
            this.SelectedColumnsListBox.FormattingEnabled = true;
            this.SelectedColumnsListBox.Name = "SelectedColumnsListBox";
            // 
            // ColumnsRadioButton
            // 
            resources.ApplyResources(this.ColumnsRadioButton, "ColumnsRadioButton");
            this.ColumnsRadioButton.Name = "ColumnsRadioButton";
            this.ColumnsRadioButton.TabStop = true;
            this.ColumnsRadioButton.UseVisualStyleBackColor = true;
            this.ColumnsRadioButton.CheckedChanged += new System.EventHandler(this.ColumnsRadioButton_CheckedChanged);
            // 
            // SearchRadioButton
            // 
            resources.ApplyResources(this.SearchRadioButton, "SearchRadioButton");
            this.SearchRadioButton.Name = "SearchRadioButton";
            this.SearchRadioButton.TabStop = true;
            this.SearchRadioButton.UseVisualStyleBackColor = true;
            this.SearchRadioButton.CheckedChanged += new System.EventHandler(this.SearchRadioButton_CheckedChanged);
            // 
            // SearchExpressionTextBox
            // 
            resources.ApplyResources(this.SearchExpressionTextBox, "SearchExpressionTextBox");
            this.SearchExpressionTextBox.Name = "SearchExpressionTextBox";
            this.SearchExpressionTextBox.TextChanged += new System.EventHandler(this.SearchExpressionTextBox_TextChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // SearchResultListBox
            // 
            resources.ApplyResources(this.SearchResultListBox, "SearchResultListBox");
            this.SearchResultListBox.FormattingEnabled = true;
            this.SearchResultListBox.Name = "SearchResultListBox";
            // 
            // ColumnsInputHandlerControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.SearchResultListBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.SearchExpressionTextBox);
            this.Controls.Add(this.SearchRadioButton);
            this.Controls.Add(this.ColumnsRadioButton);
            this.Controls.Add(this.SelectedColumnsListBox);
            this.Controls.Add(this.RowsSelector);
            this.Controls.Add(this.SelectColumnsButton);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.DataTableComboBox);
            this.MinimumSize = new System.Drawing.Size(401, 533);
            this.Name = "ColumnsInputHandlerControl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button SelectColumnsButton;
        private System.Windows.Forms.ComboBox DataTableComboBox;
        private System.Windows.Forms.Label label13;
        private RowsSelectorControl RowsSelector;
        private Data.Transformations.Common.ToolTipListBox SelectedColumnsListBox;
        private System.Windows.Forms.RadioButton ColumnsRadioButton;
        private System.Windows.Forms.RadioButton SearchRadioButton;
        private System.Windows.Forms.TextBox SearchExpressionTextBox;
        private System.Windows.Forms.Label label1;
        private Data.Transformations.Common.ToolTipListBox SearchResultListBox;

        #endregion
    }
}
