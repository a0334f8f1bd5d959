namespace Elteno.Dxp.Forms.Visuals.FittingModels
{
    internal partial class LogisticRegressionMinMaxControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogisticRegressionMinMaxControl));
            this.textBoxMinValue = new System.Windows.Forms.TextBox();
            this.labelLeaveBlank = new System.Windows.Forms.Label();
            this.textBoxMaxValue = new System.Windows.Forms.TextBox();
            this.labelMin = new System.Windows.Forms.Label();
            this.labelMax = new System.Windows.Forms.Label();
            this.helpProvider = new DxpHelpProvider();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // textBoxMinValue
            // 
            resources.ApplyResources(this.textBoxMinValue, "textBoxMinValue");
            this.textBoxMinValue.Name = "textBoxMinValue";
            this.helpProvider.SetShowHelp(this.textBoxMinValue, ((bool)(resources.GetObject("textBoxMinValue.ShowHelp"))));
            this.textBoxMinValue.TextChanged += new System.EventHandler(this.textBoxMinValue_TextChanged);
            this.textBoxMinValue.Validated += new System.EventHandler(this.textBoxMinValue_Validated);
            this.textBoxMinValue.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxMinValue_Validating);
            // 
            // labelLeaveBlank
            // 
            resources.ApplyResources(this.labelLeaveBlank, "labelLeaveBlank");
            this.labelLeaveBlank.Name = "labelLeaveBlank";
            // 
            // textBoxMaxValue
            // 
            resources.ApplyResources(this.textBoxMaxValue, "textBoxMaxValue");
            this.textBoxMaxValue.Name = "textBoxMaxValue";
            this.textBoxMaxValue.TextChanged += new System.EventHandler(this.textBoxMaxValue_TextChanged);
            this.textBoxMaxValue.Validated += new System.EventHandler(this.textBoxMaxValue_Validated);
            this.textBoxMaxValue.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxMaxValue_Validating);
            // 
            // labelMin
            // 
            resources.ApplyResources(this.labelMin, "labelMin");
            this.labelMin.Name = "labelMin";
            // 
            // labelMax
            // 
            resources.ApplyResources(this.labelMax, "labelMax");
            this.labelMax.Name = "labelMax";
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // checkBox1
            // 
            resources.ApplyResources(this.checkBox1, "checkBox1");
            this.checkBox1.Checked = true;
            this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // errorProvider1
            // 
            this.errorProvider1.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider1.ContainerControl = this;
            // 
            // LogisticRegressionMinMaxControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.textBoxMinValue);
            this.Controls.Add(this.labelLeaveBlank);
            this.Controls.Add(this.textBoxMaxValue);
            this.Controls.Add(this.labelMin);
            this.Controls.Add(this.labelMax);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "LogisticRegressionMinMaxControl";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.LogisticRegressionMinMaxControl_HelpRequested);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TextBox textBoxMinValue;
        private System.Windows.Forms.Label labelLeaveBlank;
        private System.Windows.Forms.TextBox textBoxMaxValue;
        private System.Windows.Forms.Label labelMin;
        private System.Windows.Forms.Label labelMax;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private DxpHelpProvider helpProvider;
    }
}
