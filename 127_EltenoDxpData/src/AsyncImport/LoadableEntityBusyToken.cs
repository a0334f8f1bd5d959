/*
 * Lets a loading thread pause while an entity is busy and continue once another thread decides
 * what happens next. A loader calls Wait with a limitation reason. Wait records the reason, then
 * calls onWait outside the lock. If onWait returns true, the loader blocks until Resume or Cancel
 * resets the reason to None and pulses the lock. Once Cancel has run, later Wait calls return at
 * once.
 */
using System;
using System.Threading;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.AsyncImport {
	#region Internal stuff

	/// <summary>
	/// Internal class used for synchronizing the loading of an entity
	/// </summary>
#pragma warning disable S2299
	[DoNotUseOutsideAssembly]
	internal sealed class LoadableEntityBusyToken {
		/// <summary>
		/// Gets the token and the reason. Returning false stops Wait from blocking and clears
		/// TryAgainOnBusy.
		/// </summary>
		readonly Func<LoadableEntityBusyToken, LoadableEntityLimitationReason, bool> onWait;
		readonly Action onResume;
		readonly object threadLock;

		/// <summary>
		/// Starts as true. Resume overwrites it with its argument, and Wait sets it to false when
		/// onWait declines.
		/// </summary>
		bool tryAgainOnBusy;
		LoadableEntityLimitationReason reason;
		bool canceled;
		
		public LoadableEntityBusyToken(Func<LoadableEntityBusyToken, LoadableEntityLimitationReason, bool> onWait, Action onResume) {
			this.onWait = onWait;
			this.onResume = onResume;
			
			tryAgainOnBusy = true;
			threadLock = new object();
			reason = LoadableEntityLimitationReason.None;
			canceled = false;
		}

		public bool TryAgainOnBusy {
			get {
				lock (threadLock) {
					return tryAgainOnBusy;
				}
			}
		}
		
		public LoadableEntityLimitationReason Reason {
			get {
				lock (threadLock) {
					return reason;
				}
			}
		}
		
		public bool IsCanceled {
			get {
				lock (threadLock) {
					return canceled;
				}
			}
		}
		
		public void Wait(LoadableEntityLimitationReason reason) {
			lock (threadLock) {
				if (canceled)
					return;
				this.reason = reason;
			}
			
			// This needs to be outside the lock to avoid deadlocks.
			if (!onWait(this, reason)) {
				lock (threadLock) {
					tryAgainOnBusy = false;
				}
				return;
			}
			
			// In case the user automatically resumed or canceled synchronously we want to skip the wait
			lock (threadLock) {
				// Resume and Cancel both reset the reason to None before pulsing. If either
				// already ran during onWait, its pulse has passed, so waiting here would block
				// with no pulse to wake it.
				if (this.reason != LoadableEntityLimitationReason.None) {
					Monitor.Wait(threadLock);
				}
			}
		}
		
		public void Resume(bool tryAgainOnBusy) {
			// Runs before the lock is taken, so onResume finishes before any blocked Wait is
			// woken.
			onResume();

			lock (threadLock) {
				reason = LoadableEntityLimitationReason.None;
				this.tryAgainOnBusy = tryAgainOnBusy;
				Monitor.PulseAll(threadLock);
			}
		}
		
		public void Cancel() {
			lock (threadLock) {
				reason = LoadableEntityLimitationReason.None;
				canceled = true;
				// Wakes every thread blocked in Wait. From now on, new Wait calls return at their
				// first check.
				Monitor.PulseAll(threadLock);
			}
		}
	}
#pragma warning restore S2299
	#endregion
}
