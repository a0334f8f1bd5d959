using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Services
{
    /// <summary>
    /// A basic serializable client identity
    /// </summary>
    [Serializable]
    internal class SerializableIdentity : EltenoIdentity
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(SerializableIdentity));

        private static class SerializationKeys
        {
            public const string TypeQualifier = "SerializableIdentity";
            public const string Password = "password";
        }

        #region Private properties

        /// <summary>
        /// Holds only the encrypted text; the plain password is never stored in a field.
        /// </summary>
        private string password;

        #endregion

        #region Public properties

        /// <summary>
        /// The password for the identity
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string Password
        {
            get
            {
                // Any failure to decrypt, including a value encrypted with another application
                // type, gives an empty string instead of an exception.
                if (!(Cryptography.TryDecrypt(password, GetApplicationTypeCore(), out string decryptedPassword, true)))
                {
                    return string.Empty;
                }

                return decryptedPassword;
            }
            set
            {
                Robustness.ValidateArgumentNotNull("Password", value);
                // Encrypts with the virtual application type, while the constructor uses its
                // argument, so a subclass should return the same type it passes to the
                // constructor.
                this.password = Cryptography.Encrypt(value, GetApplicationTypeCore());
            }
        }
        #endregion

        /// <summary>
        /// The user name and password of this identity, for plain web requests.
        /// </summary>
        public override System.Net.ICredentials GenerateCredentials()
        {
            return new System.Net.NetworkCredential(Name, Password);
        }

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="username">The username for the identity</param>
        /// <param name="displayName">The display name</param>
        /// <param name="password">The password</param>
        /// <param name="authenticationScheme">The name of the intended authentication type for the identity</param>
        public SerializableIdentity(string username, string displayName, string password, AuthenticationScheme authenticationScheme)
            : this(username, displayName, password, authenticationScheme, Cryptography.ApplicationType.Default)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        protected SerializableIdentity(string username,
                                       string displayName,
                                       string password,
                                       AuthenticationScheme authenticationScheme,
                                       Cryptography.ApplicationType applicationType)
            : base(username, displayName, authenticationScheme)
        {
            // Null is rejected, but an empty password is accepted and encrypted.
            Robustness.ValidateArgumentNotNull("username", username);
            Robustness.ValidateArgumentNotNull("password", password);

            try
            {
                // The application type passed here must match GetApplicationTypeCore, or the
                // Password getter later returns an empty string.
                this.password = Cryptography.Encrypt(password, applicationType);
            }
            catch (Exception e)
            {
                Log.ErrorFormat("Failed to create SerializableIdentity, exception: {0}", e);
                throw;
            }
        }
        #endregion

        #region ISerializable and deserialization constructor related methods
        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        /// <param name="info">Serialization information.</param>
        /// <param name="context">Context.</param>
        public SerializableIdentity(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Reads the stored ciphertext unchanged, so it only decrypts where the same key and
            // application type are available.
            this.password = GetValue<string>(info, SerializationKeys.Password, SerializationKeys.TypeQualifier, false);
        }

        /// <summary>
        /// Populates a <see cref="SerializationInfo"/> object with the data needed to serialize the current instance.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> to populate.</param>
        /// <param name="context">The destination for this serialization.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Writes the encrypted value under the same key the deserialization constructor reads.
            info.AddValue(SerializationKeys.Password, this.password);
        }
        #endregion

        /// <summary>
        /// Gets the core application type of this <see cref="SerializableIdentity"/>. 
        /// </summary>
        /// <returns>The application type, or <see cref="Cryptography.ApplicationType.Default"/>.</returns>
        protected virtual Cryptography.ApplicationType GetApplicationTypeCore()
        {
            return Cryptography.ApplicationType.Default;
        }

        /// <summary>
        /// Returns the string representation of the user
        /// </summary>
        /// <returns>a string representation of the user</returns>
        public override string ToString()
        {
            // Shows only whether a password is stored, never its value.
            return Localization.FormatInvariant("SerializableIdentity: [{0}], ({1}), App type {2}",
                                                base.ToString(), string.IsNullOrEmpty(password) ? string.Empty : "*****", GetApplicationTypeCore());
        }
    }
}
