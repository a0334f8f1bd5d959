/*
 * Dialog for editing a web service URL that validates on each change. It disables OK and shows an
 * error icon unless the text is an absolute URI, or empty when empty is allowed; the caller reads
 * UrlString after OK.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Elteno.Dxp.Automation.JobBuilder {
    internal class WebServiceUrlEditForm : Form {
        private readonly bool allowEmptyUrl;
        private IContainer components;
        private TextBox txtUrl;
        private Button btnCancel;
        private Button btnOK;
        private Label label1;
        private ErrorProvider errorProvider;

        internal WebServiceUrlEditForm() {
            this.InitializeComponent();
        }

        public WebServiceUrlEditForm(string url, bool allowEmptyUrl)
            : this() {
            this.txtUrl.Text = url;
            this.allowEmptyUrl = allowEmptyUrl;
        }

        public string UrlString { get { return this.txtUrl.Text; } }

        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void TxtUrl_TextChanged(object sender, EventArgs e) {
            Uri url;
            if (this.allowEmptyUrl && string.IsNullOrEmpty(this.txtUrl.Text) || Uri.TryCreate(this.txtUrl.Text, UriKind.Absolute, out url)) {
                this.errorProvider.Clear();
                this.btnOK.Enabled = true;
            } else {
                this.errorProvider.SetError(this.txtUrl, Properties.Resources.InvalidUrl);
                this.btnOK.Enabled = false;
            }
        }

        private void BtnOK_Click(object sender, EventArgs e) {
            this.DialogResult = DialogResult.OK;
        }

        private void InitializeComponent() {
            this.components = new Container();
            var resources = new ComponentResourceManager(typeof(WebServiceUrlEditForm));
            this.txtUrl = new TextBox();
            this.btnCancel = new Button();
            this.btnOK = new Button();
            this.label1 = new Label();
            this.errorProvider = new ErrorProvider(this.components);
            ((ISupportInitialize)this.errorProvider).BeginInit();
            this.SuspendLayout();
            //
            // txtUrl
            //
            resources.ApplyResources(this.txtUrl, "txtUrl");
            this.txtUrl.Name = "txtUrl";
            this.txtUrl.TextChanged += this.TxtUrl_TextChanged;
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
            // WebServiceUrlEditForm
            //
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.txtUrl);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WebServiceUrlEditForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            ((ISupportInitialize)this.errorProvider).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
