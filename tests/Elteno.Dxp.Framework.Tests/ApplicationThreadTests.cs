using System;
using System.Reflection;
using System.Threading;
using Elteno.Dxp.Framework.ApplicationModel;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// The application thread as the progress service hands it between the user interface thread and
	/// its worker: one thread holds it at a time.
	/// </summary>
	public class ApplicationThreadTests
	{
		[Fact]
		public void ASecondThreadCannotTakeTheApplicationThreadWhileItIsHeld()
		{
			typeof(DocumentModelTests).GetMethod("SignInOfflineUser", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
			var applicationThread = new HeadlessApplicationThread();
			applicationThread.AcquireApplicationThread();
			try
			{
				Exception refused = null;
				var worker = new Thread(() =>
				{
					try
					{
						applicationThread.AcquireApplicationThread();
						applicationThread.ReleaseApplicationThread();
					}
					catch (InvalidOperationException e)
					{
						refused = e;
					}
				});
				worker.Start();
				worker.Join();

				Assert.NotNull(refused);
			}
			finally
			{
				// The first holder still holds it, and gives it back.
				applicationThread.ReleaseApplicationThread();
			}
		}
	}
}
