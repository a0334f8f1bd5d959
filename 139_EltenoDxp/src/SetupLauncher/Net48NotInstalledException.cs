using System;
using System.Security.Permissions;

namespace Elteno.Dxp.SetupLauncher
{
    /// <summary>
    /// An exception class indicating that .NET Framework 4.8 is not installed.
    /// </summary>
    [Serializable]
    [PermissionSetAttribute(SecurityAction.Demand, Name = "FullTrust")]
    internal sealed class Net48NotInstalledException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Net48NotInstalledException"/> class.
        /// </summary>
        public Net48NotInstalledException() : base(string.Empty)
        {
        }
    }
}
