using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.WebView;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Framework;

namespace Elteno.Dxp.Forms.Application
{
	/// <summary>
	/// The progress dialog of a long operation: shows the progress of a
	/// <see cref="MonitorableProgress"/> in a browser control that the progress service owns and
	/// hands to every dialog, updates it while the operation runs, and lets the user cancel.
	/// Written from its callers, without a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class MonitorableProgressDialog : DelayedForm
	{
		/// <summary>
		/// The browser control that shows a <see cref="MonitorableProgressWebView"/>.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal sealed class BrowserControl : WebViewControl<MonitorableProgressWebView>
		{
			/// <param name="view">The web view that renders the progress.</param>
			public BrowserControl(MonitorableProgressWebView view)
				: base(view)
			{
			}
		}

		private readonly MonitorableProgress progress;
		private readonly PreferenceManager preferenceManager;
		private readonly BrowserControl browserControl;
		private readonly Timer updateTimer;
		private bool closeDialogWhenFinished = true;
		private bool showDetails;
		private bool finished;
		private bool userCancelling;

		/// <param name="progress">The progress of the operation to show.</param>
		/// <param name="preferenceManager">The preferences of the user.</param>
		/// <param name="browserControl">The browser control to show the progress in; it is not
		/// disposed with the dialog.</param>
		public MonitorableProgressDialog(MonitorableProgress progress, PreferenceManager preferenceManager, BrowserControl browserControl)
		{
			this.progress = progress;
			this.preferenceManager = preferenceManager;
			this.browserControl = browserControl;

			Text = progress.Title;
			ClientSize = new Size(480, 200);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Controls.Add(browserControl);

			browserControl.View.SetProgress(
				progress,
				CloseOrCancel,
				closeDialogWhenFinished,
				showDetails,
				value => closeDialogWhenFinished = value,
				value => showDetails = value);

			updateTimer = new Timer { Interval = 250 };
			updateTimer.Tick += (sender, args) => browserControl.View.Update(userCancelling);
			updateTimer.Start();
		}

		/// <summary>
		/// Called on the dialog's thread when the operation has ended: shows the final state and
		/// closes the dialog when the user chose to close it when finished.
		/// </summary>
		public void OperationFinished()
		{
			finished = true;
			updateTimer.Stop();
			StopTimer();
			browserControl.View.Update(userCancelling);
			SetCompleted();
			if (closeDialogWhenFinished && !IsDisposed)
			{
				Close();
			}
		}

		/// <summary>
		/// The close or cancel button of the page: cancels a running operation, closes a finished one.
		/// </summary>
		private void CloseOrCancel()
		{
			if (finished)
			{
				Close();
				return;
			}

			userCancelling = true;
			progress.Cancel();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// The window's close box cancels the operation and keeps the dialog until it ends.
			if (!finished && e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				CloseOrCancel();
			}
			base.OnFormClosing(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				updateTimer.Dispose();
				// The browser control belongs to the progress service, which shows it in the next
				// dialog.
				Controls.Remove(browserControl);
				browserControl.View.EmptyContent();
			}
			base.Dispose(disposing);
		}
	}
}
