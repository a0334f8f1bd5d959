using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.ModuleHandling;


namespace Elteno.Dxp.Loader
{
	/// <summary>
	/// Dialog showing the details about available updates from a Elteno server
	/// </summary>
	[FriendVisible(false)]
	internal class UpdateDetailsForm : Form
	{
		private IContainer components;
		private ListBox detailsBox;
		private Label detailsLabel;
		private Button closeButton;

		UpdateDetailsForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Creates a new instance of the <see cref="UpdateDetailsForm"/> class.
		/// </summary>
		/// <param name="newModules">New modules from the Elteno server.</param>
		public UpdateDetailsForm(ServerModules newModules)
			: this()
		{
			Robustness.ValidateArgumentNotNull("newModules", newModules);
			// One row per module as "Name (Version)". An empty collection leaves the list empty.
			foreach (ServerModule module in newModules)
			{
				detailsBox.Items.Add(Localization.Format("{0} ({1})", module.Name, module.Version));
			}
		}

		/// <summary>
		/// Close the form
		/// </summary>
		private void closeButton_Click(object sender, EventArgs e)
		{
			// The same button is the form's CancelButton, so Esc also closes the dialog with
			// DialogResult.Cancel.
			Close();
		}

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

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(UpdateDetailsForm));
			this.detailsBox = new ListBox();
			this.detailsLabel = new Label();
			this.closeButton = new Button();
			this.SuspendLayout();
			// 
			// detailsBox
			// 
			resources.ApplyResources(this.detailsBox, "detailsBox");
			this.detailsBox.FormattingEnabled = true;
			this.detailsBox.Name = "detailsBox";
			this.detailsBox.SelectionMode = SelectionMode.None;
			// 
			// detailsLabel
			// 
			resources.ApplyResources(this.detailsLabel, "detailsLabel");
			this.detailsLabel.Name = "detailsLabel";
			// 
			// closeButton
			// 
			resources.ApplyResources(this.closeButton, "closeButton");
			this.closeButton.DialogResult = DialogResult.Cancel;
			this.closeButton.Name = "closeButton";
			this.closeButton.UseVisualStyleBackColor = true;
			this.closeButton.Click += new EventHandler(this.closeButton_Click);
			// 
			// UpdateDetailsForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.closeButton;
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.detailsLabel);
			this.Controls.Add(this.detailsBox);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UpdateDetailsForm";
			this.ShowIcon = false;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
