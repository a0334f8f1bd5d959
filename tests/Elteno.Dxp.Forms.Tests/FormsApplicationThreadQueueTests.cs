using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Forms.Application;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The user interface's application thread hands calls from other threads to the UI thread's
	/// message loop, one posted call at a time.
	/// </summary>
	public class FormsApplicationThreadQueueTests
	{
		/// <summary>A UI thread's message loop that runs what was posted when the test says so.</summary>
		private sealed class MessageLoop : SynchronizationContext
		{
			private readonly Queue<Action> posted = new Queue<Action>();

			public override void Post(SendOrPostCallback d, object state)
			{
				lock (posted)
				{
					posted.Enqueue(() => d(state));
				}
			}

			public bool HasPosted
			{
				get { lock (posted) { return posted.Count > 0; } }
			}

			public void RunPosted()
			{
				while (true)
				{
					Action next;
					lock (posted)
					{
						if (posted.Count == 0)
						{
							return;
						}
						next = posted.Dequeue();
					}
					next();
				}
			}
		}

		/// <summary>The application thread as the program makes it on its UI thread, for a signed-in user.</summary>
		private static FormsApplicationThread Create(MessageLoop loop)
		{
			typeof(AnalysisHost).GetMethod("SignInOfflineUser", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
			SynchronizationContext previous = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(loop);
			try
			{
				return new FormsApplicationThread();
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(previous);
			}
		}

		[Fact]
		public void CallsQueuedAfterTheQueueWasDrainedStillRun()
		{
			var loop = new MessageLoop();
			FormsApplicationThread thread = Create(loop);
			int runs = 0;

			// The application thread drains the queue itself before the posted call comes round.
			thread.InvokeAsynchronously(() => runs++);
			thread.AcquireApplicationThread();
			try
			{
				thread.DrainInvocationQueue();
			}
			finally
			{
				thread.ReleaseApplicationThread();
			}
			loop.RunPosted();

			thread.InvokeAsynchronously(() => runs++);
			loop.RunPosted();

			Assert.Equal(2, runs);
		}

		[Fact]
		public void AnotherThreadCanInvokeBeforeTheProgressServiceExists()
		{
			var loop = new MessageLoop();
			FormsApplicationThread thread = Create(loop);
			int runs = 0;
			Exception error = null;

			var worker = new Thread(() =>
			{
				try
				{
					thread.Invoke(() => runs++);
				}
				catch (Exception e)
				{
					error = e;
				}
			});
			worker.Start();
			for (int i = 0; i < 500 && !loop.HasPosted && worker.IsAlive; i++)
			{
				Thread.Sleep(10);
			}
			loop.RunPosted();

			Assert.True(worker.Join(5000));
			Assert.Null(error);
			Assert.Equal(1, runs);
		}
	}
}
