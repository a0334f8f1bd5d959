using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// An <see cref="ApplicationThreadSession"/> object holds an application thread until it is disposed.
	/// </summary>
	[FriendVisible( true )]
	internal class ApplicationThreadSession : IDisposable
	{
		private readonly ApplicationThread applicationThread;
		private readonly IDisposable applicationThreadSettingsRestoreContext;

		/// <summary>
		/// Takes over both objects; Dispose releases them, and the thread is not released until
		/// Dispose runs.
		/// </summary>
		public ApplicationThreadSession( ApplicationThread applicationThread, IDisposable applicationThreadSettingsRestoreContext )
		{
			this.applicationThread = applicationThread;
			this.applicationThreadSettingsRestoreContext = applicationThreadSettingsRestoreContext;
		}

		/// <summary>
		/// Releases the application thread and restores the settings in the <see cref="ApplicationThread"/>-object.
		/// </summary>
		public void Dispose()
		{
			// Settings are restored before the thread is released, so the next holder of the
			// thread does not see settings left from this session.
			this.applicationThreadSettingsRestoreContext.Dispose();
			this.applicationThread.ReleaseApplicationThread();
		}
	}
}
