using System;
using System.Windows.Forms;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Loader
{
	/// <summary>
	/// This is a custom splash form base class for anything that wants to display
	/// the Elteno splash screen during startup.  It provides a drop-shadow
	/// and a way to run work on the thread that owns the form.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SplashForm : Form
	{
		#region Constructors and Destructors

		/// <summary>
		/// Hide the default constructor - this guy is pure abstract in nature.
		/// </summary>
		protected SplashForm()
		{
		}

		#endregion Constructors and Destructors

		#region Delegates and Events

		protected delegate void InvokeDelegate();

		#endregion Delegates and Events

		/// <summary>
		/// Ensures that the specified operation takes place within the context
		/// of the owner thread.
		/// </summary>
		/// <param name="task">The task to send to the owning thread.</param>
		protected void PerformWithInvoke(InvokeDelegate task)
		{
			if (InvokeRequired)
			{
				// Invoke blocks the calling thread until the owner thread has run the task, so it
				// must not be called while that thread waits on the caller.
				Invoke(task);
				return;
			}

			// Already on the owner thread, so the task runs at once and in order.
			task();
		}

		/// <summary>
		/// Since we do our own work to allow drop-shadows around our splash screen,
		/// we must overload and use the appropriate create parameters.
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				// Read when the window handle is created, so the drop-shadow style takes effect
				// only at handle creation.
				CreateParams cp = base.CreateParams;
				const int cs_DROPSHADOW = 0x00020000; // = 131,072
				OperatingSystem osInfo = Environment.OSVersion;
				// Version 5.1 or later on the NT platform; older systems get no drop-shadow style.
				bool isWin2KorLater = (osInfo.Platform == PlatformID.Win32NT) && (osInfo.Version.CompareTo(new Version(5, 1, 0, 0)) >= 0);

				if (isWin2KorLater)
					cp.ClassStyle |= cs_DROPSHADOW;

				return cp;
			}
		}
	}
}
