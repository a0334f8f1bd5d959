/*
 * Adapts a LoaderSplashForm to ISplash by forwarding each call to the wrapped form. It changes
 * behaviour in only two places: progress messages get a trailing ellipsis, and closing signals a
 * semaphore once the form is disposed.
 */
using Elteno.Dxp.Forms.SharedComponents;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Internal;
using System;
using System.Threading;
using System.Windows.Forms;


namespace Elteno.Dxp.Loader

{
	/// <summary>
	/// Encapsulates the basic <see cref="LoaderSplashForm"/> functionality required by the <see cref="Elteno.Dxp.Loader"/> classes and
	/// adapts it to <see cref="ISplash"/>, for use with <see cref="Elteno.Dxp.Framework.Login"/>
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SplashWrapper : ISplash
	{
        private readonly LoaderSplashForm form;

        public IntPtr SafeWindowHandle => form.SafeWindowHandle;

        public IntPtr Handle => SafeWindowHandle;

        public SplashWrapper(LoaderSplashForm form)
		{
			this.form = form;
		}

		public void SetControl(UserControl control)
		{
			form.SetControl(control);
		}
		public void SetProgressMessage(string message)
		{
			// The ellipsis is added only when neither "..." nor "…" already ends the text, so
			// "Connecting" becomes "Connecting..." and "Loading…" is passed unchanged.
			if (message.EndsWith("...") || message.EndsWith("…"))
				form.SetProgressMessage(message);
			else
				form.SetProgressMessage(message + "...");
		}

		public void SetServerMessage(string server)
		{
			form.SetServerMessage(server);
		}

		public void SetServerless()
		{
			form.SetServerless();
		}

		public void ShowSplash()
		{
			form.ShowSplash();
		}

		public void CloseSplash(Semaphore waitingForSplashToClose)
		{
			// The handler is attached before CloseSplash so that the caller blocked on the
			// semaphore is released once the form is disposed.
			form.Disposed += delegate { waitingForSplashToClose.Release(); };
			form.CloseSplash();
		}

		public void SetAcceptButton(Button button)
		{
			form.SetAcceptButton(button);
		}

		public void SetCancelButton(Button button)
		{
			form.SetCancelButton(button);
		}

		public void ShowModalDialog(Form dialog)
		{
			form.ShowModalDialog(dialog);
		}

        public Form GetForm()
        {
            return form;
        }
    }
}
