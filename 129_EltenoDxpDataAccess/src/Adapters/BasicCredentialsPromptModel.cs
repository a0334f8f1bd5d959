/*
 * The public base stores the username and password given to SetValidCredentials and exposes them
 * internally as Credentials, which stays null until that call. The internal model adds the prompt
 * options and passes TestCredentials straight to a validator delegate.
 */
using System.Threading;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Represents a prompt for credentials using basic authentication protocol (username and password).
    /// </summary>
    [DataAccessApi]
    public abstract class BasicCredentialsPromptModelBase : AdapterCredentialsPromptModelBase
    {
        private BasicAdapterCredentials credentials;

        internal override AdapterCredentials Credentials => this.credentials;

        /// <summary>
        /// Sets valid credentials.
        /// </summary>
        /// <param name="username">The user name</param>
        /// <param name="password">The password</param>
        public void SetValidCredentials(string username, string password)
        {
            // Each call replaces the earlier credentials. The BasicAdapterCredentials constructor
            // rejects a null username or password.
            this.credentials = new BasicAdapterCredentials(username, password);
        }
    }

    internal sealed class BasicCredentialsPromptModel : BasicCredentialsPromptModelBase
    {
        private readonly BasicCredentialsValidator validator;

        public BasicCredentialsPromptModel(CredentialsPromptOptions options, BasicCredentialsValidator validator)
        {
            this.Options = options;
            this.validator = validator;
        }

        public CredentialsPromptOptions Options { get; }

        /// <summary>
        /// Only runs the validator and stores nothing, so SetValidCredentials must still be called
        /// to keep the credentials.
        /// </summary>
        public DataAdapterError TestCredentials(string username, string password, CancellationToken cancellationToken)
        {
            return this.validator(username, password, cancellationToken);
        }
    }
}
