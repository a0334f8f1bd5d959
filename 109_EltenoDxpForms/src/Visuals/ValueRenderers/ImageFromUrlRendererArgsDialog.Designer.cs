using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;

// ReSharper disable once CheckNamespace
namespace Elteno.Dxp.Forms.Visuals.ValueRenderers
{
	/// <summary>
	/// Dialog for settings url to show image at.
	/// </summary>
	internal class ImageFromUrlRendererArgsDialog : Form
	{
		private readonly ImageFromUrlRendererSettings model;
		private readonly IImmutablePreferences immutablePreferences;

		/// <summary>
		/// Fake args to use for error checking of target url template. These do not need to be 100%
		/// equal to those that will be actually used later on. We just need something that works without
		/// crashing or throwing an exception.
		/// </summary>
		private readonly ValueRendererArgs fakeValueRendererArgs;

		private IContainer components;
		private Button cancelButton;
		private Button buttonOk;
		private Label labelHighPriority;
		private TextBox textBoxLinkTemplate;
		private Label label1;
		private Button buttonHelp;
		private DxpHelpProvider helpProvider;
		private Label allowedBaseUrlsLabel;
		private MultilineTextbox allowedBaseUrlTextbox;

		/// <summary>
		/// Initializes a new instance of the <see cref="ImageFromUrlRendererArgsDialog"/> class.
		/// </summary>
		/// <param name="model"></param>
		public ImageFromUrlRendererArgsDialog(ImageFromUrlRendererSettings model)
			: this()
		{
			this.model = model;
			immutablePreferences = this.model.Context.GetService<IImmutablePreferences>();
			textBoxLinkTemplate.Text = this.model.UrlTemplate;
			var prefs = this.model.Context.GetService<IImmutablePreferences>();
			if (prefs.UseWhitelistForSecuritySensitiveUris)
			{
				allowedBaseUrlTextbox.Lines = prefs.WhitelistForSecuritySensitiveUris.SelectMany(pattern => pattern.Patterns).ToArray();
			}
			else
			{
				allowedBaseUrlsLabel.Hide();
				allowedBaseUrlTextbox.Hide();
				Height -= allowedBaseUrlTextbox.Bottom - label1.Bottom;
			}
		}

		private ImageFromUrlRendererArgsDialog()
		{
			InitializeComponent();
			fakeValueRendererArgs = new ValueRendererArgs(50, 50, new DataValueProperties("", DataType.Integer), DataValue.Create(7), "7");
		}

		private void TextBoxHighPriorityTextChanged(object sender, EventArgs e)
		{
			UpdateButtons();
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			model.UrlTemplate = textBoxLinkTemplate.Text;

			DialogResult = DialogResult.OK;
			Close();
		}

		private void ButtonHelpClick(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, HelpNavigator.TopicId, helpProvider.GetHelpKeyword(this));
		}

		private void UpdateButtons()
		{
			string alternateText;
			Uri unsafeReplacedUri;
			buttonOk.Enabled = ImageFromUrlRenderer.IsUrlTemplateValidAndAllowed(textBoxLinkTemplate.Text, fakeValueRendererArgs, immutablePreferences, out alternateText, out unsafeReplacedUri);
		}

		/// <summary>
		///  Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				components?.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ImageFromUrlRendererArgsDialog));
			this.cancelButton = new Button();
			this.buttonOk = new Button();
			this.labelHighPriority = new Label();
			this.textBoxLinkTemplate = new TextBox();
			this.label1 = new Label();
			this.buttonHelp = new Button();
			this.helpProvider = new DxpHelpProvider();
			this.allowedBaseUrlsLabel = new Label();
			this.allowedBaseUrlTextbox = new MultilineTextbox();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// buttonOk
			// 
			resources.ApplyResources(this.buttonOk, "buttonOk");
			this.buttonOk.DialogResult = DialogResult.OK;
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.UseVisualStyleBackColor = true;
			this.buttonOk.Click += this.OkButtonClick;
			// 
			// labelHighPriority
			// 
			resources.ApplyResources(this.labelHighPriority, "labelHighPriority");
			this.labelHighPriority.Name = "labelHighPriority";
			// 
			// textBoxLinkTemplate
			// 
			resources.ApplyResources(this.textBoxLinkTemplate, "textBoxLinkTemplate");
			this.textBoxLinkTemplate.Name = "textBoxLinkTemplate";
			this.textBoxLinkTemplate.TextChanged += this.TextBoxHighPriorityTextChanged;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// buttonHelp
			// 
			resources.ApplyResources(this.buttonHelp, "buttonHelp");
			this.buttonHelp.Name = "buttonHelp";
			this.buttonHelp.UseVisualStyleBackColor = true;
			this.buttonHelp.Click += this.ButtonHelpClick;
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// allowedBaseUrlsLabel
			// 
			resources.ApplyResources(this.allowedBaseUrlsLabel, "allowedBaseUrlsLabel");
			this.allowedBaseUrlsLabel.Name = "allowedBaseUrlsLabel";
			// 
			// allowedBaseUrlTextbox
			// 
			this.allowedBaseUrlTextbox.AcceptsReturn = true;
			resources.ApplyResources(this.allowedBaseUrlTextbox, "allowedBaseUrlTextbox");
			this.allowedBaseUrlTextbox.Name = "allowedBaseUrlTextbox";
			this.allowedBaseUrlTextbox.ReadOnly = true;
			// 
			// ImageFromUrlRendererArgsDialog
			// 
			this.AcceptButton = this.buttonOk;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.allowedBaseUrlsLabel);
			this.Controls.Add(this.allowedBaseUrlTextbox);
			this.Controls.Add(this.buttonHelp);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBoxLinkTemplate);
			this.Controls.Add(this.labelHighPriority);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ImageFromUrlRendererArgsDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
