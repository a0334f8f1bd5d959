/*
 * Queues a blocking task and an empty task on a SingleThreadedTaskScheduler. It disposes the
 * scheduler while the first task runs and the second still waits, then releases the first. The
 * scheduler thread must then exit and raise ThreadExiting. The 10-second waits turn a hang into a
 * failed assert.
 */
using System.Threading;
using System.Threading.Tasks;
using Elteno.Dxp.Framework.Tasks;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// Stopping a single-threaded scheduler while tasks are still queued on it.
	/// </summary>
	public class SingleThreadedTaskSchedulerTests
	{
		[Fact]
		public void DisposingWithTasksStillQueuedEndsTheThreadAndRaisesThreadExiting()
		{
			using (var running = new ManualResetEventSlim())
			using (var release = new ManualResetEventSlim())
			using (var exited = new ManualResetEventSlim())
			{
				var scheduler = new SingleThreadedTaskScheduler("SingleThreadedTaskSchedulerTests");
				scheduler.ThreadExiting += (sender, args) => exited.Set();
				scheduler.Start();
				var factory = new TaskFactory(scheduler);
				factory.StartNew(() => { running.Set(); release.Wait(); });
				factory.StartNew(() => { });
				Assert.True(running.Wait(10000), "The first task did not start.");

				scheduler.Dispose();
				release.Set();

				Assert.True(exited.Wait(10000), "ThreadExiting was not raised.");
			}
		}
	}
}
