using System;
using System.Security.Principal;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    /// <summary>
    /// The SAP BW client process started under the Windows identity the calling thread
    /// impersonates (optionally with that user's profile loaded). Starting a process with another
    /// user's token needs the native CreateProcessAsUser call, which this build does not carry:
    /// <see cref="Start"/> reports failure unless the thread impersonates no one else, and the
    /// adapter then falls back to a normal subprocess, as it does when the impersonated test fails.
    /// </summary>
    internal class ImpersonatingSubprocess : NormalSubprocess
    {
        public ImpersonatingSubprocess(bool loadUserProfile)
        {
            this.LoadUserProfile = loadUserProfile;
        }

        /// <summary>
        /// Gets whether the impersonated user's profile is to be loaded for the process.
        /// </summary>
        public bool LoadUserProfile { get; }

        public override bool Start()
        {
            if (!IsRunningAsProcessUser())
            {
                return false;
            }

            return base.Start();
        }

        /// <summary>
        /// True when the thread impersonates no other user, so a normal start runs the process
        /// under the wanted identity.
        /// </summary>
        private static bool IsRunningAsProcessUser()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return false;
            }

            using (var identity = WindowsIdentity.GetCurrent())
            {
                return identity.ImpersonationLevel == TokenImpersonationLevel.None;
            }
        }
    }
}
