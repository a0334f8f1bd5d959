using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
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
		/// The current Windows identity; with <paramref name="ifImpersonating"/> only when the
		/// calling thread impersonates, else null.
		/// </summary>
		internal static WindowsIdentity GetCurrent(bool ifImpersonating)
		{
			// Mono lacks this overload, and no thread impersonates there.
			if (Type.GetType("Mono.Runtime") != null)
			{
				return ifImpersonating ? null : WindowsIdentity.GetCurrent();
			}

			return WindowsIdentity.GetCurrent(ifImpersonating);
		}

		/// <summary>
		/// <paramref name="identity"/> for log messages: its name, authentication type and
		/// impersonation level.
		/// </summary>
		internal static string GetWindowsUserInfo(WindowsIdentity identity)
		{
			return identity.Name + " (authentication type: " + identity.AuthenticationType + ", impersonation level: " + identity.ImpersonationLevel + ")";
		}

		/// <summary>
		/// Runs <paramref name="action"/> as <paramref name="identity"/>; a null identity runs it as
		/// the caller is.
		/// </summary>
		internal static void Impersonate(WindowsIdentity identity, Action action)
		{
			if (identity == null)
			{
				action();
				return;
			}

			using (identity.Impersonate())
			{
				action();
			}
		}

		/// <summary>
		/// Logs on the Windows user <paramref name="username"/> (DOMAIN\user, user@domain, or a
		/// user of this computer) with <paramref name="password"/> and the given LogonUser logon
		/// type; throws a <see cref="Win32Exception"/> when the logon fails.
		/// </summary>
		internal static WindowsIdentity LogonUserOnComputer(string username, string password, int logonType)
		{
			string domain = ".";
			string user = username;
			int separator = username.IndexOf('\\');
			if (separator >= 0)
			{
				domain = username.Substring(0, separator);
				user = username.Substring(separator + 1);
			}
			else if (username.IndexOf('@') >= 0)
			{
				domain = null;
			}

			const int DefaultLogonProvider = 0;
			if (!NativeMethods.LogonUser(user, domain, password, logonType, DefaultLogonProvider, out IntPtr token))
			{
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}

			try
			{
				return new WindowsIdentity(token);
			}
			finally
			{
				NativeMethods.CloseHandle(token);
			}
		}

		private static class NativeMethods
		{
			[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
			internal static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken);

			[DllImport("kernel32.dll", SetLastError = true)]
			internal static extern bool CloseHandle(IntPtr handle);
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
