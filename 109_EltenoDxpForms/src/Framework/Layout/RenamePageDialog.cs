/*
 * Modal dialog that edits a page's title expression. The Validating handler flags blank text,
 * cancels validation and disables OK. The TextChanged handler turns OK back on so the next focus
 * change validates again. The OK handler uses the error provider's text as its validity flag
 * before it writes the new title. The make-dynamic button opens a text-with-properties dialog
 * whose result replaces the text.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

using Resources = Elteno.Dxp.Forms.Properties.Resources;

namespace Elteno.Dxp.Forms.Framework.Layout;

/// <summary>
/// Dialog that is used to rename a page
/// </summary>
[DoNotUseOutsideAssembly]
internal class RenamePageDialog : Form
{
    private readonly Page renamePage;
    private readonly string originalTitle;

    private IContainer components;
    private ErrorProvider errorProvider;
    private Label nameLabel;
    private TextBox titleTextBox;
    private Button okButton;
    private Button cancelButton;
    private Button helpButton;
    private DxpHelpProvider helpProvider;
    private Button makeDynamicButton;

    private RenamePageDialog()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RenamePageDialog"/> class.
    /// </summary>
    public RenamePageDialog(Page renamePage)
        : this()
    {
        this.renamePage = renamePage;

        // The baseline is the title expression, not the displayed Title, so the unchanged-text
        // check in okButton_Click compares expressions.
        this.originalTitle = renamePage.TitleExpression;
        this.titleTextBox.MaxLength = NameString.MaxLength;
        this.titleTextBox.Text = this.originalTitle;
        this.titleTextBox.Select();
    }

    private void titleTextBox_Validating(object sender, CancelEventArgs e)
    {
        // The old error is cleared first so a corrected entry keeps no stale icon; for example, "
        // " trims to length 0 and gets the error.
        this.errorProvider.SetError(this.titleTextBox, string.Empty);
        if (this.titleTextBox.Text.Trim().Length == 0)
        {
            this.errorProvider.SetError(this.titleTextBox, Resources.RenamePageTitleEmpty);
            e.Cancel = true;
        }

        this.okButton.Enabled = !e.Cancel;
    }

    private void okButton_Click(object sender, EventArgs e)
    {
        // Unchanged text closes the dialog as Cancel, although the button's DialogResult is OK, so
        // nothing is logged or written.
        if (this.titleTextBox.Text == this.originalTitle)
        {
            this.DialogResult = DialogResult.Cancel;
            return;
        }

        if (this.errorProvider.GetError(this.titleTextBox).Length == 0)
        {
            // The old Title is logged before TitleExpression is overwritten, so these two steps
            // must keep this order.
            AnalysisApplication.LogAction(AnalysisAction.RenamePage, true, this.renamePage.Title, this.titleTextBox.Text, "ContextMenu");
            this.renamePage.TitleExpression = this.titleTextBox.Text;
            this.DialogResult = DialogResult.OK;
        }
        else
        {
            // None overrides the button's DialogResult of OK and keeps the modal dialog open.
            this.DialogResult = DialogResult.None;
        }
    }

    private void titleTextBox_TextChanged(object sender, EventArgs e)
    {
        // Editing re-enables OK after a failed validation; the next Validating pass decides again.
        this.okButton.Enabled = true;
    }

    private void helpButton_Click(object sender, EventArgs e)
    {
        Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
    }

    private void makeDynamicButton_Click(object sender, EventArgs e)
    {
        using var dialog = new Data.TextWithPropertiesDialog(this.titleTextBox.Text, Resources.DynamicTitleTitle, this.renamePage.Context.GetService<DataManager>(), null);

        if (dialog.ShowDialog(MainForm.Current) == DialogResult.OK)
        {
            // The text is only replaced when the dialog returns OK, and setting it raises
            // TextChanged, which enables OK.
            this.titleTextBox.Text = dialog.TitleText;
        }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        // components holds the error provider that InitializeComponent created in it.
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }

        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Generated code.")]
    private void InitializeComponent()
    {
        this.components = new Container();
        ComponentResourceManager resources = new ComponentResourceManager(typeof(RenamePageDialog));
        this.errorProvider = new ErrorProvider(this.components);
        this.nameLabel = new Label();
        this.titleTextBox = new TextBox();
        this.okButton = new Button();
        this.cancelButton = new Button();
        this.helpButton = new Button();
        this.helpProvider = new DxpHelpProvider();
        this.makeDynamicButton = new Button();
        ((ISupportInitialize)(this.errorProvider)).BeginInit();
        this.SuspendLayout();
        //
        // errorProvider
        //
        this.errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
        this.errorProvider.ContainerControl = this;
        //
        // nameLabel
        //
        resources.ApplyResources(this.nameLabel, "nameLabel");
        this.nameLabel.Name = "nameLabel";
        this.helpProvider.SetShowHelp(this.nameLabel, (bool)(resources.GetObject("nameLabel.ShowHelp")));
        //
        // titleTextBox
        //
        resources.ApplyResources(this.titleTextBox, "titleTextBox");
        this.errorProvider.SetIconPadding(this.titleTextBox, (int)(resources.GetObject("titleTextBox.IconPadding")));
        this.titleTextBox.Name = "titleTextBox";
        this.helpProvider.SetShowHelp(this.titleTextBox, (bool)(resources.GetObject("titleTextBox.ShowHelp")));
        this.titleTextBox.TextChanged += this.titleTextBox_TextChanged;
        this.titleTextBox.Validating += this.titleTextBox_Validating;
        //
        // okButton
        //
        resources.ApplyResources(this.okButton, "okButton");
        this.okButton.DialogResult = DialogResult.OK;
        this.okButton.Name = "okButton";
        this.helpProvider.SetShowHelp(this.okButton, (bool)(resources.GetObject("okButton.ShowHelp")));
        this.okButton.Click += this.okButton_Click;
        //
        // cancelButton
        //
        resources.ApplyResources(this.cancelButton, "cancelButton");
        this.cancelButton.CausesValidation = false;
        this.cancelButton.DialogResult = DialogResult.Cancel;
        this.cancelButton.Name = "cancelButton";
        this.helpProvider.SetShowHelp(this.cancelButton, (bool)(resources.GetObject("cancelButton.ShowHelp")));
        //
        // helpButton
        //
        resources.ApplyResources(this.helpButton, "helpButton");
        this.helpButton.Name = "helpButton";
        this.helpProvider.SetShowHelp(this.helpButton, (bool)(resources.GetObject("helpButton.ShowHelp")));
        this.helpButton.Click += this.helpButton_Click;
        //
        // helpProvider
        //
        resources.ApplyResources(this.helpProvider, "helpProvider");
        //
        // makeDynamicButton
        //
        resources.ApplyResources(this.makeDynamicButton, "makeDynamicButton");
        this.makeDynamicButton.Name = "makeDynamicButton";
        this.makeDynamicButton.UseVisualStyleBackColor = true;
        this.makeDynamicButton.Click += this.makeDynamicButton_Click;
        //
        // RenamePageDialog
        //
        this.AcceptButton = this.okButton;
        resources.ApplyResources(this, "$this");
        this.AutoScaleMode = AutoScaleMode.Font;
        this.AutoValidate = AutoValidate.EnableAllowFocusChange;
        this.CancelButton = this.cancelButton;
        this.CausesValidation = false;
        this.Controls.Add(this.makeDynamicButton);
        this.Controls.Add(this.nameLabel);
        this.Controls.Add(this.titleTextBox);
        this.Controls.Add(this.okButton);
        this.Controls.Add(this.cancelButton);
        this.Controls.Add(this.helpButton);
        this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
        this.helpProvider.SetHelpNavigator(this, (HelpNavigator)(resources.GetObject("$this.HelpNavigator")));
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "RenamePageDialog";
        this.helpProvider.SetShowHelp(this, (bool)(resources.GetObject("$this.ShowHelp")));
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.SizeGripStyle = SizeGripStyle.Hide;
        ((ISupportInitialize)(this.errorProvider)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion
}
