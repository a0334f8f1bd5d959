using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.Framework.Login;

namespace Elteno.Dxp.Forms.SharedComponents
{
	/// <summary>
	/// The start-up splash as the loader and the main program use it: shows progress and the
	/// server, hosts the login controls and dialogs, and closes when the main window is up.
	/// </summary>
	internal interface ISplash : ISafeWindowHandle
	{
		void SetProgressMessage(string message);

		void SetServerMessage(string server);

		void SetServerless();

		void ShowSplash();

		/// <summary>
		/// Closes the splash; the semaphore is released once the splash window is gone.
		/// </summary>
		void CloseSplash(Semaphore waitingForSplashToClose);

		Form GetForm();

		/// <summary>
		/// Shows the dialog modally, owned by the splash, on the splash's own thread.
		/// </summary>
		void ShowModalDialog(Form dialog);
	}
}
