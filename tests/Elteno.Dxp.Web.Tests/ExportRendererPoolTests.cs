using System;
using System.IO;
using System.Threading;
using Elteno.Dxp.Web.Export;
using Xunit;

namespace Elteno.Dxp.Web.Tests
{
	/// <summary>
	/// The pool of export renderers (Export/ResourcePool) that the rendering engine's worker threads
	/// take their renderer from.
	/// </summary>
	public class ExportRendererPoolTests
	{
		[Fact]
		public void DisposingThePoolReleasesAThreadWaitingForAResource()
		{
			var pool = new ResourcePool<MemoryStream>(() => new MemoryStream(), 1);
			IDisposable held = pool.Acquire(out MemoryStream first);
			IDisposable waited = null;
			MemoryStream second = null;
			var waiter = new Thread(() => waited = pool.Acquire(out second)) { IsBackground = true };
			waiter.Start();
			// The only resource is taken, so the waiter blocks until one comes back.
			for (int i = 0; i < 500 && (waiter.ThreadState & ThreadState.WaitSleepJoin) == 0; i++)
			{
				Thread.Sleep(10);
			}

			pool.Dispose();

			Assert.True(waiter.Join(5000), "The waiting thread was not released by Dispose.");
			Assert.Null(waited);
			Assert.Null(second);
			held.Dispose();
			Assert.False(first.CanRead);
		}
	}
}
