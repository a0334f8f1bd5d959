using System;
using System.Runtime;
using System.Security.Principal;
using System.Threading;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Static class providing extended access to lower-level features of the .NET framework.
	/// </summary>
	internal static class DotNetRuntime
	{
        internal enum NetCoreLibrary
        {
            NetCore,
            AspNetCore
        }

	    private const string ProfileName = "JITCompilationProfile";

        /// <summary>
        /// Invoke the given action while impersonating the given identity.
        /// </summary>
        public static void Impersonate(WindowsIdentity identity, Action action)
        {
            // A null identity skips impersonation, and using accepts a null resource, so the
            // action runs as the current identity.
            using (identity?.Impersonate())
            {
                action();
            }
        }

        /// <summary>
        /// Attempts to enable Profile Optimization by loading optimization data from a "JITCompilationProfile" profile in
        /// the current application's local settings directory. The Profile Optimization will be active for the remainder
        /// of the current application, including any reinitialization using the current app domain.
        /// </summary>
        /// <remarks>
        /// Profile Optimization data should be collected in separate processes with a start configuration equal to the one
        /// used by client mode authenticated (for instance the Automation Services WCF client).
        /// </remarks>
        public static void EnableProfileOptimization()
        {
            if (!Properties.Settings.Default.UseProfileOptimization)
            {
                return;
            }

            var directoryWithProfiles = ProductConstants.GetLocalApplicationSettingsDirectory();
            // A missing directory means no profile; SetProfileRoot is never given a path that does
            // not exist.
            if (!System.IO.Directory.Exists(directoryWithProfiles))
            {
                return;
            }

            ProfileOptimization.SetProfileRoot(directoryWithProfiles);
            // Starts recording JIT data under this name and loads any profile saved by an earlier
            // run.
            ProfileOptimization.StartProfile(ProfileName);
        }

        public static void SafeAbort(this Thread thread)
        {
            // Thread.Abort, despite the method name; the abort can be thrown anywhere inside the
            // target thread.
            thread.Abort();
        }
    }
}
