using System;
using System.Net;
using System.Net.Cache;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Services
{
	/// <summary>
	/// Generic web interface suitable for sending HTTP web requests.
	/// This class facilitates sending HTTP web requests while taking
	/// connection prompting settings, cookies, and other meta information into account.
	/// </summary>
	internal interface INativeWebRequest
	{
		/// <summary>
		/// Gets a value indicating if the request pompting is enabled.
		/// </summary>
		bool IsPromting { get; }

		/// <summary>
		/// Gets a value indicating if Http only cookies should be excluded.
		/// </summary>
		bool ExcludeHttpOnlyCookies { get; }

		/// <summary>
		/// Gets the uri for the web request. Typically used to extracts cookie information.
		/// </summary>
		Uri RequestUri { get; }

		/// <summary>
		/// Try to get cookies from the web request.
		/// </summary>
		/// <param name="cookieString">Cookie collection in durable string format.</param>
		/// <returns>True if the web request contains cookies; otherwise false.</returns>
		bool TryGetCookies(out string cookieString);
	}

	/// <summary>
	/// The web response from a sent <see cref="INativeWebRequest"/>.
	/// This class is used to retrieve additional web response information
	/// from a web response.
	/// </summary>
	internal interface INativeWebResponse
	{
		/// <summary>
		/// Gets the URI of the <see cref="INativeWebResponse"/>.
		/// </summary>
		Uri ResponseUri { get; }

		/// <summary>
		/// Gets the status code of the <see cref="INativeWebResponse"/>.
		/// </summary>
		HttpStatusCode StatusCode { get; }

		/// <summary>
		/// Gets a <see cref="CookieCollection" /> from the <see cref="INativeWebResponse" />.
		/// </summary>
		CookieCollection Cookies { get; }

		/// <summary>
		/// Tries to get a cookie from the <see cref="INativeWebResponse" />.
		/// </summary>
		/// <param name="cookieString">Cookie collection in durable string format.</param>
		/// <returns>True if the service response contained a cookie.</returns>
		bool TryGetCookies(out string cookieString);
	}
}
