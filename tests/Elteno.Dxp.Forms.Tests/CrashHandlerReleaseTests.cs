using System;
using System.Threading;
using Elteno.Dxp.Forms.Application.CrashDump;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The crash handler when the service provider holds no application thread service.
	/// </summary>
	public class CrashHandlerReleaseTests
	{
		private sealed class EmptyServiceProvider : IServiceProvider
		{
			public object GetService(Type serviceType)
			{
				return null;
			}
		}

		/// <summary>
		/// A second crash reported after one that found no application thread returns instead of
		/// waiting forever.
		/// </summary>
		[Fact]
		public void NoApplicationThread_LaterCrashReturns()
		{
			var handler = new CrashHandler();
			var provider = new EmptyServiceProvider();
			handler.HandleCrash(provider, new InvalidOperationException("first"));

			var second = new Thread(() => handler.HandleCrash(provider, new InvalidOperationException("second"))) { IsBackground = true };
			second.Start();

			Assert.True(second.Join(TimeSpan.FromSeconds(10)));
		}
	}
}
