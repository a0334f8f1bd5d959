using System.ComponentModel;
using System.ComponentModel.Design;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Credentials using username and password for basic authentication mode.
    /// </summary>
    /// <seealso cref="AdapterCredentials"/>
    [DataAccessApi]
    [ImmutableObject(true)]
    public sealed class BasicAdapterCredentials : AdapterCredentials
    {
        /// <summary>
        /// Both values must be non-null, but empty strings are accepted.
        /// </summary>
        internal BasicAdapterCredentials(string username, string password)
        {
            Robustness.ValidateArgumentNotNull("username", username);
            Robustness.ValidateArgumentNotNull("password", password);

            this.Username = username;
            this.Password = password;
        }

        /// <summary>
        /// Gets the username.
        /// </summary>
        public string Username { get; }

        /// <summary>
        /// Gets the password.
        /// </summary>
        public string Password { get; }

        /// <summary>
        /// Lets credential visitors dispatch on the concrete credentials type.
        /// </summary>
        internal override void Accept(IAdapterCredentialsVisitor visitor)
        {
            visitor.Visit(this);
        }
        
        /// <inheritdoc />
        public override string ToString()
        {
            return this.Username + " / ********";
        }
    }
}
