/*
 * Runs code under a Windows identity and reads the current Windows account name. The platform
 * flags are fixed values.
 */
using System;
using System.Security.Principal;

using log4net;

namespace Elteno.Dxp.Data.Adapters.Internals.Common {
	internal static class DotNetRuntime {

		private static readonly ILog Logger = LogManager.GetLogger(typeof(DotNetRuntime));


		public static bool IsWindows { get; } = true;
		public static bool IsLinux { get; } = false;

		public static void Impersonate(WindowsIdentity identity, Action action) {
			Robustness.ValidateArgumentNotNull("action", action);

			// With a null identity the using resource is null, so the action runs as the current
			// account.
			using (identity != null ? identity.Impersonate() : null) {
				action();
			}
		}

		public static string GetCurrentWindowsIdentityName(bool? ifImpersonating = null) {
			if (!IsWindows) {
				throw new PlatformNotSupportedException("Windows identity is only supported on Windows.");
			}

			// GetCurrent(true) returns null when the thread is not impersonating, and that case
			// yields an empty string.
			if (ifImpersonating.HasValue) {
				using (WindowsIdentity identity = WindowsIdentity.GetCurrent(ifImpersonating.Value)) {
					return identity?.Name ?? string.Empty;
				}
			}

			using (WindowsIdentity identity = WindowsIdentity.GetCurrent()) {
				return identity.Name;
			}
		}
	}
}
