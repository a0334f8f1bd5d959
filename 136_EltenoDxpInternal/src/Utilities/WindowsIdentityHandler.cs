using System;
using System.Security.Principal;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Access to the Windows identity the process runs as.
	/// </summary>
	internal static class WindowsIdentityHandler
	{
		/// <summary>
		/// The current Windows identity.
		/// </summary>
		internal static WindowsIdentity GetCurrent()
		{
			return WindowsIdentity.GetCurrent();
		}

		/// <summary>
		/// The name (DOMAIN\user) of the current Windows identity.
		/// </summary>
		internal static string GetCurrentName()
		{
			using (var identity = WindowsIdentity.GetCurrent())
			{
				return identity.Name;
			}
		}

		/// <summary>
		/// The current Windows identity for log messages: its name, authentication type and
		/// impersonation level.
		/// </summary>
		internal static string GetCurrentWindowsUserInfo()
		{
			using (var identity = WindowsIdentity.GetCurrent())
			{
				return identity.Name + " (authentication type: " + identity.AuthenticationType + ", impersonation level: " + identity.ImpersonationLevel + ")";
			}
		}

		/// <summary>
		/// Runs <paramref name="action"/> as the process identity, reverting any impersonation of
		/// the calling thread for its duration.
		/// </summary>
		internal static void ImpersonateToProcessIdentity(Action action)
		{
			ImpersonateToProcessIdentity<object>(() =>
			{
				action();
				return null;
			});
		}

		/// <summary>
		/// Runs <paramref name="function"/> as the process identity, reverting any impersonation of
		/// the calling thread for its duration, and returns its result.
		/// </summary>
		internal static T ImpersonateToProcessIdentity<T>(Func<T> function)
		{
			// Impersonating the zero token reverts to the process identity; disposing the context
			// restores the thread's previous identity.
			using (WindowsIdentity.Impersonate(IntPtr.Zero))
			{
				return function();
			}
		}
	}
}
