/*
 * Holds the value and formatted text of one table column value request, starting from the defaults
 * passed in. Complete records the state, runs the optional callback at most once, and for a state
 * other than Unfinished wakes every thread blocked in Wait. Wait blocks on the shared monitor
 * until such a completion.
 */
using System;
using System.Collections.Concurrent;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	internal class TableColumnValueRequest
	{
		private readonly object lockObject;

		private DataValue resultValue;

		private string formattedValue;

		private RequestState state = RequestState.Unfinished;

		/// <summary>
		/// Set only under lockObject, by Complete with a state other than Unfinished.
		/// </summary>
		private bool isTrulyFinished;

		private Action<TableColumnValueRequest> asynchCallBack;

		[DoNotUseOutsideAssemblyAttribute]
		internal TableColumnValueRequest(DataValue defaultResultValue, string defaultFormattedValue, Action<TableColumnValueRequest> asynchCallBack)
		{
			this.asynchCallBack = asynchCallBack;
			resultValue = defaultResultValue;
			formattedValue = defaultFormattedValue;
			lockObject = new object();
		}

		public DataValue ResultValue
		{
			get
			{
				return resultValue;
			}
			[DoNotUseOutsideAssemblyAttribute]
			internal set
			{
				resultValue = value;
			}
		}

		public string FormattedValue
		{
			get
			{
				return formattedValue;
			}
			[DoNotUseOutsideAssemblyAttribute]
			internal set
			{
				formattedValue = value;
			}
		}

		internal RequestState State
		{
			get
			{
				return state;
			}
		}

		internal void Complete(RequestState state)
		{
			this.state = state;
			if (asynchCallBack != null)
			{
				asynchCallBack(this);
				// Cleared after the call so a later Complete does not run the callback again.
				asynchCallBack = null;
			}
			lock (lockObject)
			{
				// Completing with Unfinished still runs the callback but leaves waiters blocked; only a
				// final state releases Wait.
				if (state != RequestState.Unfinished)
				{
					isTrulyFinished = true;
					System.Threading.Monitor.PulseAll(lockObject);
				}
			}
		}

		internal void Wait()
		{
			lock (lockObject)
			{
				// Rechecking the flag means Wait returns at once if Complete already finished, and
				// ignores spurious wakeups.
				while (!isTrulyFinished)
				{
					System.Threading.Monitor.Wait(lockObject);
				}
			}
		}

	}
}
