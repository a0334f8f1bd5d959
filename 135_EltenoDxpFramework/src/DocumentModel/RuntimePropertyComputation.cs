using System;

namespace Elteno.Dxp.Framework.DocumentModel {
	internal static class RuntimePropertyComputation {
		private class RuntimePropertyComputationNotAllowedException : ApplicationException {
		}

		[ThreadStatic]
		private static bool doNotComputeRuntimeProperties;
		/// <summary>
		/// Runs func with computation blocked on this thread and returns defaultValue if it tried
		/// to compute a runtime property.
		/// </summary>
		public static T DoNotCompute<T>(this Func<T> func, T defaultValue) {
			var oldValue = doNotComputeRuntimeProperties;
			try {
				doNotComputeRuntimeProperties = true;
				return func();
			} catch (RuntimePropertyComputationNotAllowedException) {
				// We want to return the default value when we end up trying to compute a runtime property
				// during an aspect computation that computes a property on a not committed control.
				// Hence we catch the exception and return the desired default value
				return defaultValue;
			} finally {
				// Restores the earlier flag rather than clearing it, so nested DoNotCompute calls
				// keep the outer block in force.
				doNotComputeRuntimeProperties = oldValue;
			}
		}

		/// <summary>
		/// Throws while a DoNotCompute call is active on the current thread; DoNotCompute catches
		/// it.
		/// </summary>
		public static void ValidateComputationAllowed() {
			if (doNotComputeRuntimeProperties) {
				throw new RuntimePropertyComputationNotAllowedException();
			}
		}
	}
}
