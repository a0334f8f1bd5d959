/*
 * Shows a data adapter error as a short message, with an optional collapsible details area and a
 * button that copies the detailed error text to the clipboard. Both public constructors end in the
 * private one that builds the controls, then fill the labels from the error; a plain message and
 * details pair is first wrapped into an error object. On Load the form records its size limits and
 * its height without the details panel, and each click on the image or title label flips
 * detailsExpanded and lets UpdateExpandCollapse resize the form and swap icon and caption.
 */
namespace Elteno.Dxp.Forms.Data.Access
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Forms.Application;
	using Elteno.Dxp.Forms.Framework.Utilities;
	using Elteno.Dxp.Forms.Properties;
	using Label = System.Windows.Forms.Label;
	using Point = System.Drawing.Point;
	using Size = System.Drawing.Size;

	internal class DataAdapterErrorDialog : Form
	{
		/// <summary>
		/// The strings are wrapped by CreateError, with the details stored under an empty key.
		/// </summary>
		public DataAdapterErrorDialog(string shortDisplayMessage, string details, bool expand = false)
			: this(CreateError(shortDisplayMessage, details), expand)
		{
		}

		public DataAdapterErrorDialog(DataAdapterError error, bool expand = false)
			: this()
		{
			this.error = error;

			this.errorLabel.Text = this.error.GetShortDisplayMessage();

			string details = this.error.GetErrorDetails();
			// Whitespace-only details count as none: the toggle labels and text box are hidden,
			// and the panel itself collapses on Load because detailsExpanded stays false.
			if (string.IsNullOrWhiteSpace(details))
			{
				this.imageLabel.Visible = false;
				this.titleLabel.Visible = false;
				this.detailsTextBox.Visible = false;
			}
			else
			{
				// Only the flag, icon and caption are set here; the panel keeps its designer
				// visibility, so Load leaves it shown.
				if (expand)
				{
					this.detailsExpanded = true;
					this.imageLabel.Image = Resources.FilterPanelTableCollapse;
					this.titleLabel.Text = Resources.ProgressDialog_HideDetails;
				}

				this.detailsTextBox.Text = details;
				// Puts the caret at the start with no text selected.
				this.detailsTextBox.Select(0, 0);
			}
		}

		private readonly DataAdapterError error;

		/// <summary>
		/// Form height minus details panel height, measured on Load; e.g. a 300 high form with a
		/// 150 high panel gives 150.
		/// </summary>
		private int heightWithoutDetails;
		private Size initialMinimunSize;
		private Size initialMaximunSize;
		/// <summary>
		/// Panel height saved on each collapse and restored on the next expand; expanding always
		/// follows a collapse, so it has been set by then.
		/// </summary>
		private int oldDetailsHeight;
		private bool detailsExpanded;

		private DataAdapterErrorDialog()
		{
			this.InitializeComponent();
		}

		private static DataAdapterError CreateError(string shortDisplayMessage, string details)
		{
			return DataAdapterMethodError.CreateKnownRuntimeError(
				shortDisplayMessage,
				new LocalizedKeyValuePair[] { new LocalizedKeyValuePair(string.Empty, details) });
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void UpdateExpandCollapse()
		{
			bool visible = this.detailsExpanded;

			// Returns early when the panel already matches, as on Load with expand set, so no
			// sizes change.
			if (this.detailsPanel.Visible == visible)
			{
				return;
			}

			if (visible)
			{
				this.detailsPanel.Visible = true;

				// The designer limits are restored before resizing, otherwise the pinned maximum
				// height would clamp the new size.
				this.MinimumSize = this.initialMinimunSize;
				this.MaximumSize = this.initialMaximunSize;

				// With the numbers above, the form goes back to 150 + 150 = 300 high.
				this.Size = new Size(this.Size.Width, this.heightWithoutDetails + this.oldDetailsHeight);
				this.detailsPanel.Size = new Size(this.detailsPanel.Size.Width, this.oldDetailsHeight);

				this.imageLabel.Image = Resources.FilterPanelTableCollapse;
				this.titleLabel.Text = Resources.ProgressDialog_HideDetails;
			}
			else
			{
				this.oldDetailsHeight = this.detailsPanel.Size.Height;

				// Width is read before the panel is hidden and reused, so only the height changes.
				var widht = this.Size.Width;
				this.detailsPanel.Visible = false;

				// Pinning both minimum and maximum height to the collapsed height stops vertical
				// resizing, while width stays free.
				this.MinimumSize = new Size(this.initialMinimunSize.Width, this.heightWithoutDetails);
				this.MaximumSize = new Size(int.MaxValue, this.heightWithoutDetails);

				this.Size = new Size(widht, this.heightWithoutDetails);
				this.imageLabel.Image = Resources.FilterPanelTableExpand;
				this.titleLabel.Text = Resources.ProgressDialog_ShowDetails;
			}
		}

		private void ExpandCollapseClick(object sender, EventArgs e)
		{
			this.detailsExpanded = !this.detailsExpanded;

			this.UpdateExpandCollapse();
		}

		private void DataAdapterErrorDialogLoad(object sender, EventArgs e)
		{
			// Recorded before the first UpdateExpandCollapse, which may replace them with pinned
			// values.
			this.initialMinimunSize = this.MinimumSize;
			this.initialMaximunSize = this.MaximumSize;

			this.heightWithoutDetails = this.Size.Height - this.detailsPanel.Size.Height;

			this.UpdateExpandCollapse();
		}

		private void CopyToClipBoardButtonClick(object sender, EventArgs e)
		{
			// Copies the full detailed error rather than the shown details; nothing is copied when
			// it is null or empty.
			string string2copy = this.error.GetDetailedError();

			if (!string.IsNullOrEmpty(string2copy))
			{
				ClipboardHelper.TrySetText(string2copy, true);
			}
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataAdapterErrorDialog));
			this.imageLabel = new System.Windows.Forms.Label();
			this.titleLabel = new System.Windows.Forms.Label();
			this.detailsPanel = new System.Windows.Forms.Panel();
			this.detailsTextBox = new MultilineTextbox();
			this.okButton = new System.Windows.Forms.Button();
			this.errorLabel = new System.Windows.Forms.Label();
			this.copyToClipboardButton = new System.Windows.Forms.Button();
			this.detailsPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// imageLabel
			// 
			this.imageLabel.Image = global::Elteno.Dxp.Forms.Properties.Resources.FilterPanelTableExpand;
			resources.ApplyResources(this.imageLabel, "imageLabel");
			this.imageLabel.Name = "imageLabel";
			this.imageLabel.Click += new System.EventHandler(this.ExpandCollapseClick);
			// 
			// titleLabel
			// 
			resources.ApplyResources(this.titleLabel, "titleLabel");
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.Click += new System.EventHandler(this.ExpandCollapseClick);
			// 
			// detailsPanel
			// 
			resources.ApplyResources(this.detailsPanel, "detailsPanel");
			this.detailsPanel.Controls.Add(this.detailsTextBox);
			this.detailsPanel.Name = "detailsPanel";
			// 
			// detailsTextBox
			// 
			this.detailsTextBox.AcceptsReturn = true;
			resources.ApplyResources(this.detailsTextBox, "detailsTextBox");
			this.detailsTextBox.Name = "detailsTextBox";
			this.detailsTextBox.ReadOnly = true;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// errorLabel
			// 
			resources.ApplyResources(this.errorLabel, "errorLabel");
			this.errorLabel.Name = "errorLabel";
			// 
			// copyToClipboardButton
			// 
			resources.ApplyResources(this.copyToClipboardButton, "copyToClipboardButton");
			this.copyToClipboardButton.Name = "copyToClipboardButton";
			this.copyToClipboardButton.UseVisualStyleBackColor = true;
			this.copyToClipboardButton.Click += new System.EventHandler(this.CopyToClipBoardButtonClick);
			// 
			// DataAdapterErrorDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.okButton;
			this.Controls.Add(this.copyToClipboardButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.detailsPanel);
			this.Controls.Add(this.titleLabel);
			this.Controls.Add(this.imageLabel);
			this.Controls.Add(this.errorLabel);
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DataAdapterErrorDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler(this.DataAdapterErrorDialogLoad);
			this.detailsPanel.ResumeLayout(false);
			this.detailsPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private IContainer components;
		private Label imageLabel;
		private Label titleLabel;
		private Panel detailsPanel;
		private Button okButton;
		private Label errorLabel;
		private Button copyToClipboardButton;
		private MultilineTextbox detailsTextBox;
	}
}
