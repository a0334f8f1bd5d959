/*
 * Shows the loader's error view: a bordered panel with an error icon, a message label and a retry
 * link. Clicking the link raises ReloadValues with this control as the sender. HideState,
 * ShowState and Change only toggle visibility or copy the given size, and Quit does nothing, so
 * switching away from this view needs no cleanup.
 */
namespace Elteno.Dxp.Forms.Data.Adapters.SapBw
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	using Elteno.Dxp.Forms.Data.Adapters.SapBw.Properties;

	internal class LoadVariableValuesErrorStateControl : UserControl, ILoadVariableValuesState
	{
		private IContainer components;
		private Panel panel;
		private PictureBox pictureBox;
		private LinkLabel tryAgainLinkLabel;
		private Label label;

		public LoadVariableValuesErrorStateControl()
		{
			this.InitializeComponent();
		}

		public event EventHandler ReloadValues;

		public void HideState()
		{
			this.Visible = false;
		}

		public void ShowState()
		{
			this.Visible = true;
		}

		public void Change(Size size)
		{
			this.Size = size;
		}

		public void Quit()
		{
		}

		private void TryAgainLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			ReloadValues?.Invoke(this, EventArgs.Empty);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			var resources = new ComponentResourceManager(typeof(LoadVariableValuesErrorStateControl));
			this.panel = new Panel();
			this.tryAgainLinkLabel = new LinkLabel();
			this.label = new Label();
			this.pictureBox = new PictureBox();
			this.panel.SuspendLayout();
			((ISupportInitialize)this.pictureBox).BeginInit();
			this.SuspendLayout();

			this.panel.BorderStyle = BorderStyle.FixedSingle;
			this.panel.Controls.Add(this.tryAgainLinkLabel);
			this.panel.Controls.Add(this.label);
			this.panel.Controls.Add(this.pictureBox);
			resources.ApplyResources(this.panel, "panel");
			this.panel.Name = "panel";

			resources.ApplyResources(this.tryAgainLinkLabel, "tryAgainLinkLabel");
			this.tryAgainLinkLabel.Name = "tryAgainLinkLabel";
			this.tryAgainLinkLabel.TabStop = true;
			this.tryAgainLinkLabel.LinkClicked += this.TryAgainLinkLabelLinkClicked;

			resources.ApplyResources(this.label, "label");
			this.label.Name = "label";

			resources.ApplyResources(this.pictureBox, "pictureBox");
			this.pictureBox.Image = Resources.ErrorIcon;
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.TabStop = false;

			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.panel);
			this.Name = "LoadVariableValuesErrorStateControl";
			this.panel.ResumeLayout(false);
			this.panel.PerformLayout();
			((ISupportInitialize)this.pictureBox).EndInit();
			this.ResumeLayout(false);
		}
	}
}
