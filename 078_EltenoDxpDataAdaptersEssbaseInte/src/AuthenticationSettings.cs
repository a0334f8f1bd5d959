/*
 * Holds a flag for using database credentials, plus a user id and password, and moves them over a
 * binary stream. The reader constructor and Write use the same order (flag, user id, password), so
 * the two must change together.
 */
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Automatically handles auth settings
    /// </summary>
    internal sealed class AuthenticationSettings
    {
        public AuthenticationSettings(bool useDatabaseCredentials, string userId, string password)
        {
            UseDatabaseCredentials = useDatabaseCredentials;
            UserId = userId;
            // A null password is stored as empty because BinaryWriter.Write throws on a null
            // string.
            Password = password ?? string.Empty;
        }

        internal AuthenticationSettings(BinaryReader reader)
        {
            UseDatabaseCredentials = reader.ReadBoolean();
            UserId = reader.ReadString();
            Password = reader.ReadString();
        }

        public bool UseDatabaseCredentials { get; private set; }

        public string UserId { get; private set; }

        public string Password { get; private set; }

        internal void Write(BinaryWriter writer)
        {
            writer.Write(UseDatabaseCredentials);
            writer.Write(UserId);
            writer.Write(Password);
        }
    }
}
