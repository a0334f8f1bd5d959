/*
 * Turns LiveView exceptions raised while connecting into connection errors that carry a localized
 * short message and a retry decision. TryCreateConnectionError matches the exception code and, for
 * network errors, fixed text in the message. Unmatched cases yield null, which callers treat as
 * not a connection error. shouldRetryConnect feeds both IsIrrevocable and HasImportantDetailsCore,
 * so errors that are not retried are final and show their details.
 */
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using DraraNor.LiveView.API;

namespace Elteno.Dxp.Data.Access.Adapters.DraraNorLdm
{
	internal sealed class LdmConnectionError : DataAdapterConnectionError
	{
		private readonly string localizedShortMessage;
		private readonly bool shouldRetryConnect;

		public LdmConnectionError(string localizedShortMessage, string externalError, bool shouldRetryConnect)
			: base(externalError)
		{
			this.localizedShortMessage = localizedShortMessage;
			this.shouldRetryConnect = shouldRetryConnect;
		}

		public static DataAdapterMethodError TryCreateConnectionError(LiveViewException exception, LdmConnectionErrorContext errorContext)
		{
			var canReconnect = errorContext.CanReconnect;
			// Cloud authentication only changes the message for an unauthorized response.
			var isCloudAuthentication = errorContext.AuthenticationMethod == DraraNorLdmAuthenticationMethods.TibcoCloudAuthentication;

			// The messages of the exception and all inner exceptions, kept as the external error
			// detail.
			string externalError = exception.GetExternalError();

			switch (exception.Code)
			{
				case LiveViewExceptionCode.NET_ERROR:
					if (exception.Message.ContainsOrdinal("serialize request to server"))
					{
						// When canReconnect is true, the messages that tell the user a reconnect
						// is under way are chosen.
						return new LdmConnectionError(canReconnect ? Resources.LdmConnectionHostErrorReconnecting : Resources.LdmConnectionHostError, externalError, shouldRetryConnect: true);
					}

					if (exception.Message.ContainsOrdinal("getting response from server") || exception.Message.ContainsOrdinal("send request to server"))
					{
						// Messages with status 503 or 404 are retried. Status 401, and any other
						// failure in getting a response or sending a request, is final.
						if (exception.Message.ContainsOrdinal("error: (503)") || exception.Message.ContainsOrdinal("error: (404)"))
						{
							return new LdmConnectionError(canReconnect ? Resources.LdmConnectionHostErrorReconnecting : Resources.LdmConnectionHostError, externalError, shouldRetryConnect: true);
						}
						else if (exception.Message.ContainsOrdinal("error: (401)"))
						{
							if (isCloudAuthentication)
							{
								return new LdmConnectionError(Resources.LdmConnectionCloudAuthorizationError, externalError, shouldRetryConnect: false);
							}

							return new LdmConnectionError(Elteno.Dxp.Data.Access.Properties.Resources.DataAdapterConnectionLoginError, externalError, shouldRetryConnect: false);
						}
						else
						{
							return new LdmConnectionError(Elteno.Dxp.Data.Access.Properties.Resources.DataAdapterConnectionRefusedError, externalError, shouldRetryConnect: false);
						}
					}

					if (exception.Message.ContainsOrdinal("is still starting"))
					{
						return new LdmConnectionError(canReconnect ? Resources.ServerStillStartingErrorReconnecting : Resources.ServerStillStartingError, externalError, shouldRetryConnect: true);
					}

					// A network error that matches none of these texts falls through to null.
					break;
				case LiveViewExceptionCode.USER_CLOSED_QUERY:
					// A closed query or a remote close of the connection is always retryable.
					return new LdmConnectionError(canReconnect ? Resources.ConnectionClosedErrorReconecting : Resources.ConnectionClosedError, externalError, shouldRetryConnect: true);
				case LiveViewExceptionCode.NET_REMOTE_CONNECTION_CLOSED:
					return new LdmConnectionError(canReconnect ? Resources.RemoteConnectionClosedErrorReconnecting : Resources.RemoteConnectionClosedError, externalError, shouldRetryConnect: true);
			}

			return null;
		}

		internal override bool IsIrrevocable()
		{
			return !this.shouldRetryConnect;
		}

		protected override string GetShortDisplayMessageCore()
		{
			return localizedShortMessage;
		}

		protected override bool HasImportantDetailsCore()
		{
			return !shouldRetryConnect;
		}
	}
}
