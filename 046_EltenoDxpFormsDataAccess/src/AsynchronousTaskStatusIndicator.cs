using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Data.Access.Properties;
using Elteno.Dxp.Forms.Design;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Access
{
	/// <summary>
	/// GUI control that can show either a "busy-tumbler" with a message, or an
	/// icon and an error message.
	/// </summary>
	[DataAccessApi]
	[ToolboxItem(typeof(ComponentToolboxItem))]
	[DefaultProperty("IsBusy")]
	[Description("GUI control that can show either a \"busy-tumbler\" with a message, or an icon and an error message.")]
	[ComponentToolboxBitmap("BusyIndicator.bmp")]
	public sealed class AsynchronousTaskStatusIndicator : UserControl
	{
		AsynchronousTaskManager taskManager;

		bool isBusy;
		
		string errorDetails;

		IContainer components;
		Label errorLabel;
		BusyAnimation busyAnimation;
		Label busyLabel;
		LinkLabel detailsLinkLabel;
		PictureBox errorIcon;

		/// <summary>
		/// Creates a new instance of the <see cref="AsynchronousTaskStatusIndicator"/> class.
		/// </summary>
		public AsynchronousTaskStatusIndicator()
		{
			InitializeComponent();
			// The indicator only displays status, so it is kept out of focus and tab navigation.
			SetStyle(ControlStyles.Selectable, false);
		}

		/// <summary>
		/// Creates a new instance of the <see cref="AsynchronousTaskStatusIndicator"/>
		/// class, and injects it into the specified container.
		/// </summary>
		public AsynchronousTaskStatusIndicator(IContainer container)
			: this()
		{
			Robustness.ValidateArgumentNotNull("container", container);
			container.Add(this);
		}

		/// <summary>
		/// The task manager for which to show status.
		/// </summary>
		[DefaultValue(null)]
		[Category("Behavior")]
		[Description("The task manager for which to show status.")]
		public AsynchronousTaskManager AsynchronousTaskManager
		{
			get { return taskManager; }
			// The old manager is unsubscribed before the new one is subscribed, so events arrive
			// from only one manager. Assigning the same manager again does not subscribe twice.
			set
			{
				if (value != taskManager)
				{
					if (taskManager != null)
					{
						taskManager.TaskContinuesInBackground -= OnTaskContinuesInBackground;
						taskManager.TaskFinished -= OnTaskFinished;
					}

					taskManager = value;
					if (taskManager != null)
					{
						taskManager.TaskContinuesInBackground += OnTaskContinuesInBackground;
						taskManager.TaskFinished += OnTaskFinished;
					}
				}
			}
		}

		/// <summary>
		/// Sets the message to be displayed while the status indicator is in
		/// the busy state.
		/// </summary>
		[DefaultValue("")]
		[Browsable(false)]
		public string BusyMessage
		{
			get { return busyLabel.Text; }
			set
			{
				busyLabel.Text = value;
				PerformLayout();
			}
		}

		/// <summary>
		/// Sets the error details, which will be displayed in the error details dialog upon pressing a link.
		/// It does not affect display message the label.
		/// To set the display message use <see cref="AsynchronousTaskStatusIndicator.DisplayErrorMessage"/>.
		/// </summary>
		[DefaultValue("")]
		[Browsable(false)]
		public string ErrorDetails
		{
			get { return errorDetails; }
			set { errorDetails = value; }
		}

		/// <summary>
		/// Whether the status indicator is currently in the busy state.
		/// </summary>
		[DefaultValue(false)]
		[Category("Behavior")]
		[Description("Indicates whether the indicator is currently in the busy state.")]
		public bool IsBusy
		{
			get { return isBusy; }
			set
			{
				isBusy = value;
				PerformLayout();
			}
		}

		/// <summary>
		/// Sets the error message to be displayed while the status indicator is
		/// in the error state.
		/// </summary>
		[DefaultValue("")]
		[Browsable(false)]
		public string DisplayErrorMessage
		{
			get { return errorLabel.Text; }
			set
			{
				errorLabel.Text = value;
				PerformLayout();
			}
		}

		/// <inheritdoc/>
		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);

			// Busy takes precedence over the error state. In the designer the busy parts are also
			// shown when there is no error text, so the control stays visible at design time.
			busyAnimation.Visible = busyLabel.Visible = IsBusy || (this.IsDesignerHosted() && string.IsNullOrEmpty(DisplayErrorMessage));
			errorIcon.Visible = errorLabel.Visible = detailsLinkLabel.Visible = !IsBusy && !string.IsNullOrEmpty(DisplayErrorMessage);

			// This centres the group of animation, a 4 px gap and the text, clamped to 0 when it
			// is too wide. For example, Width 300, animation 16 and text 100 give (300-16-4-100)/2
			// = 90, and the text starts at 110.
			var busyCenterX = Math.Max(0, (Width - busyAnimation.Width - 4 - TextRenderer.MeasureText(BusyMessage, busyLabel.Font).Width) / 2);
			var busyTextX = busyCenterX + busyAnimation.Width + 4;

			busyAnimation.Location = new Point(busyCenterX, 5);
			busyLabel.Location = new Point(busyTextX, 7);
			busyLabel.Width = Width - busyTextX;

			// The icon and error text are centred the same way, with no gap. The details link sits
			// under the error text at the same x.
			var errorIconCenterX = Math.Max(0, (Width - errorIcon.Width - TextRenderer.MeasureText(DisplayErrorMessage, errorLabel.Font).Width) / 2);
			var errorTextX = errorIconCenterX + errorIcon.Width;

			errorIcon.Location = new Point(errorIconCenterX, 2);

			errorLabel.Location = new Point(errorTextX, 0);
			errorLabel.Width = Width - errorTextX;

			detailsLinkLabel.Location = new Point(errorTextX, 12);
		}

		void OnTaskContinuesInBackground(object sender, EventArgs e)
		{
			IsBusy = true;
		}

		void OnTaskFinished(object sender, AsynchronousTaskFinishedEventArgs e)
		{
			IsBusy = false;

			// On failure the previous error text is kept, so the owner must set
			// DisplayErrorMessage and ErrorDetails itself. A success clears both.
			if (e.Success)
			{
				DisplayErrorMessage = string.Empty;
				ErrorDetails = string.Empty;
			}
		}

		void DetailsLinkLabelClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			using (var errorDialog = new DataAdapterErrorDialog(DisplayErrorMessage, ErrorDetails, true))
			{
				errorDialog.ShowDialog(this);
			}
		}

		/// <inheritdoc/>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		void InitializeComponent()
		{
			var resources = new ComponentResourceManager(typeof(AsynchronousTaskStatusIndicator));
			errorLabel = new Label();
			busyLabel = new Label();
			detailsLinkLabel = new LinkLabel();
			busyAnimation = new BusyAnimation();
			errorIcon = new PictureBox();
			((ISupportInitialize)errorIcon).BeginInit();
			SuspendLayout();
			// 
			// errorLabel
			// 
			errorLabel.AutoEllipsis = true;
			resources.ApplyResources(errorLabel, "errorLabel");
			errorLabel.Name = "errorLabel";
			// 
			// busyLabel
			// 
			busyLabel.AutoEllipsis = true;
			resources.ApplyResources(busyLabel, "busyLabel");
			busyLabel.Name = "busyLabel";
			// 
			// detailsLinkLabel
			// 
			resources.ApplyResources(detailsLinkLabel, "detailsLinkLabel");
			detailsLinkLabel.Name = "detailsLinkLabel";
			detailsLinkLabel.TabStop = true;
			detailsLinkLabel.LinkClicked += DetailsLinkLabelClicked;
			// 
			// busyAnimation
			// 
			busyAnimation.ForeColor = Color.FromArgb(153, 153, 153);
			resources.ApplyResources(busyAnimation, "busyAnimation");
			busyAnimation.Name = "busyAnimation";
			// 
			// errorIcon
			// 
			errorIcon.Image = Resources.Warning_16x16;
			resources.ApplyResources(errorIcon, "errorIcon");
			errorIcon.Name = "errorIcon";
			errorIcon.TabStop = false;
			// 
			// AsynchronousTaskStatusIndicator
			// 
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(errorIcon);
			Controls.Add(detailsLinkLabel);
			Controls.Add(busyLabel);
			Controls.Add(busyAnimation);
			Controls.Add(errorLabel);
			Name = "AsynchronousTaskStatusIndicator";
			((ISupportInitialize)errorIcon).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
