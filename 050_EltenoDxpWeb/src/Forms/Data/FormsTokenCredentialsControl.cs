/*
 * Backs the browser-side OAuth2 token credentials control. It emits the client init script and
 * answers the client's "Consented" and "SignIn" calls, passing every other call to the base class.
 * A sign-in runs the interactive browser authentication outside the lock, while authenticationLock
 * guards the in-progress flag, the stored token, the cancellation source and the disposed flag. A
 * new sign-in that finds one running cancels it and waits for it to end, then either takes the
 * token it left behind or starts its own. After Dispose, sign-ins end in an
 * OperationCanceledException, which Read turns into a null result.
 */
using System;
using System.Text;
using System.Threading;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Data
{
	internal sealed class FormsTokenCredentialsControl : TokenCredentialsControl
	{
		private readonly TokenCredentialsPromptModel model;

		/// <summary>
		/// Token left by the last completed browser sign-in. The next sign-in takes it once and
		/// clears it, and it is also cleared when testing it fails.
		/// </summary>
		private AdapterToken adapterToken;
		/// <summary>
		/// True while a browser authentication runs outside the lock. Other sign-ins wait on the
		/// lock's monitor until it is cleared.
		/// </summary>
		private bool isAuthenticating;
		private bool disposed;
        /// <summary>
        /// Replaced for each browser sign-in, so cancelling it stops only the authentication that
        /// is running now.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new();
        private readonly object authenticationLock = new();

        public FormsTokenCredentialsControl(TokenCredentialsPromptModel model) : base(model)
		{
			this.model = model;
		}

		public override void Initialize(Guid viewId, StringBuilder scriptBuilder)
        {
            string script;
            try
			{
				var settingsBundle = ToBundle(model, HelpTopicId, HelpTopicId);

                if (model.Consent)
                {
                    var resourceBundle = ToBundle(model.ComputeSettings(CancellationToken.None).Resource);
                    // With consent, the resource settings are passed as a fourth argument.
                    script = Invariant($"Elteno.Data.Access.OAuth2TokenCredentialsControl.init('{viewId}', {settingsBundle.ToJson()}, false, {resourceBundle.ToJson()});");
                }
                else
                {
                    script = Invariant($"Elteno.Data.Access.OAuth2TokenCredentialsControl.init('{viewId}', {settingsBundle.ToJson()}, false);");
                }
            }
			catch (DataAdapterException e)
			{
				var errorBundle = ToBundle(e.Error);
                // On a settings error no settings bundle is sent, and the error bundle goes in the
                // seventh argument.
                script = Invariant($"Elteno.Data.Access.OAuth2TokenCredentialsControl.init('{viewId}', null, false, true, null, null, {errorBundle.ToJson()});");
			}
            scriptBuilder.AppendLine(script);
        }

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				// Taken so that a sign-in cannot pass its disposed check and create a new source
				// between these steps.
				lock (authenticationLock)
				{
					disposed = true;
                    cancellationTokenSource.Cancel();
					cancellationTokenSource.Dispose();
				}
			}
		}

		public override object Read(string method, string args)
        {
            if (method != "Consented" && method != "SignIn")
            {
                return base.Read(method, args);
            }

			try
			{
                if (method == "Consented")
                {
                    var settings = model.ComputeSettings(CancellationToken.None);
                    // Consented reuses the token the authentication service already holds instead
                    // of opening the browser. Unwrap's error branch reports a failed lookup.
                    return model.AuthenticationService.GetCurrentToken(settings).Unwrap(
                        token =>
                        {
                            model.AuthenticationService.AddResourceToStoredToken(settings, token);
                            var error = model.TestCredentials(token, CancellationToken.None);
                            if (error != null)
                            {
                                return OnError(model, error);
                            }
                            return OnSuccess(model, token);
                        },
                        error => OnError(model, error));
                }

                var tokenForTest = AuthenticateUsingBrowser();
                var signInError = model.TestCredentials(tokenForTest, CancellationToken.None);
                if (signInError != null)
                {
                    // A rejected token is not kept, so the next sign-in opens the browser again.
                    lock (authenticationLock)
                    {
                        adapterToken = null;
                    }
                    return OnError(model, signInError);
                }

                var successBundle = OnSuccess(model, tokenForTest);

				return successBundle;

            }
            catch (OperationCanceledException)
			{
				// A sign-in cancelled by a newer request or by Dispose returns null to the client.
				return null;
			}
			catch (DataAdapterException e)
			{
				return OnError(model, e.Error);
			}
        }

        private AdapterToken AuthenticateUsingBrowser()
        {
            CancellationToken token;
            lock (authenticationLock)
            {
                // This is a loop because PulseAll wakes every waiter. Each waiter rechecks the
                // flag, so only one of them goes on to start the next authentication.
                while (isAuthenticating)
                {
                    cancellationTokenSource.Cancel();
                    Monitor.Wait(authenticationLock);
                }
                if (disposed)
                {
                    throw new OperationCanceledException("Disposed");
                }
                // A token stored by an earlier completed sign-in is returned once, so no second
                // browser window opens for serial requests.
                if (adapterToken is not null)
                {
                    // This happens if two sign-in requests are fired in serial
                    // Then the second request will not use the sign-in browser but will use the token
                    var storedToken = adapterToken;
                    adapterToken = null;
                    return storedToken;
                }
				// Reset the cancellation token source to use new tokens for the new request
                cancellationTokenSource.Dispose();
                cancellationTokenSource = new();
                token = cancellationTokenSource.Token;
                isAuthenticating = true;
            }

            try
			{
				var token2 = model.AuthenticationService.AuthenticateUsingBrowser(model.ComputeSettings(token), token);
                // A cancellation that arrives after the browser returned still discards token2, so
                // a superseded sign-in never stores its token.
                token.ThrowIfCancellationRequested();
                lock (authenticationLock)
                {
                    adapterToken = token2;
                    isAuthenticating = false;
                    // Wakes sign-ins waiting in the loop above. The first one to get the lock
                    // finds adapterToken set and returns it instead of opening another browser.
                    Monitor.PulseAll(authenticationLock);
                }

                return token2;
            }
			catch
			{
				lock (authenticationLock)
				{
					// The flag is cleared on failure as well, so that waiters do not block
					// forever.
					isAuthenticating = false;
					Monitor.PulseAll(authenticationLock);
				}

				throw;
			}
		}
	}
}
