namespace Elteno.Dxp.Data.Adapters.Hana
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;

    using Elteno.Dxp.Data.Adapters.Internals.Common;

    /// <summary>
    /// <see cref="HanaAdapterBuilder"/> allows controlling the authentication for SAP HANA 
    /// connections. There are two types, each of which may or may not be supported by 
    /// the underlying database instance. This class allows to select either of the
    /// two types.
    /// <para>
    /// Immutable-Object <b>This object is guaranteed to never change its state after 
    /// it has finished construction hence is safe to share between threads.</b> 
    /// </para>
    /// </summary>
    [ImmutableObject(true)]
    internal sealed class HanaAuthenticationType
    {
        /// <summary>
        /// The two static instances are the only ones, since the constructor is private; comparison
        /// is by TypeId.
        /// </summary>
        public static readonly HanaAuthenticationType KerberosAuthentication =
            new HanaAuthenticationType(HanaAuthenticationTypeId.KerberosAuthentication, "KerberosAuthentication", "Kerberos");

        public static readonly HanaAuthenticationType UserNamePasswordAuthentication =
            new HanaAuthenticationType(HanaAuthenticationTypeId.UserNamePasswordAuthentication, "UserNamePasswordAuthentication", "Username and password");

        private readonly HanaAuthenticationTypeId typeId;
        private readonly string typeName;
        private readonly string displayName;

        private HanaAuthenticationType(HanaAuthenticationTypeId typeId, string typeName, string displayName)
        {
            this.typeId = typeId;
            this.typeName = typeName;
            this.displayName = displayName;
        }

        /// <summary>
        /// Returns an enumerable that lists all valid authentication type instances.
        /// </summary>
        internal static IEnumerable<HanaAuthenticationType> AllTypes
        {
            get
            {
                // Username and password is listed first, so any list built from this order shows
                // it first.
                yield return UserNamePasswordAuthentication;
                yield return KerberosAuthentication;
            }
        }

        internal HanaAuthenticationTypeId TypeId
        {
            get
            {
                return this.typeId;
            }
        }

        internal string TypeName
        {
            get
            {
                return this.typeName;
            }
        }

        internal string DisplayName
        {
            get
            {
                return this.displayName;
            }
        }

        /// <summary>
        /// Returns the <see cref="HanaAuthenticationType"/> instance that corresponds to the specified type name,
        /// or throws <see cref="ArgumentException"/> if the type name is unknown.
        /// </summary>
        /// <param name="typeName">The type name.</param>
        /// <returns>The instance.</returns>
        public static HanaAuthenticationType FromTypeName(string typeName)
        {
            // Matching is exact and case-sensitive; these strings must stay equal to the type
            // names given to the static instances.
            switch (typeName)
            {
                case "UserNamePasswordAuthentication":
                    return UserNamePasswordAuthentication;
                case "KerberosAuthentication":
                    return KerberosAuthentication;
                default:
                    // Null or unknown names throw instead of falling back to a default type.
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Unknown type name {0}", typeName));
            }
        }

        /// <summary>
        /// Returns the <see cref="HanaAuthenticationType"/> instance that corresponds to the specified display name,
        /// or throws <see cref="ArgumentException"/> if the display name is unknown.
        /// </summary>
        /// <param name="displayName">The display name.</param>
        /// <returns>The instance.</returns>
        public static HanaAuthenticationType FromDisplayName(string displayName)
        {
            // Display names are matched literally and must stay equal to the instances' display
            // names; they are not localized.
            switch (displayName)
            {
                case "Username and password":
                    return UserNamePasswordAuthentication;
                case "Kerberos":
                    return KerberosAuthentication;
                default:
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Unknown display name {0}", displayName));
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as HanaAuthenticationType;

            // Equality depends on TypeId alone; the names play no part.
            return other != null && this.TypeId == other.TypeId;
        }

        public override int GetHashCode()
        {
            // Includes TypeName, which stays consistent with Equals only because each TypeId has
            // exactly one instance and so one name.
            return (37 * this.TypeId.GetHashCode()) + Strings.GetHashCodeOrdinal(this.TypeName);
        }

        public override string ToString()
        {
            // Returns the display name, so list controls show the text that FromDisplayName parses
            // back.
            return this.DisplayName;
        }

        internal enum HanaAuthenticationTypeId
        {
            UserNamePasswordAuthentication,

            KerberosAuthentication
        }
    }
}
