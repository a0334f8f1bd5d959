using System;
using System.Threading;

namespace Elteno.Dxp.Web.Typed
{
	internal sealed partial class TypedWebViewHandler
	{
		/// <summary>
		/// A class for tracking the operation and whether it's still running or has run at some point in time (if the operation comes from a managed operation with a generation).
		/// </summary>
		sealed class Operation : IDisposable
		{
			/// <summary>
			/// Cancel and Dispose share a lock, so the token source is never cancelled after it has
			/// been disposed.
			/// </summary>
			private readonly Action onDisposed;
			private bool disposed;

			readonly CancellationTokenSource cts = new CancellationTokenSource();

			/// <summary>
			/// Creates a new operation. The given callback will be invoked when the operation has completed (including cancelled).
			/// Thread safety: <seealso cref="Cancel"/>
			/// </summary>
			public Operation(Action onDisposed)
			{
				this.onDisposed = onDisposed;
			}

			public CancellationToken CancellationToken => cts.Token;

			public void Cancel()
			{
				lock (this)
				{
					if (!disposed)
					{
						cts.Cancel();
					}
				}
			}

			public void Dispose()
			{
				lock (this)
				{
					cts.Dispose();
					disposed = true;
				}

				// Runs outside the lock so the callback can take the manager's lock without
				// holding this one.
				onDisposed.Invoke();
			}
		}
	}
}
