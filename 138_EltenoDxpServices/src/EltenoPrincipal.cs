using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.Http;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Services
{
	/// <summary>
	/// A user signed in to the server: the identity, the cultures the server answers in, the
	/// session cookies, the roles and the licence names the server gave, and the web
	/// service clients that act for the user. Code acts as a principal by running inside
	/// <see cref="Impersonate{T}(Func{T})"/>, which makes it the thread's <see cref="Current"/>.
	/// </summary>
	internal class EltenoPrincipal : IPrincipal, IDisposable
	{
		private readonly object syncRoot = new object();

		private readonly Dictionary<Type, object> webServices = new Dictionary<Type, object>();

		private readonly HashSet<Role> roles = new HashSet<Role>();

		private readonly List<string> groups = new List<string>();

		private Dictionary<string, string[]> temporaryLicenseCacheData;

		private bool disposed;

		/// <summary>
		/// Creates a principal for an identity.
		/// </summary>
		/// <param name="identity">The identity, signed in or not.</param>
		/// <param name="culture">The culture the user formats values in.</param>
		/// <param name="uiCulture">The language the server should answer in.</param>
		/// <param name="cookieContext">The cookies to share with another principal of the same session, or null for new ones.</param>
		public EltenoPrincipal(EltenoIdentity identity, CultureInfo culture, CultureInfo uiCulture, CookieContext cookieContext)
		{
			Robustness.ValidateArgumentNotNull(nameof(identity), identity);

			EltenoIdentity = identity;
			Culture = culture ?? CultureInfo.CurrentCulture;
			UiCulture = uiCulture ?? CultureInfo.CurrentUICulture;
			CookieContext = cookieContext ?? new CookieContext();
		}

		/// <summary>
		/// The principal the current thread acts as, or null when it is no <see cref="EltenoPrincipal"/>.
		/// </summary>
		public static EltenoPrincipal Current => Thread.CurrentPrincipal as EltenoPrincipal;

		/// <summary>
		/// The principal the current thread acts as.
		/// </summary>
		/// <exception cref="InvalidOperationException">The thread acts as no <see cref="EltenoPrincipal"/>.</exception>
		public static EltenoPrincipal CurrentNotNull
		{
			get
			{
				var current = Current;
				if (current == null)
				{
					throw new InvalidOperationException($"The current principal '{CurrentIPrincipal}' is no Elteno principal.");
				}

				return current;
			}
		}

		/// <summary>
		/// The thread's principal whatever its type, for logging.
		/// </summary>
		public static IPrincipal CurrentIPrincipal => Thread.CurrentPrincipal;

		/// <summary>
		/// The identity of the principal.
		/// </summary>
		public EltenoIdentity EltenoIdentity { get; }

		/// <summary>
		/// The identity of the principal.
		/// </summary>
		public IIdentity Identity => EltenoIdentity;

		/// <summary>
		/// Whether the principal is anonymous: its identity has not been authenticated.
		/// </summary>
		public bool IsAnonymous => !EltenoIdentity.IsAuthenticated;

		/// <summary>
		/// The culture the user formats values in.
		/// </summary>
		public CultureInfo Culture { get; }

		/// <summary>
		/// The language the server answers the user in.
		/// </summary>
		public CultureInfo UiCulture { get; private set; }

		/// <summary>
		/// The Accept-Language header value for <see cref="UiCulture"/>, e.g. "sv-SE, sv;q=0.9";
		/// English for the invariant culture.
		/// </summary>
		public string HttpAcceptLanguageHeader
		{
			get
			{
				var culture = UiCulture;
				if (string.IsNullOrEmpty(culture.Name))
				{
					return "en";
				}

				var parent = culture.Parent;
				return string.IsNullOrEmpty(parent.Name) || parent.Name == culture.Name
					? culture.Name
					: culture.Name + ", " + parent.Name + ";q=0.9";
			}
		}

		/// <summary>
		/// The cookies of the user's server sessions.
		/// </summary>
		public CookieContext CookieContext { get; }

		/// <summary>
		/// The name of the named-user licence or subscription the server gave the user, or null.
		/// </summary>
		public string UserLicenseName { get; set; }

		/// <summary>
		/// The display name of <see cref="UserLicenseName"/>, or null.
		/// </summary>
		public string UserLicenseDisplayName { get; set; }

		/// <summary>
		/// Runs <paramref name="action"/> with <paramref name="principal"/> as the thread's principal.
		/// </summary>
		public static void Impersonate(EltenoPrincipal principal, Action action)
		{
			Robustness.ValidateArgumentNotNull(nameof(principal), principal);
			Robustness.ValidateArgumentNotNull(nameof(action), action);

			principal.Impersonate<object>(() =>
			{
				action();
				return null;
			});
		}

		/// <summary>
		/// Runs <paramref name="function"/> with this principal as the thread's principal, and puts
		/// the thread's previous principal back afterwards, also when it throws.
		/// </summary>
		/// <returns>What <paramref name="function"/> returns.</returns>
		public T Impersonate<T>(Func<T> function)
		{
			Robustness.ValidateArgumentNotNull(nameof(function), function);

			var previous = Thread.CurrentPrincipal;
			Thread.CurrentPrincipal = this;
			try
			{
				return function();
			}
			finally
			{
				Thread.CurrentPrincipal = previous;
			}
		}

		/// <summary>
		/// Replaces the value of the server session cookie in a Cookie header with its hash, so the
		/// header can be logged without giving away the session.
		/// </summary>
		/// <param name="cookieHeader">The Cookie header, e.g. "JSESSIONID=ABC; XSRF-TOKEN=1".</param>
		/// <returns>The header with the session id hashed; null or empty as given.</returns>
		public static string HashServerSessionIdInCookieHeader(string cookieHeader)
		{
			if (string.IsNullOrEmpty(cookieHeader))
			{
				return cookieHeader;
			}

			var cookies = cookieHeader.Split(';').Select(cookie =>
			{
				var trimmed = cookie.Trim();
				var separator = trimmed.IndexOf('=');
				if (separator > 0 && string.Equals(trimmed.Substring(0, separator).Trim(), CookieContext.ServerSessionCookieName, StringComparison.OrdinalIgnoreCase))
				{
					return trimmed.Substring(0, separator + 1) + Cryptography.GetHash(trimmed.Substring(separator + 1));
				}

				return trimmed;
			});

			return string.Join("; ", cookies);
		}

		/// <summary>
		/// The cookies the principal sends to <paramref name="requestUri"/>, with the session id hashed.
		/// </summary>
		public string GetCookiesLogString(Uri requestUri)
		{
			Robustness.ValidateArgumentNotNull(nameof(requestUri), requestUri);

			return CookieContext.GetLogString(requestUri);
		}

		/// <summary>
		/// The name of the user the current thread acts as, or null when it acts as no <see cref="EltenoPrincipal"/>.
		/// </summary>
		public static string CurrentEltenoPrincipalName => Current?.Identity.Name;

		/// <summary>
		/// The display name of the current user, or null when no principal is set.
		/// </summary>
		public static string CurrentDisplayName => Current?.EltenoIdentity.DisplayName;

		/// <summary>
		/// The domain of the user: the part before '\\' of a "DOMAIN\\user" name, else empty.
		/// </summary>
		public string Domain
		{
			get
			{
				string name = EltenoIdentity.Name ?? string.Empty;
				int separator = name.IndexOf('\\');
				return separator > 0 ? name.Substring(0, separator) : string.Empty;
			}
		}

		/// <summary>
		/// The names of the groups the server lists the user in (see <see cref="SetGroupsAndRoles(IEnumerable{ValueTuple{string, string}})"/>).
		/// </summary>
		public ICollection<string> Groups
		{
			get
			{
				lock (this.syncRoot)
				{
					return this.groups.ToList();
				}
			}
		}

		/// <summary>
		/// Sets the language the server should answer in.
		/// </summary>
		public void SetUiCulture(CultureInfo uiCulture)
		{
			Robustness.ValidateArgumentNotNull(nameof(uiCulture), uiCulture);
			UiCulture = uiCulture;
		}

		/// <summary>
		/// Describes a principal for a log line: its type, user name and authentication type.
		/// </summary>
		public static string GetPrincipalInfo(IPrincipal principal)
		{
			if (principal == null)
			{
				return "(none)";
			}

			var identity = principal.Identity;
			return principal.GetType().FullName + " " + (identity == null ? "(no identity)" : identity.Name + " (" + identity.AuthenticationType + ", authenticated: " + identity.IsAuthenticated + ")");
		}

		/// <summary>
		/// The cookies the principal sends to <paramref name="requestUri"/>.
		/// </summary>
		public CookieCollection GetCookies(Uri requestUri)
		{
			return CookieContext.GetCookies(requestUri);
		}

		/// <summary>
		/// Keeps the cookies that <paramref name="response"/> sets (its Set-Cookie header).
		/// </summary>
		public void SetCookies(WebResponse response)
		{
			Robustness.ValidateArgumentNotNull(nameof(response), response);
			if (response.ResponseUri == null)
			{
				return;
			}

			CookieContext.SetCookies(response.ResponseUri, response.Headers?[HttpResponseHeader.SetCookie]);
		}

		/// <summary>
		/// The value of a Cookie header carrying <paramref name="cookies"/>, e.g. "a=1; b=2"; empty when there are none.
		/// </summary>
		public static string GetCookieString(CookieCollection cookies, bool excludeHttpOnlyCookies)
		{
			if (cookies == null)
			{
				return string.Empty;
			}

			return string.Join("; ", cookies.Cast<Cookie>()
				.Where(cookie => cookie != null && !cookie.Expired && !(excludeHttpOnlyCookies && cookie.HttpOnly))
				.Select(cookie => cookie.Name + "=" + cookie.Value));
		}

		/// <summary>
		/// Describes a cookie for a log line, with the session id hashed.
		/// </summary>
		public static string GetCookieLogString(Cookie cookie)
		{
			return CookieContext.GetCookieLogString(cookie);
		}

		/// <summary>
		/// Gets the client of a web service that acts for this principal, created on first use and
		/// then kept until the principal is disposed. A client is created through its constructor
		/// taking the principal, or taking the server and the principal. Must be called while
		/// impersonating this principal.
		/// </summary>
		/// <typeparam name="TService">The client type.</typeparam>
		public TService GetWebService<TService>() where TService : class
		{
			lock (this.syncRoot)
			{
				if (this.disposed)
				{
					throw new ObjectDisposedException(ToString());
				}

				if (!this.webServices.TryGetValue(typeof(TService), out var service))
				{
					service = CreateWebService(typeof(TService));
					this.webServices.Add(typeof(TService), service);
				}

				return (TService)service;
			}
		}

		/// <summary>
		/// Sets the roles from the groups the user directory lists the user in: the groups that are
		/// built-in roles.
		/// </summary>
		public void SetGroupsAndRoles(GroupPrincipal[] parentGroups)
		{
			SetGroupsAndRoles((parentGroups ?? new GroupPrincipal[0]).Where(g => g != null).Select(g => (g.name, g.domainName)));
		}

		/// <summary>
		/// Sets the roles from the groups the server lists the user in, as name and domain: the
		/// groups that are built-in roles.
		/// </summary>
		public void SetGroupsAndRoles(IEnumerable<(string Name, string Domain)> parentGroups)
		{
			Robustness.ValidateArgumentNotNull(nameof(parentGroups), parentGroups);

			lock (this.syncRoot)
			{
				this.roles.Clear();
				this.groups.Clear();
				foreach (var group in parentGroups)
				{
					if (!string.IsNullOrEmpty(group.Name))
					{
						this.groups.Add(group.Name);
					}
					if (Role.TryGetRole(group.Name, out var role))
					{
						this.roles.Add(role);
					}
				}
			}
		}

		/// <summary>
		/// Whether the user is in the role, by the role's name.
		/// </summary>
		public bool IsInRole(string role)
		{
			return Role.TryGetRole(role, out var knownRole) && IsInRole(knownRole);
		}

		/// <summary>
		/// Whether the user is in the role.
		/// </summary>
		public bool IsInRole(Role role)
		{
			lock (this.syncRoot)
			{
				return role != null && this.roles.Contains(role);
			}
		}

		/// <summary>
		/// Keeps the licences the server sent at sign-in (licence name to its disabled functions)
		/// until <see cref="GetAndClearTemporaryLicenseCacheData"/> takes them.
		/// </summary>
		public void SetTemporaryLicenseCacheData(Dictionary<string, string[]> licenses)
		{
			lock (this.syncRoot)
			{
				this.temporaryLicenseCacheData = licenses;
			}
		}

		/// <summary>
		/// Takes the licences the server sent at sign-in, or null if none were kept or they were
		/// taken already.
		/// </summary>
		public Dictionary<string, string[]> GetAndClearTemporaryLicenseCacheData()
		{
			lock (this.syncRoot)
			{
				var licenses = this.temporaryLicenseCacheData;
				this.temporaryLicenseCacheData = null;
				return licenses;
			}
		}

		/// <summary>
		/// Disposes the web service clients and the per-principal HTTP resources.
		/// </summary>
		public void Dispose()
		{
			object[] services;
			lock (this.syncRoot)
			{
				if (this.disposed)
				{
					return;
				}

				this.disposed = true;
				services = this.webServices.Values.ToArray();
				this.webServices.Clear();
			}

			foreach (var service in services.OfType<IDisposable>())
			{
				service.Dispose();
			}

			EltenoHttpRequest.DisposePerPrincipalResources(this);
		}

		/// <summary>
		/// Returns the identity, for logging.
		/// </summary>
		public override string ToString()
		{
			return "EltenoPrincipal: " + EltenoIdentity;
		}

		private object CreateWebService(Type serviceType)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

			var constructor = serviceType.GetConstructor(flags, null, new[] { typeof(EltenoPrincipal) }, null);
			if (constructor != null)
			{
				return Invoke(constructor, this);
			}

			constructor = serviceType.GetConstructor(flags, null, new[] { typeof(ServerInformation), typeof(EltenoPrincipal) }, null);
			if (constructor != null)
			{
				return Invoke(constructor, Servers.GetAnyServerInformation(), this);
			}

			throw new ArgumentException(Localization.FormatInvariant("Type {0} has no constructor taking an EltenoPrincipal, or a ServerInformation and an EltenoPrincipal.", serviceType));
		}

		private static object Invoke(ConstructorInfo constructor, params object[] arguments)
		{
			try
			{
				return constructor.Invoke(arguments);
			}
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				// The client's own exception, not the reflection wrapper, reaches the caller.
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}
	}
}
