using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Forms.Visuals.Plots;

namespace Elteno.Dxp.Forms.Visuals.FittingModels
{
    partial class EditLineFromTableControl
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditLineFromTableControl));
            this.dataTableLabel = new System.Windows.Forms.Label();
            this.dataTableComboBox = new System.Windows.Forms.ComboBox();
            this.columnLabel = new System.Windows.Forms.Label();
            this.columnComboBox = new System.Windows.Forms.ComboBox();
            this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
            this.detailItemsExpressionButton = new System.Windows.Forms.Button();
            this.detailItemsExpressionTextBox = new System.Windows.Forms.TextBox();
            this.detailItemsExpressionLabel = new System.Windows.Forms.Label();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // dataTableLabel
            // 
            resources.ApplyResources(this.dataTableLabel, "dataTableLabel");
            this.dataTableLabel.Name = "dataTableLabel";
            // 
            // dataTableComboBox
            // 
            resources.ApplyResources(this.dataTableComboBox, "dataTableComboBox");
            this.dataTableComboBox.DisplayMember = "Name";
            this.dataTableComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dataTableComboBox.FormattingEnabled = true;
            this.dataTableComboBox.Name = "dataTableComboBox";
            this.dataTableComboBox.SelectedIndexChanged += new System.EventHandler(this.dataTableComboBox_SelectedIndexChanged);
            // 
            // columnLabel
            // 
            resources.ApplyResources(this.columnLabel, "columnLabel");
            this.columnLabel.Name = "columnLabel";
            // 
            // columnComboBox
            // 
            resources.ApplyResources(this.columnComboBox, "columnComboBox");
            this.columnComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.columnComboBox.FormattingEnabled = true;
            this.columnComboBox.Name = "columnComboBox";
            this.columnComboBox.SelectedIndexChanged += new System.EventHandler(this.columnComboBox_SelectedIndexChanged);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // detailItemsExpressionButton
            // 
            resources.ApplyResources(this.detailItemsExpressionButton, "detailItemsExpressionButton");
            this.detailItemsExpressionButton.Name = "detailItemsExpressionButton";
            this.helpProvider.SetShowHelp(this.detailItemsExpressionButton, ((bool)(resources.GetObject("detailItemsExpressionButton.ShowHelp"))));
            this.detailItemsExpressionButton.UseVisualStyleBackColor = true;
            this.detailItemsExpressionButton.Click += new System.EventHandler(this.detailItemsExpressionButton_Click);
            // 
            // detailItemsExpressionTextBox
            // 
            resources.ApplyResources(this.detailItemsExpressionTextBox, "detailItemsExpressionTextBox");
            this.errorProvider.SetIconPadding(this.detailItemsExpressionTextBox, ((int)(resources.GetObject("detailItemsExpressionTextBox.IconPadding"))));
            this.detailItemsExpressionTextBox.Name = "detailItemsExpressionTextBox";
            this.detailItemsExpressionTextBox.ReadOnly = true;
            this.helpProvider.SetShowHelp(this.detailItemsExpressionTextBox, ((bool)(resources.GetObject("detailItemsExpressionTextBox.ShowHelp"))));
            // 
            // detailItemsExpressionLabel
            // 
            resources.ApplyResources(this.detailItemsExpressionLabel, "detailItemsExpressionLabel");
            this.detailItemsExpressionLabel.Name = "detailItemsExpressionLabel";
            this.helpProvider.SetShowHelp(this.detailItemsExpressionLabel, ((bool)(resources.GetObject("detailItemsExpressionLabel.ShowHelp"))));
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // EditLineFromTableControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.detailItemsExpressionButton);
            this.Controls.Add(this.detailItemsExpressionTextBox);
            this.Controls.Add(this.detailItemsExpressionLabel);
            this.Controls.Add(this.dataTableLabel);
            this.Controls.Add(this.dataTableComboBox);
            this.Controls.Add(this.columnLabel);
            this.Controls.Add(this.columnComboBox);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "EditLineFromTableControl";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.EditLineFromTableControl_HelpRequested);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label dataTableLabel;
        private System.Windows.Forms.ComboBox dataTableComboBox;
        private System.Windows.Forms.Label columnLabel;
        private System.Windows.Forms.ComboBox columnComboBox;
        private DxpHelpProvider helpProvider;
        private System.Windows.Forms.Button detailItemsExpressionButton;
        private System.Windows.Forms.TextBox detailItemsExpressionTextBox;
        private System.Windows.Forms.Label detailItemsExpressionLabel;
        private System.Windows.Forms.ErrorProvider errorProvider;
    }
}
