using System;
using System.Net;
using System.Runtime.Serialization;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.Login
{
    /// <summary>
    /// Identity for Windows Integrated authentication.
    /// </summary>
#pragma warning disable SYSLIB0011 // Type or member is obsolete
    [Serializable]
    internal sealed class WindowsIntegratedIdentity : SerializableIdentity
#pragma warning restore SYSLIB0011 // Type or member is obsolete
    {
        private static class SerializationKeys
        {
            public const string UseDefaultWindowsIdentity = "<UseDefaultWindowsIdentity>k__BackingField";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsIntegratedIdentity"/> class from a username and password.
        ///</summary>
        /// <param name="username">Username.</param>
        /// <param name="password">Password.</param>
        public WindowsIntegratedIdentity(string username, string password)
            : base(username, null, password, AuthenticationScheme.IntegratedWindowsAuthentication)
        {
            // Both public constructors go through here; the parameterless one then overrides this
            // to true.
            UseDefaultWindowsIdentity = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsIntegratedIdentity"/> class that represents the windows logon identity.
        ///</summary>
        public WindowsIntegratedIdentity()
            : this(Environment.UserName, string.Empty)
        {
            // Runs after the chained constructor, so the final value is true.
            UseDefaultWindowsIdentity = true;
        }

        /// <summary>
        /// Constructor required for serialization.
        /// Initializes a new instance of the <see cref="WindowsIntegratedIdentity"/> class.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        public WindowsIntegratedIdentity(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Older streams without the key default to false, meaning explicit credentials.
            UseDefaultWindowsIdentity = GetValue<bool>(info, SerializationKeys.UseDefaultWindowsIdentity, null, false);
        }

        /// <summary>
        /// Populates the serialization info with the data needed to serialize this object.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data is written first so base and derived keys sit together in one
            // SerializationInfo.
            base.GetObjectData(info, context);
            info.AddValue(SerializationKeys.UseDefaultWindowsIdentity, UseDefaultWindowsIdentity);
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="AuthenticationScheme.WindowsIntegrated"/> scheme should use the default windows identity or not.
        /// </summary>
        public bool UseDefaultWindowsIdentity { get; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            return $"{nameof(WindowsIntegratedIdentity)} ({UseDefaultWindowsIdentity}): {base.ToString()}";
        }

        /// <summary>
        /// Generates credentials objects.
        /// Uses Windows identity if specified, otherwise creates a networkCredential.
        /// </summary>
        /// <returns>Appropriate credentials object.</returns>
        public NetworkCredential GenerateCredentials()
        {
            // The default credentials are the process's own logon and carry no stored password.
            if (UseDefaultWindowsIdentity)
            {
                return CredentialCache.DefaultNetworkCredentials;
            }

            // Built anew on every call so a password changed during re-authentication is picked
            // up.
            return new NetworkCredential(Name, Password);
        }
    }
}
