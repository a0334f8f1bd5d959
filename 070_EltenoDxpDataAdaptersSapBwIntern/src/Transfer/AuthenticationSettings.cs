/*
 * Holds the credential choice for a connection and converts it to and from a binary stream as a
 * boolean followed by two length-prefixed strings, with no leading tag byte.
 */
using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer
{
    internal sealed class AuthenticationSettings
    {
        public AuthenticationSettings(bool integratedSecurity, string userId, string password)
        {
            IntegratedSecurity = integratedSecurity;
            // Null user id and password become empty strings, so readers of these properties never
            // see null.
            UserId = userId ?? String.Empty;
            Password = password ?? String.Empty;
        }

        internal AuthenticationSettings(BinaryReader reader)
        {
            IntegratedSecurity = reader.ReadBoolean();
            UserId = reader.ReadString();
            Password = reader.ReadString();
        }

        #region Public properties

        public bool IntegratedSecurity { get; private set; }

        public String UserId { get; private set; }

        public String Password { get; private set; }

        #endregion

        /// <summary>
        /// No type byte is written, so this record sits inside another message, and the
        /// BinaryReader constructor must be called exactly where this record starts.
        /// </summary>
        internal void Write(BinaryWriter writer)
        {
            writer.Write(IntegratedSecurity);
            writer.Write(UserId ?? String.Empty);
            writer.Write(Password ?? String.Empty);
        }
    }
}
