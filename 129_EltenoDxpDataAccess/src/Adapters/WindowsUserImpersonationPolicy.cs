/*
 * Runs actions as a given Windows user. TryCreate logs the user on with a name and password and
 * returns either a policy or an impersonation error. RunImpersonated executes an action under the
 * stored identity, and Dispose releases that identity on Windows.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
	internal class WindowsUserImpersonationPolicy : ImpersonationPolicy
	{
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(WindowsUserImpersonationPolicy));

		private readonly WindowsIdentity identity;

		public WindowsUserImpersonationPolicy(WindowsIdentity identity)
		{
			this.identity = identity;
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="objectToCopy">The object from which to copy data.</param>
		public WindowsUserImpersonationPolicy(WindowsUserImpersonationPolicy objectToCopy)
		{
			// The copy gets its own WindowsIdentity built from the source's token, so each
			// instance disposes a separate identity object.
			this.identity = new WindowsIdentity(objectToCopy.identity.Token);
		}

		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Handle needs to be cleaned up after impersonation.")]
		public static DataAdapterError TryCreate(string username, string password, out WindowsUserImpersonationPolicy policy)
		{
			// On other platforms no logon is tried, and an error is returned with policy set to
			// null.
			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				policy = null;
				return new DataAdapterImpersonationError("Windows impersonation only supported on Windows.");
			}

			try
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat("Trying to create a new WindowsUserImpersonationPolicy for user '{0}'", username);
				}

				// The logon type comes from application settings. Win32 logon failures become an
				// error result instead of propagating.
				policy = new WindowsUserImpersonationPolicy(WindowsIdentityHandler.LogonUserOnComputer(username, password, Framework.Properties.Settings.Default.WindowIdentityImpersonationLogonType));
				return null;
			}
			catch (System.ComponentModel.Win32Exception ex)
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.Debug(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Failed to create new WindowsUserImpersonationPolicy for user '{0}'", username), ex);
				}

				policy = null;
				return new DataAdapterImpersonationError(ex.Message);
			}
		}

		public override void RunImpersonated(System.Action action)
		{
			if (Logger.IsDebugEnabled)
			{
				Logger.Debug("Impersonating user: " + WindowsIdentityHandler.GetWindowsUserInfo(this.identity));
			}

			WindowsIdentityHandler.Impersonate(this.identity, action);
		}

		protected override void Dispose(bool disposing)
		{
			// The identity is disposed only on Windows, the only platform where TryCreate creates
			// one.
			if (disposing && RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				this.identity.Dispose();
			}

			base.Dispose(disposing);
		}
	}
}
