/*
 * Logs a user in to the server and out again, and lets subclasses attach a principal's credentials
 * to outgoing HTTP and SOAP requests. Authenticate builds a principal through a PrincipalProvider
 * and runs the login while impersonating it. When the combined login response cannot be used, it
 * falls back to the login and user directory services to fill in the name, display name and
 * groups. Failures with HTTP 401 become AuthenticationException. The principal is disposed unless
 * the login succeeded or the caller asked to keep it. TryLogout works on the thread's current
 * principal and holds a lock on it while calling the logout service.
 */
using System;
using System.Globalization;
using System.Net;
using System.Security.Authentication;
using System.Threading;

using log4net;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.Http;
using Elteno.Dxp.Services.Login;
using Elteno.Dxp.Services.RestServices;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using Elteno.Dxp.Services.UserDirectory;

namespace Elteno.Dxp.Services
{
	internal abstract class Authenticator
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(Authenticator));

		/// <summary>
		/// Creates the principal for an identity before login; Authenticate calls it once, and that
		/// principal is the one impersonated and returned.
		/// </summary>
		internal delegate EltenoPrincipal PrincipalProvider(EltenoIdentity identity);

		protected Authenticator(ServerInformation serverInformation)
		{
			Robustness.ValidateArgumentNotNull("serverInformation", serverInformation);

			ServerInformation = serverInformation;
		}

		public ServerInformation ServerInformation { get; }

		internal abstract bool TryReAuthenticate(EltenoPrincipal principal, DateTime? userAuthenticationTimeBeforeRequest, IServiceProvider promptingServiceProvider);

		internal abstract void ConfigureWebRequest(EltenoHttpRequest request, EltenoPrincipal principal);

		/// <summary>
		/// Adds the principal's credentials to a request of the older <see cref="HttpWebRequest"/>
		/// path, the same way as to an <see cref="EltenoHttpRequest"/>.
		/// </summary>
		internal void ConfigureWebRequest(HttpWebRequest request, EltenoPrincipal principal)
		{
			ConfigureWebRequest(EltenoHttpRequest.Wrap(request), principal);
		}

		/// <summary>
		/// Adds the principal's credentials to a SOAP request that WCF sends. The authenticator sets
		/// them up on a request to <paramref name="absoluteUri"/> that is never sent, and its
		/// headers (such as Authorization) are copied to <paramref name="request"/>; credentials
		/// that only the transport can use (Windows, client certificates) do not carry over.
		/// </summary>
		internal void ConfigureSoapRequest(System.ServiceModel.Channels.Message requestMessage, System.ServiceModel.Channels.HttpRequestMessageProperty request, Uri absoluteUri, EltenoPrincipal principal)
		{
			Robustness.ValidateArgumentNotNull(nameof(request), request);
			var template = WebRequest.CreateHttp(absoluteUri);
			ConfigureWebRequest(template, principal);
			// Every header the subclass set on the unsent template, such as Authorization,
			// overwrites a header of the same name on the SOAP request; other headers already on
			// the request are kept.
			foreach (string name in template.Headers.AllKeys)
			{
				request.Headers[name] = template.Headers[name];
			}
		}

		public EltenoPrincipal Authenticate(EltenoIdentity identity)
		{
		    return Authenticate(identity, Thread.CurrentThread.CurrentCulture, Thread.CurrentThread.CurrentUICulture);
        }

        public virtual EltenoPrincipal Authenticate(EltenoIdentity identity, CultureInfo culture, CultureInfo uiCulture)
        {
            
            // Passing true means a principal that fails to log in is disposed before the exception
            // leaves Authenticate.
            return Authenticate(identity, (identityParam) => new EltenoPrincipal(identity, culture, uiCulture, null), true);
        }

		internal virtual EltenoPrincipal Authenticate(EltenoIdentity identity, PrincipalProvider provider, bool disposePrincipalOnFailedLogin)
		{
			Robustness.ValidateArgumentNotNull("identity", identity);
			Robustness.ValidateArgumentNotNull("provider", provider);

			// Login is refused for an identity already marked authenticated, because
			// SetAuthenticated is only reached after a successful login below.
			if (identity.IsAuthenticated)
			{
				Log.ErrorFormat("User '{0}' is already logged in.", identity);
				throw new InvalidOperationException("User " + identity.Name + " is already logged in.");
			}

			if (Log.IsDebugEnabled)
			{
				Log.Debug(Localization.FormatInvariant("Authenticating user '{0}'.", identity));
			}

			EltenoPrincipal principal = null;

			try
			{
				principal = provider(identity);

				return principal.Impersonate(() =>
				{
					// it is not guaranteed that the login service allows ntlm or kerberos login,
					// if this happen we need to get user information using other techniques.
					if (!LoginResponse.LoginAndSetValuesOnPrincipal(principal))
					{
						// Fallback path: the login call returns the user ID, the directory returns
						// that user's principal and all its parent groups found recursively, and
						// these set the identity's name, display name and the principal's groups
						// and roles.
						string userId = principal.GetWebService<Login.LoginService>().Login();

						UserDirectory.UserDirectoryService userDirectoryService = principal.GetWebService<UserDirectory.UserDirectoryService>();
						global::Elteno.Dxp.Services.ZalviniaSoapServices.EltenoPrincipal sfPrincipal = userDirectoryService.GetPrincipal(userId);
						if (sfPrincipal == null)
						{
							throw new AuthenticationException("Unable to load the user principal with ID " + userId + ".");
						}

						global::Elteno.Dxp.Services.ZalviniaSoapServices.GroupPrincipal[] parentgroups = userDirectoryService.GetParentGroupsRecursive(sfPrincipal);

						identity.SetName(sfPrincipal.compositeName);
						identity.SetDisplayName(sfPrincipal.displayName);

						principal.SetGroupsAndRoles(parentgroups);
					}
					// Reached on either path, so the identity counts as authenticated only once
					// the login work above has finished without throwing.
					identity.SetAuthenticated();

					if (Log.IsDebugEnabled)
					{
						Log.Debug("Authenticated user: " + principal);
					}

					// The lambda captures the parameter itself, so clearing it here stops the
					// finally block from disposing the principal being returned; an exception
					// before this line leaves the value as passed in.
					disposePrincipalOnFailedLogin = false;
					return principal;
				});
			}
			catch (FormatException ex)
			{
				Log.Warn(string.Format("Failed to authenticate user '{0}'.", identity), ex);
				throw new AuthenticationException("Failed to authenticate user '" + identity.Name + "'.", ex);
			}
			catch (EltenoHttpClientException ex)
			{
				Log.Info(string.Format("Failed to authenticate user '{0}': {1}.", identity, ex.Message), ex);
				Log.Info(Localization.FormatInvariant("Failed to authenticate user '{0}': {1}", identity, ex.Message));
				// Only a 401 becomes an AuthenticationException; other HTTP failures, such as a
				// 500, are rethrown unchanged.
				if (ex.HttpStatus == HttpStatusCode.Unauthorized)
				{
					throw new AuthenticationException("Could not authenticate user '" + identity.Name + "'.", ex);
				}

				throw;
			}
			catch (ServiceException ex)
			{
				Log.Info(string.Format("Failed to authenticate user '{0}': {1}.", identity, ex.Message), ex);
				HttpStatusCode httpStatus;
				// Same 401 rule for service faults, whose HTTP status is read from the exception
				// when it carries one.
				if (EltenoHttpClient.TryGetHttpStatusCode(ex, out httpStatus) &&
					httpStatus == HttpStatusCode.Unauthorized)
				{
					throw new AuthenticationException("Could not authenticate user '" + identity.Name + "'.", ex);
				}

				throw;
			}
			catch (Exception ex)
			{
				Log.Warn(string.Format("Failed to authenticate user '{0}'.", identity), ex);
				throw;
			}
			finally
			{
				// principal is still null here if the provider itself threw.
				if (disposePrincipalOnFailedLogin)
				{
					principal?.Dispose();
				}
			}
		}

		public virtual bool HasLogout()
		{
			return true;
		}

		public virtual void TryLogout(EltenoIdentity identity, bool keepRefreshToken = false)
		{
			// Logout acts on the thread's current principal, not on one found from identity; a
			// different name only logs a warning, and the current principal is still logged out.
			EltenoPrincipal currentPrincipal = EltenoPrincipal.Current;

			if (Log.IsDebugEnabled)
			{
				Log.Debug($"Logging out '{identity}' ({currentPrincipal?.Identity}).");
			}

			EltenoPrincipal principal = currentPrincipal;
			if (principal == null)
			{
				Log.Info(string.Format("Cannot logout '{0}' from server, since current principal is null.", identity));
				identity?.SetUnAuthorized();
				return;
			}

			if (identity != null && principal.Identity.Name != identity.Name)
			{
				Log.Warn(string.Format("Logout '{0}' it is not the same identity '{1}'.", identity, principal.Identity));
			}

			// Locking the principal stops two logouts of the same principal from calling the
			// logout service at the same time.
			lock (principal)
			{
				try
				{
					if (principal.Identity.IsAuthenticated)
					{
						principal.GetWebService<Login.LoginService>().Logout();
					}
					else
					{
						Log.Info(string.Format("User '{0}' already logged out from server.", principal.Identity));
					}
				}
				catch (Exception ex)
				{
					Log.Info(string.Format("Failed to logout user '{0}'.", currentPrincipal), ex);
				}
				identity?.SetUnAuthorized();
			}
		}
	}
}
