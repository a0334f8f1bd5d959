/*
 * Resizable dialog built on TemplateDialog that shows a caption, a heading and read-only
 * scrollable text. The cancel button is hidden, and the OK button returns Cancel and acts as
 * CancelButton, so both OK and Escape close it with the same result.
 */
namespace Elteno.Dxp.Forms.Application.Administration;

using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Framework.Utilities;

/// <summary>
/// Dialog to display information
/// </summary>
[Internal.DoNotUseOutsideAssembly]
internal class InformationDialog : TemplateDialog
{
    private IContainer components;
    private TextBox informationTextBox;
    private Label headingLabel;

    private InformationDialog()
    {
        InitializeComponent();
    }

    public InformationDialog(string caption, string heading, string information)
        : this()
    {
        Text = caption;
        headingLabel.Text = heading;
        informationTextBox.Text = information;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (this.components != null)
            {
                this.components.Dispose();
            }
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.informationTextBox = new MultilineTextbox();
        this.headingLabel = new System.Windows.Forms.Label();
        ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
        this.SuspendLayout();
        // 
        // cancelButton
        // 
        this.cancelButton.Location = new Point(377, 247);
        this.cancelButton.Visible = false;
        // 
        // okButton
        // 
        this.okButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.okButton.Location = new Point(377, 247);
        // 
        // informationTextBox
        // 
        this.informationTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.informationTextBox.BackColor = Color.White;
        this.informationTextBox.Location = new Point(12, 25);
        this.informationTextBox.Multiline = true;
        this.informationTextBox.Name = "informationTextBox";
        this.informationTextBox.ReadOnly = true;
        this.informationTextBox.ScrollBars = ScrollBars.Both;
        this.informationTextBox.Size = new Size(440, 216);
        this.informationTextBox.TabIndex = 103;
        // 
        // headingLabel
        // 
        this.headingLabel.AutoSize = true;
        this.headingLabel.Location = new Point(12, 9);
        this.headingLabel.Name = "headingLabel";
        this.headingLabel.Size = new Size(53, 13);
        this.headingLabel.TabIndex = 104;
        this.headingLabel.Text = string.Empty;
        // 
        // InformationDialog
        // 
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.CancelButton = this.okButton;
        this.ClientSize = new Size(464, 282);
        this.Controls.Add(this.informationTextBox);
        this.Controls.Add(this.headingLabel);
        this.FormBorderStyle = FormBorderStyle.Sizable;
        this.MinimumSize = new Size(480, 320);
        this.Name = "InformationDialog";
        this.ShowIcon = false;
        this.SizeGripStyle = SizeGripStyle.Show;
        this.Text = string.Empty;
        this.Controls.SetChildIndex(this.headingLabel, 0);
        this.Controls.SetChildIndex(this.informationTextBox, 0);
        this.Controls.SetChildIndex(this.cancelButton, 0);
        this.Controls.SetChildIndex(this.okButton, 0);
        ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
