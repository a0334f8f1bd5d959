using System.Net;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.HttpClient.WinHttp
{
	/// <summary>
	/// Implements HTTP using WinHTTP
	/// </summary>
	[FriendVisible(false)]
	internal sealed class WinHttpWebRequest : NativeWebRequest
	{
		/// <summary>
		/// Creates an instance of the WinHttpWebRequest class.
		/// </summary>
		/// <param name="httpClient">WinHttpClient to use.</param>
		/// <param name="uri">The URI to make a request to.</param>
		public WinHttpWebRequest(WinHttpClient httpClient, System.Uri uri)
			: base(httpClient, uri)
		{
		}

		/// <summary>
		/// Creates an instance of the WinHttpWebRequest class.
		/// </summary>
		/// <param name="httpClient">WinHttpClient to use.</param>
		/// <param name="uri">The URI to make a request to.</param>
		public WinHttpWebRequest(WinHttpClient httpClient, string uri)
			: base(httpClient, uri)
		{
		}

		/// <summary>
		/// Gets the response to the request.
		/// </summary>
		/// <returns>A WebResponse.</returns>
		protected override WebResponse GetResponseCore()
		{
			return new WinHttpWebResponse(HttpClient, this);
		}

		/// <summary>
		/// Translate cache policys.
		/// </summary>
		/// <param name="cacheLevel">The cache level.</param>
		/// <returns>The flags that match the wanted cache level.</returns>
		protected override long TranslateCachePolicy(System.Net.Cache.RequestCacheLevel cacheLevel)
		{
			// Zero means no flags, which is the result for NoCacheNoStore and for any level not
			// listed.
			var flags = (NativeMethods.Flags)0;

			switch (cacheLevel)
			{
				// BypassCache and Reload both map to bypassing only the proxy cache.
				case System.Net.Cache.RequestCacheLevel.BypassCache:
					flags = NativeMethods.Flags.BypassProxyCache;
					break;

				case System.Net.Cache.RequestCacheLevel.Reload:
					flags = NativeMethods.Flags.BypassProxyCache;
					break;

				case System.Net.Cache.RequestCacheLevel.NoCacheNoStore:
					break;
			}

			// Narrowed to int before widening to long, so the flag values must fit in 32 bits.
			return (int)flags;
		}

		/// <summary>
		/// Attempt to retrieve the cookie string.
		/// </summary>
		/// <param name="cookieString">The cookie string.</param>
		/// <returns>True if current cookie could be retrieved.</returns>
		public override bool TryGetCookies(out string cookieString)
		{
			// Cookies are not available from this request type, so callers always get null and
			// false.
			cookieString = null;
			return false;
		}

		/// <summary>
		/// Gets a value indicating if HttpOnly cookies are excluded.
		/// </summary>
		public override bool ExcludeHttpOnlyCookies
		{
			get
			{
				return false;
			}
		}
	}
}
