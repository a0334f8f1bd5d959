using System;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace Elteno.Dxp.Data.Access {

	using log4net;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Internal helper for sanely using cancellation tokens.
	/// </summary>
	///
	[DataAccessApi]
	public static class CancellationHelper {

		private static readonly ILog Log = LogManager.GetLogger(typeof(CancellationHelper));

		/// <summary>
		/// Invokes the specified function in a new task, and semi-gracefully cancels on any exception
		/// in the function and on OperationCanceledException, and returns the result.
		/// </summary>
		/// <typeparam name="T">The type of object that is returned.</typeparam>
		/// <param name="token">Cancellation token.</param>
		/// <param name="function">Function to call.</param>
		/// <returns>The result of the task.</returns>
		public static T Execute<T>(CancellationToken token, Func<T> function) {
			Robustness.ValidateArgumentNotNull(nameof(token), token);
			Robustness.ValidateArgumentNotNull(nameof(function), function);
			// Holds the default value of T if the action never assigns it, for example after a
			// cancellation.
			T result = default;

			// in LRBS, we might execute a task on a new thread, but we want to propagate the calling user/thread user
			//
			Execute(token, () => { result = function.Invoke(); });

			return result;
		}

		/// <summary>
		/// Invokes the specified action in a new task, and semi-gracefully cancels on any exception
		/// in the action and on OperationCanceledException.
		///
		/// Re-throws if exception was not cancellation.
		/// </summary>
		/// <param name="token">Cancellation token.</param>
		/// <param name="action">Action to call.</param>
		/// <exception cref="OperationCanceledException">If token was canceled during operation.</exception>
		/// <exception cref="Exception">Any exception thrown by <paramref name="action"/>.</exception>
		public static void Execute(CancellationToken token, Action action) {
			Robustness.ValidateArgumentNotNull(nameof(token), token);
			Robustness.ValidateArgumentNotNull(nameof(action), action);

			// The identity is captured on the calling thread, because the pool thread that runs
			// the task would otherwise lack the caller's identity.
			WindowsIdentity windowsIdentity = WindowsIdentityHandler.GetCurrent(true);
			Task simpleTask = Task.Run(() =>
			{
				WindowsIdentityHandler.Impersonate(windowsIdentity, action);
			}, token);

			try {
				// Wait(token) throws OperationCanceledException when the token is cancelled, even
				// while the task is still running.
				simpleTask.Wait(token);
			} catch (AggregateException e) {
				Log.Debug(e.ToString());
				// Rethrows the first inner exception so callers see the action's own exception
				// instead of the AggregateException wrapper.
				throw e.InnerException;
			} finally {
				// A task may only be disposed once it has finished. After a cancelled wait it can
				// still be running and using the identity, so neither is disposed in that case.
				if (simpleTask.Status == TaskStatus.Canceled || simpleTask.Status == TaskStatus.Faulted || simpleTask.Status == TaskStatus.RanToCompletion) {
					simpleTask.Dispose();
					windowsIdentity?.Dispose();
				}
			}
		}
	}
}
