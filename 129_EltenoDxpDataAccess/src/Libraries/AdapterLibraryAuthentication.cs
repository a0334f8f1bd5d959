using System;
using System.Collections.Generic;
using System.Threading;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Libraries
{
    /// <summary>
    /// Describes an adapter library's supported authentication.
    /// </summary>
    [DataAccessApi]
    public abstract class AdapterLibraryAuthentication
    {
        /// <summary>
        /// Gets the <see cref="AdapterCredentialSource"/> described by this <see cref="AdapterLibraryAuthentication"/>.  This determines what kind of authentication is supported.
        /// </summary>
        public AdapterCredentialSource CredentialSource => this.CredentialSourceCore;

        /// <summary>
        /// Returns the settings provider for token based authentication.
        /// </summary>
        /// <param name="executionContext"></param>
        internal TokenSettingsProvider GetTokenSettingsProvider(IDataAdapterExecutionContext executionContext)
        {
            // Both exceptions are built up front and thrown from the lambdas; which one applies
            // depends on the credential method.
            var unsupported = new InvalidOperationException($"The settings provider is only available when using token authentication.");
            var unimplemented = new NotImplementedException($"The adapter library must override {nameof(this.GetTokenSettingsProviderCore)}.");

            // Handle dispatches on the credential method. Only token sign-in gets a provider; for
            // token, a null from the Core override means the library forgot to implement it.
            return this.CredentialSource.Method.Handle(
                none: () => throw unsupported,
                basic: () => throw unsupported,
                windows: () => throw unsupported,
                token: () => this.GetTokenSettingsProviderCore(executionContext) ?? throw unimplemented);
        }

        /// <summary>
        /// For use with <see cref="CredentialMethod.Token" />, this gives the settings provider.  If token credentials are used,
        /// you *must* override this.
        /// </summary>
        /// <param name="executionContext">The execution context.</param>
        /// <returns>The settings.</returns>
        protected virtual TokenSettingsProvider? GetTokenSettingsProviderCore(IDataAdapterExecutionContext executionContext)
        {
            return null;
        }

        /// <summary>
        /// Create a model that is used to prompt the user for credentials.
        /// </summary>
        /// <param name="executionContext">An execution context to link against.</param>
        public AdapterCredentialsPromptModelBase CreateCredentialsPromptModel(IDataAdapterExecutionContext executionContext)
        {
            // Prompt options are always mandatory and carry the library's DisplayInfoCore pairs.
            CredentialsPromptOptions options = CredentialsPromptOptions.CreateMandatory(this.DisplayInfoCore);

            var result = this.CreateCredentialsPromptModelCore(executionContext, options);
            // The default Core returns null for the none method, so asking for a prompt model on a
            // library without authentication ends up here.
            if (result is null)
            {
                throw new InvalidOperationException($"Expected a prompt model.");
            }
            return result;
        }

        /// <summary>
        /// Create a model that is used to prompt the user for credentials.
        /// <remarks>
        /// The adapter library must override this if returning tokens.
        /// </remarks>
        /// </summary>
        /// <param name="executionContext">An execution context to link against.</param>
        protected virtual AdapterCredentialsPromptModelBase? CreateCredentialsPromptModelCore(IDataAdapterExecutionContext executionContext, CredentialsPromptOptions options)
        {
            // Basic passes the username and password on as credentials. Windows instead
            // impersonates the user and tests with null credentials, so the test runs under that
            // identity.
            return this.CredentialSource.Method.Handle<AdapterCredentialsPromptModelBase>(
                none: null,
                basic: () => new BasicCredentialsPromptModel(options, (username, password, ct) => this.TestCredentials(executionContext, new AdapterCredentialsValue(username, password), ct)),
                windows: () => new BasicCredentialsPromptModel(options, (username, password, ct) =>
                {
                    var error = WindowsUserImpersonationPolicy.TryCreate(username, password, out var policy);
                    // A failed impersonation is reported as the test result, so TestCredentials is
                    // never called for it.
                    if (error is not null)
                    {
                        return error;
                    }

                    // Disposing the policy ends the impersonation, so TestCredentials must run
                    // inside this block.
                    using (policy)
                    {
                        return this.TestCredentials(executionContext, null, ct);
                    }
                }),
                token: () =>
                {
                    var tokenService = executionContext.GetService<ITokenAuthenticationService>();
                    var settingsService = executionContext.GetService<ITokenAuthenticationSettingsService>();
                    // Throws if the library has not overridden GetTokenSettingsProviderCore, so
                    // that failure shows up when the prompt is created, not when the user signs
                    // in.
                    var settingsProvider = this.GetTokenSettingsProvider(executionContext);

                    // Settings are computed on demand from the provider each time the model
                    // invokes the delegate, with its own cancellation token.
                    return new TokenCredentialsPromptModel(tokenService, (ct) => settingsService.ComputeSettings(settingsProvider, executionContext, ct), options, (token, ct) => this.TestCredentials(executionContext, new AdapterCredentialsValue(token), ct), false, null, "Images/Application/LandingPage/externalLink_16x16.svg");
                });

        }

        /// <summary>
        /// Test the credentials by connecting and running a trivial query, for example. "SELECT 1".
        /// </summary>
        /// <param name="executionContext">The execution context.</param>
        /// <param name="credentials">The credentials.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>an error, or null if testing passed.</returns>
        public DataAdapterError? TestCredentials(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials, CancellationToken cancellationToken)
        {
            // A null return means the credentials passed. Libraries that use basic, Windows or
            // token sign-in must override the Core method, because the default throws.
            return this.TestCredentialsCore(executionContext, credentials, cancellationToken);
        }

        /// <summary>
        /// Test the credentials by connecting and running a trivial query, for example. "SELECT 1" in the implementation code once the user is logged in.
        /// </summary>
        /// <param name="executionContext">The execution context.</param>
        /// <param name="credentials">The credentials.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>an error, or null if testing passed.</returns>
        protected virtual DataAdapterError? TestCredentialsCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials, CancellationToken cancellationToken)
        {
            throw new NotImplementedException($"The adapter library has not implemented {nameof(this.TestCredentialsCore)}.");
        }

        /// <summary>
        /// Gets the <see cref="AdapterCredentialSource"/> the library requires to access the server.
        /// </summary>
        protected virtual AdapterCredentialSource CredentialSourceCore => AdapterCredentialSources.NoAuthentication;

        /// <summary>
        /// Gets the display information to be presented along with the credentials prompt.
        /// </summary>
        protected virtual IEnumerable<LocalizedKeyValuePair> DisplayInfoCore => Array.Empty<LocalizedKeyValuePair>();
    }
}
