/*
 * Dialog that edits one preference held in a prompt model. It shows the name, pre-fills and
 * selects the value, and writes the edited text back to the model only when OK is clicked.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Automation.JobBuilder {
    /// <summary>
    /// Simple dialog used prompt for the value of a preference.
    /// </summary>
    internal class PreferencePromptForm : Form {
        private readonly JobExecuterLocal.PreferencePromptModel promptModel;
        private IContainer components;
        private TextBox txtValue;
        private Button btnCancel;
        private Button btnOK;
        private Label label1;
        private ErrorProvider errorProvider;
        private Label label2;
        private Label lblSettingName;

        public PreferencePromptForm(JobExecuterLocal.PreferencePromptModel promptModel)
            : this() {
            Robustness.ValidateArgumentNotNull("promptModel", promptModel);
            this.promptModel = promptModel;
            this.lblSettingName.Text = this.promptModel.PreferenceName;
            this.txtValue.Text = this.promptModel.Value;
            // By default the whole value is selected. If TextToSelect occurs in it, only its first
            // ordinal match is selected: value "C:\data\{file}" with TextToSelect "{file}" selects
            // start 8, length 6.
            int selectionStart = 0;
            int selectionLength = 0;
            if (!string.IsNullOrEmpty(this.promptModel.Value)) {
                selectionLength = this.promptModel.Value.Length;
            }
            if (!string.IsNullOrEmpty(this.promptModel.TextToSelect)) {
                int i = this.promptModel.Value.IndexOf(this.promptModel.TextToSelect, StringComparison.Ordinal);
                if (i >= 0) {
                    selectionStart = i;
                    selectionLength = this.promptModel.TextToSelect.Length;
                }
            }

            this.txtValue.Select(selectionStart, selectionLength);
        }

        /// <summary>
        /// Dummy constructor required by Visual Studio designer.
        /// </summary>
        PreferencePromptForm() {
            // The public constructor chains here so the controls exist before they are filled.
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void BtnOK_Click(object sender, EventArgs e) {
            this.DialogResult = DialogResult.OK;
            // Cancel never reaches this handler, so the model keeps its old value.
            this.promptModel.Value = this.txtValue.Text;
        }

        private void InitializeComponent() {
            this.components = new Container();
            var resources = new ComponentResourceManager(typeof(PreferencePromptForm));
            this.txtValue = new TextBox();
            this.btnCancel = new Button();
            this.btnOK = new Button();
            this.label1 = new Label();
            this.errorProvider = new ErrorProvider(this.components);
            this.label2 = new Label();
            this.lblSettingName = new Label();
            ((ISupportInitialize)this.errorProvider).BeginInit();
            this.SuspendLayout();
            //
            // txtValue
            //
            resources.ApplyResources(this.txtValue, "txtValue");
            this.txtValue.Name = "txtValue";
            //
            // btnCancel
            //
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            //
            // btnOK
            //
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += this.BtnOK_Click;
            //
            // label1
            //
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            //
            // errorProvider
            //
            this.errorProvider.ContainerControl = this;
            //
            // label2
            //
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            //
            // lblSettingName
            //
            resources.ApplyResources(this.lblSettingName, "lblSettingName");
            this.lblSettingName.Name = "lblSettingName";
            //
            // PreferencePromptForm
            //
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lblSettingName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.txtValue);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PreferencePromptForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            ((ISupportInitialize)this.errorProvider).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
