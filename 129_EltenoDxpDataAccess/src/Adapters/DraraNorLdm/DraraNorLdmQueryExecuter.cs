/*
 * Runs a query synchronously: it subscribes to the result's end-of-snapshot and exception events,
 * starts the query and blocks the caller on this object's monitor until one of those events or a
 * cancellation sets done. Cancellation closes the query on a new thread and makes the wait end
 * with OperationCanceledException; an exception event is rethrown after the query is closed. Flags
 * change only under the lock, and whichever of snapshot end, exception or cancellation comes first
 * wins while later ones return without effect.
 */
using System;
using System.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using DraraNor.LiveView.API;

namespace Elteno.Dxp.Data.Access.Adapters.DraraNorLdm
{
	/// <summary>
	/// A utility class for executing a query on an LDM connection.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DraraNorLdmQueryExecuter
	{
		private IDraraNorLdmQuery liveQuery;
		private bool done;
		private LiveViewException exception;
		private bool cancelling;
		private bool cancelled;

		private DraraNorLdmQueryExecuter()
		{
			done = false;
			cancelling = false;
			cancelled = false;
			exception = null;
			liveQuery = null;
		}

		/// <summary>
		/// Executes a query.
		/// </summary>
		public static void ExecuteQuery(IDraraNorLdmConnection connection, EventBasedQueryResult result, QueryConfig queryConfig, CancellationToken cancellationToken)
		{
			DraraNorLdmQueryExecuter execute = new DraraNorLdmQueryExecuter();
			execute.Execute(connection, result, queryConfig, cancellationToken);
		}

		private void Execute(IDraraNorLdmConnection connection, EventBasedQueryResult result, QueryConfig queryConfig, CancellationToken cancellationToken)
		{
			result.EndSnapshotEvent += OnEndSnapshotEvent;
			result.QueryExceptionEvent += OnQueryExceptionEvent;

			try
			{
				liveQuery = connection.ExecuteQuery(queryConfig, result, _ => { });
				// Registered after the query starts so liveQuery is set when the cancellation
				// thread closes it; an already cancelled token runs the callback at once during
				// Register.
				using (CancellationTokenRegistration _ = cancellationToken.Register(OnCancellationRequested))
				{
					lock (this)
					{
						// Monitor.Wait releases the lock while blocked; the loop re-checks done
						// after each wake-up.
						while (!done)
						{
							Monitor.Wait(this);
						}
						if (cancelled)
						{
							// On cancellation the query was already closed by the cancellation
							// thread, so this throw skips the Close below.
							throw new OperationCanceledException();
						}
					}
				}
			}
			finally
			{
				result.EndSnapshotEvent -= OnEndSnapshotEvent;
				result.QueryExceptionEvent -= OnQueryExceptionEvent;
			}
			// Reached after snapshot end or an exception event; the handlers are detached first so
			// no further events update this object.
			liveQuery.Close(true);
			if (exception != null)
			{
				throw exception;
			}
		}

		private void OnEndSnapshotEvent(object sender, EndSnapshotEventArgs eventArgs)
		{
			lock (this)
			{
				if (cancelling || done)
				{
					return;
				}
				done = true;
				Monitor.PulseAll(this);
			}
		}

		private void OnQueryExceptionEvent(object sender, QueryExceptionEventArgs eventArgs)
		{
			lock (this)
			{
				if (cancelling || done)
				{
					return;
				}
				exception = eventArgs.Exception;
				done = true;
				Monitor.PulseAll(this);
			}
		}

		private void OnCancellationRequested()
		{
			lock (this)
			{
				if (done || cancelling)
				{
					return;
				}
				cancelling = true;
			}
			// Closing on a separate thread keeps Close(true) out of the thread that triggered
			// cancellation, since token callbacks run on that thread.
			var thread = new Thread(CancellationRequestThreadStart);
			thread.Start();
		}

		private void CancellationRequestThreadStart()
		{
			liveQuery.Close(true);

			lock (this)
			{
				cancelled = true;
				done = true;
				Monitor.PulseAll(this);
			}
		}
	}
}
