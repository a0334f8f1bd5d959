/*
 * Shows a prompt control in a fixed dialog and enables the OK button only while the control
 * reports valid input, tracked through its IsValidChanged event. On load the control may veto the
 * dialog, which then closes as cancelled. Any close without an OK result calls the control's
 * Cancel, and the event handler is removed on close.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Framework
{
	/// <summary>
	/// A dialog that shows a <see cref="PromptControl"/> above OK and Cancel buttons, titled
	/// with the control's Title.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class PromptForm : Form
	{
		private readonly PromptControl promptControl;
		private readonly Button okButton = new Button();
		private readonly Button cancelButton = new Button();

		/// <summary>
		/// Creates the dialog around the control.
		/// </summary>
		public PromptForm(PromptControl promptControl)
		{
			Robustness.ValidateArgumentNotNull("promptControl", promptControl);
			this.promptControl = promptControl;

			Text = promptControl.Title ?? string.Empty;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;

			okButton.Text = "OK";
			cancelButton.Text = "Cancel";
			cancelButton.DialogResult = DialogResult.Cancel;
			okButton.Click += OkButtonClick;
			AcceptButton = okButton;
			CancelButton = cancelButton;

			var buttons = new FlowLayoutPanel
			{
				Dock = DockStyle.Bottom,
				FlowDirection = FlowDirection.RightToLeft,
				AutoSize = true,
				Padding = new Padding(6)
			};
			// With right-to-left flow, Cancel is added first and sits at the far right, with OK to
			// its left.
			buttons.Controls.Add(cancelButton);
			buttons.Controls.Add(okButton);

			promptControl.Dock = DockStyle.Fill;
			Controls.Add(promptControl);
			Controls.Add(buttons);
			// For example, a 300x200 control and a 23-pixel button give a 300x241 client area.
			ClientSize = new Size(promptControl.Width, promptControl.Height + okButton.Height + 18);

			okButton.Enabled = promptControl.IsValid;
			promptControl.IsValidChanged += PromptControlIsValidChanged;
		}

		/// <inheritdoc />
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (promptControl.CancelLoad(this))
			{
				DialogResult = DialogResult.Cancel;
				// The close is posted so it runs after loading finishes. DialogResult is set first
				// so that OnFormClosed calls Cancel.
				BeginInvoke((Action)Close);
			}
		}

		/// <inheritdoc />
		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// This covers Escape, the Cancel button and the close box alike.
			if (DialogResult != DialogResult.OK)
			{
				promptControl.Cancel();
			}
			promptControl.IsValidChanged -= PromptControlIsValidChanged;
			base.OnFormClosed(e);
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			// If Ok() returns false, the dialog stays open and no result is set.
			if (promptControl.IsValid && promptControl.Ok())
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void PromptControlIsValidChanged(object sender, EventArgs e)
		{
			okButton.Enabled = promptControl.IsValid;
		}
	}
}
