/*
 * Shows the loader's initial prompt: a bordered panel holding one link. Clicking it raises
 * StartLoadingValues with this control as the sender. HideState, ShowState and Change only toggle
 * visibility or copy the given size, and Quit does nothing.
 */
namespace Elteno.Dxp.Forms.Data.Adapters.SapBw
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	internal class LoadVariableValuesInitialStateControl : UserControl, ILoadVariableValuesState
	{
		private IContainer components;
		private Panel panel;
		private LinkLabel loadVariablesLinkLabel;

		public LoadVariableValuesInitialStateControl()
		{
			this.InitializeComponent();
		}

		public event EventHandler StartLoadingValues;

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

		private void LoadVariablesLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			StartLoadingValues?.Invoke(this, EventArgs.Empty);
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
			var resources = new ComponentResourceManager(typeof(LoadVariableValuesInitialStateControl));
			this.panel = new Panel();
			this.loadVariablesLinkLabel = new LinkLabel();
			this.panel.SuspendLayout();
			this.SuspendLayout();

			this.panel.BorderStyle = BorderStyle.FixedSingle;
			this.panel.Controls.Add(this.loadVariablesLinkLabel);
			resources.ApplyResources(this.panel, "panel");
			this.panel.Name = "panel";

			resources.ApplyResources(this.loadVariablesLinkLabel, "loadVariablesLinkLabel");
			this.loadVariablesLinkLabel.Name = "loadVariablesLinkLabel";
			this.loadVariablesLinkLabel.TabStop = true;
			this.loadVariablesLinkLabel.LinkClicked += this.LoadVariablesLinkLabelLinkClicked;

			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.panel);
			this.Name = "LoadVariableValuesInitialStateControl";
			this.panel.ResumeLayout(false);
			this.panel.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
