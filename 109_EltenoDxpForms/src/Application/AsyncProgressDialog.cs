using System;
using System.Windows.Forms;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application
{
	/// <summary>
	/// Shows the operations running in the background, one row each with its title and
	/// description, and cancels the selected ones. The list follows the progress service as
	/// operations start and end. Written from its callers, without a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class AsyncProgressDialog : Form
	{
		private readonly ProgressService progressService;
		private readonly ListView progressListView;
		private readonly Button cancelOperationButton;

		public AsyncProgressDialog(ProgressService progressService)
		{
			this.progressService = progressService;

			Text = "Background Operations";
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			ClientSize = new System.Drawing.Size(400, 220);

			progressListView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
			progressListView.Columns.Add("Operation", 160);
			progressListView.Columns.Add("Status", 220);
			progressListView.SelectedIndexChanged += (sender, e) => UpdateButtons();

			cancelOperationButton = new Button { Text = "Cancel Operation", AutoSize = true };
			cancelOperationButton.Click += CancelOperationButtonClick;
			var closeButton = new Button { Text = "Close" };
			closeButton.Click += (sender, e) => Close();
			var buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
			buttonPanel.Controls.Add(closeButton);
			buttonPanel.Controls.Add(cancelOperationButton);

			Controls.Add(progressListView);
			Controls.Add(buttonPanel);

			progressService.AsynchronousProgressesChanged += ProgressServiceAsynchronousProgressesChanged;
			FillList();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				progressService.AsynchronousProgressesChanged -= ProgressServiceAsynchronousProgressesChanged;
			}
			base.Dispose(disposing);
		}

		private void ProgressServiceAsynchronousProgressesChanged(object sender, EventArgs e)
		{
			// The service raises the event on its own thread; the list is refilled on the UI thread.
			if (IsHandleCreated && !IsDisposed)
			{
				BeginInvoke(new Action(FillList));
			}
		}

		private void FillList()
		{
			progressListView.Items.Clear();
			foreach (ProgressHandle handle in progressService.BackgroundProgresses)
			{
				progressListView.Items.Add(new ListViewItem(new[] { handle.Title, handle.Description }) { Tag = handle });
			}
			UpdateButtons();
		}

		private void UpdateButtons()
		{
			cancelOperationButton.Enabled = progressListView.SelectedItems.Count > 0;
		}

		private void CancelOperationButtonClick(object sender, EventArgs e)
		{
			foreach (ListViewItem item in progressListView.SelectedItems)
			{
				((ProgressHandle)item.Tag).Cancel();
			}
		}
	}
}
