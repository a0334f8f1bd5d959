using System;
using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms
{
	/// <summary>
	/// The synchronization context of the user interface thread. While the thread waits (for a
	/// lock or a handle) <see cref="IsWaiting"/> is true, so controls skip painting the document
	/// model rather than paint from a model the application thread is changing. Dispose puts the
	/// context that was current before <see cref="Install"/> back.
	/// </summary>
	[DoNotUseOutsideAssembly]
	public sealed class NoWMPaintSynchronizationContext : SynchronizationContext, IDisposable
	{
		[ThreadStatic]
		private static int waitDepth;

		private readonly SynchronizationContext previous;

		/// <summary>Posts and sends through the Windows Forms message loop of this thread.</summary>
		private readonly WindowsFormsSynchronizationContext messageLoop = new WindowsFormsSynchronizationContext();

		private NoWMPaintSynchronizationContext(SynchronizationContext previous)
		{
			this.previous = previous;
			// Without this the runtime never routes waits through Wait below.
			SetWaitNotificationRequired();
		}

		/// <summary>
		/// True while the current thread is inside a wait of this context.
		/// </summary>
		public static bool IsWaiting
		{
			get { return waitDepth > 0; }
		}

		/// <summary>
		/// Makes a new context current on this thread and returns it; disposing it restores the
		/// previous context.
		/// </summary>
		public static NoWMPaintSynchronizationContext Install()
		{
			var context = new NoWMPaintSynchronizationContext(SynchronizationContext.Current);
			SynchronizationContext.SetSynchronizationContext(context);
			return context;
		}

		public override int Wait(IntPtr[] waitHandles, bool waitAll, int millisecondsTimeout)
		{
			waitDepth++;
			try
			{
				return base.Wait(waitHandles, waitAll, millisecondsTimeout);
			}
			finally
			{
				waitDepth--;
			}
		}

		public override SynchronizationContext CreateCopy()
		{
			return this;
		}

		public override void Post(SendOrPostCallback d, object state)
		{
			messageLoop.Post(d, state);
		}

		public override void Send(SendOrPostCallback d, object state)
		{
			messageLoop.Send(d, state);
		}

		public void Dispose()
		{
			if (SynchronizationContext.Current == this)
			{
				SynchronizationContext.SetSynchronizationContext(previous);
			}
			messageLoop.Dispose();
		}
	}
}
