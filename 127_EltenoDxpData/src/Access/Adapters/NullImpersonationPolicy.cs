/*
 * Runs the action directly under the current Windows identity, logging that identity first when
 * debug logging is on.
 */
using System;
using Elteno.Dxp.Internal.Utilities;
using log4net;

namespace Elteno.Dxp.Data.Access.Adapters
{
	internal class NullImpersonationPolicy : ImpersonationPolicy
	{
		private static readonly ILog Logger = log4net.LogManager.GetLogger(typeof(NullImpersonationPolicy));

		public override void RunImpersonated(Action action)
		{
			if (Logger.IsDebugEnabled)
			{
				Logger.Debug("No impersonating needed, using current user: " + WindowsIdentityHandler.GetCurrentWindowsUserInfo());
			}
			action();
		}
	}
}
