using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Internal;

// ReSharper disable once CheckNamespace
namespace Elteno.Dxp.Forms.Visuals.ValueRenderers
{
	internal class LinkValueRendererArgsDialog : Form
	{
		private LinkValueRendererSettings model;
		private bool updatingControls;

		private IContainer components;
		private Button cancelButton;
		private Button buttonOk;
		private Label labelHighPriority;
		private TextBox textBoxLinkTemplate;
		private Label label1;
		private Button buttonHelp;
		private DxpHelpProvider helpProvider;

		private LinkValueRendererArgsDialog()
		{
			InitializeComponent();
		}

		public LinkValueRendererArgsDialog(LinkValueRendererSettings model)
		{
			this.model = model;
			updatingControls = true;
			InitializeComponent();
			textBoxLinkTemplate.Text = this.model.LinkTemplate;
			updatingControls = false;
		}

		private void textBoxHighPriority_TextChanged(object sender, EventArgs e)
		{
			if (updatingControls)
			{
				return;
			}
			model.LinkTemplate = textBoxLinkTemplate.Text;
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
			Close();
		}

		private void LinkValueRendererArgsDialog_Load(object sender, EventArgs e)
		{
			ShowInTaskbar = false;
			ShowIcon = false;
		}

		private void buttonHelp_Click(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, HelpNavigator.TopicId, helpProvider.GetHelpKeyword(this));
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
			ComponentResourceManager resources = new ComponentResourceManager(typeof(LinkValueRendererArgsDialog));
			this.cancelButton = new Button();
			this.buttonOk = new Button();
			this.labelHighPriority = new Label();
			this.textBoxLinkTemplate = new TextBox();
			this.label1 = new Label();
			this.buttonHelp = new Button();
			this.helpProvider = new DxpHelpProvider();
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
			this.buttonOk.Click += this.okButton_Click;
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
			this.textBoxLinkTemplate.TextChanged += this.textBoxHighPriority_TextChanged;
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
			this.buttonHelp.Click += this.buttonHelp_Click;
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// LinkValueRendererArgsDialog
			// 
			this.AcceptButton = this.buttonOk;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.buttonHelp);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBoxLinkTemplate);
			this.Controls.Add(this.labelHighPriority);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.helpProvider.HelpNamespace = "elteno.help.client.chm";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LinkValueRendererArgsDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.Load += this.LinkValueRendererArgsDialog_Load;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
