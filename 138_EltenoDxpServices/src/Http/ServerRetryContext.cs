/*
 * Retry policy for server requests that adds one re-authentication attempt on a 401 before the
 * base retry rules apply. Call BeforeRequest before each request so that the principal's
 * authentication time is passed on when re-authenticating. Dispose releases the operation context
 * that may be created for load balancing.
 */
using System;
using System.Net;

namespace Elteno.Dxp.Services.Http
{
	internal class ServerRetryContext : HttpRetryContext, IDisposable
	{
		private readonly EltenoPrincipal principal;
		private HttpOperationContext temporaryOperationContextForReAuthenticate;
		private bool haveTriedReAuthenticate;
		private DateTime? userAuthenticationTimeBeforeRequest;

		public ServerRetryContext(EltenoPrincipal principal, RetryOptions options = null) : base(options)
		{
			this.principal = principal;
			// Null options allow re-authentication. AllowReAuthenticate false marks it as already
			// tried, so a 401 goes straight to the base rules.
			haveTriedReAuthenticate = !(options?.AllowReAuthenticate ?? true);
		}

		public void BeforeRequest()
		{
			userAuthenticationTimeBeforeRequest = principal.EltenoIdentity.AuthenticationTime;
		}

		public override bool ShouldRetry(EltenoHttpRequest request, EltenoHttpClientException httpException)
		{
			Internal.Utilities.Robustness.ValidateArgumentNotNull("httpException", httpException);
			var operationContext = HttpOperationContext.Current;
			if (!haveTriedReAuthenticate)
			{
				if (httpException.HttpStatus == HttpStatusCode.Unauthorized)
				{
					haveTriedReAuthenticate = true;
					// Load-balanced requests with no current context get a temporary one fixed to
					// the failing request's authority. It lives until Dispose.
					if (Servers.LoadBalancingEnabled && operationContext == null)
					{
						//only result as exception closest to source request fail will be taken in use
						temporaryOperationContextForReAuthenticate = HttpOperationContext.Create();
						temporaryOperationContextForReAuthenticate.EltenoServerBaseUri = new Uri(httpException.RequestUri.GetLeftPart(UriPartial.Authority));
						temporaryOperationContextForReAuthenticate.OperationInitiated = true;
						if (Log.IsDebugEnabled)
						{
							Log.DebugFormat("Handling unauthorized for client load balancing '{0}' without an operation context, setting context to {1}", httpException.RequestUri, temporaryOperationContextForReAuthenticate.EltenoServerBaseUri);
						}
					}
					Log.Info($"Trying to re-authenticate '{principal}' in call{RequestLoggingFunctionNameExtra} to '{httpException.RequestUri}'.");
					// Resets the inherited retry count so later retries start from zero.
					// TryReAuthenticate's result alone decides this retry.
					Retries = 0;
					return Servers.GetAnyServerInformation(httpException.RequestUri).Authenticator.TryReAuthenticate(principal, userAuthenticationTimeBeforeRequest, EltenoHttpClient.Instance.Settings.ServiceProviderForPromptingReAuthentication);
				}
			}
			if (!base.ShouldRetry(request, httpException))
			{
				return false;
			}
			// Tells the current operation context that a server request will be repeated.
			operationContext?.WillDoRetryOnServerRequest();
			return true;
		}

		public void Dispose()
		{
			temporaryOperationContextForReAuthenticate?.Dispose();
		}
	}
}
