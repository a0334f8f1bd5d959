using System;
using Elteno.Dxp.Internal.Utilities;
using log4net;

namespace Elteno.Dxp.Data.Access.Adapters
{
	/// <summary>
	/// Handles impersonation to avoid any proxy issues with both local and domain user accounts.
	/// </summary>
	internal class SvcAccountImpersonationPolicy : ImpersonationPolicy
	{
		private static readonly ILog Logger = log4net.LogManager.GetLogger(typeof(SvcAccountImpersonationPolicy));

		/// <inheritdoc />
		public override void RunImpersonated(Action action)
		{
			// The guard avoids the identity lookup when debug logging is off. The logged user is
			// the caller before impersonation takes effect.
			if (Logger.IsDebugEnabled)
			{
				Logger.Debug("Impersonating using service account: " + WindowsIdentityHandler.GetCurrentWindowsUserInfo());
			}

			// The action runs as the process identity, and exceptions propagate.
			WindowsIdentityHandler.ImpersonateToProcessIdentity(action);
		}
	}
}
