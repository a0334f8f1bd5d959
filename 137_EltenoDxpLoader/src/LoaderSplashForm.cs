using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Loader
{
	/// <summary>
	/// The loader's splash screen: the start-up picture with a progress message and the server
	/// being logged in to. It runs its own message loop on a thread of its own, so the loader can
	/// work while it shows; it also hosts the login controls and dialogs of the start.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class LoaderSplashForm : SplashForm
	{
		private readonly Label progressLabel;
		private readonly Label serverLabel;
		private readonly Panel controlPanel;
		private readonly ManualResetEvent shown = new ManualResetEvent(false);
		private IntPtr handle;

		public LoaderSplashForm()
		{
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = true;
			BackColor = Color.White;
			BackgroundImage = Properties.Resources.LoginScreen_336x432;
			BackgroundImageLayout = ImageLayout.Stretch;
			ClientSize = new Size(336, 432);

			controlPanel = new Panel { Dock = DockStyle.Fill, BackColor = Color.Transparent };
			serverLabel = new Label { Dock = DockStyle.Bottom, Height = 20, BackColor = Color.Transparent };
			progressLabel = new Label { Dock = DockStyle.Bottom, Height = 20, BackColor = Color.Transparent };
			Controls.Add(controlPanel);
			Controls.Add(serverLabel);
			Controls.Add(progressLabel);
		}

		/// <summary>
		/// The native handle of the splash window, or IntPtr.Zero before it is shown.
		/// </summary>
		public IntPtr SafeWindowHandle => handle;

		/// <summary>
		/// Starts the splash's message loop on its own thread and returns once the window shows.
		/// </summary>
		public void ShowSplash()
		{
			Thread thread = new Thread(() =>
			{
				Shown += delegate { shown.Set(); };
				HandleCreated += delegate { handle = Handle; };
				Application.Run(this);
			});
			thread.Name = "Splash";
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			shown.WaitOne();
		}

		/// <summary>
		/// Closes the splash; closing ends its message loop, which disposes the form.
		/// </summary>
		public void CloseSplash()
		{
			PerformWithInvoke(Close);
		}

		public void SetProgressMessage(string message)
		{
			PerformWithInvoke(() => progressLabel.Text = message);
		}

		public void SetServerMessage(string server)
		{
			PerformWithInvoke(() => serverLabel.Text = server);
		}

		/// <summary>
		/// Shows that the client runs without a server: no server line.
		/// </summary>
		public void SetServerless()
		{
			PerformWithInvoke(() => serverLabel.Text = string.Empty);
		}

		/// <summary>
		/// Shows the control (for example the login controls) in the splash in place of the
		/// previous one.
		/// </summary>
		public void SetControl(UserControl control)
		{
			PerformWithInvoke(() =>
			{
				controlPanel.Controls.Clear();
				if (control != null)
				{
					control.Dock = DockStyle.Fill;
					controlPanel.Controls.Add(control);
				}
			});
		}

		public void SetAcceptButton(Button button)
		{
			PerformWithInvoke(() => AcceptButton = button);
		}

		public void SetCancelButton(Button button)
		{
			PerformWithInvoke(() => CancelButton = button);
		}

		/// <summary>
		/// Shows the dialog modally, owned by the splash, on the splash's thread.
		/// </summary>
		public void ShowModalDialog(Form dialog)
		{
			PerformWithInvoke(() => dialog.ShowDialog(this));
		}
	}
}
