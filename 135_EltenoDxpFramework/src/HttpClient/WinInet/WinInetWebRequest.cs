/*
 * Supplies the WinInet-specific parts of a request. Responses come from WinInetWebResponse, the
 * .NET cache level is turned into WinInet request flags, and cookie lookup goes to the client's
 * static helper with the request's absolute URI.
 */
using System;
using System.Net;
using System.Net.Cache;
using log4net;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.HttpClient.WinInet
{
    [FriendVisible(false)]
    internal sealed class WinInetWebRequest : NativeWebRequest
    {
        public WinInetWebRequest(WinInetClient httpClient, Uri uri)
            : base(httpClient, uri)
        {
        }

        public WinInetWebRequest(WinInetClient httpClient, string uri) : base(httpClient, uri)
        {
        }

        protected override WebResponse GetResponseCore()
        {
            return new WinInetWebResponse(HttpClient, this);
        }

        /// <summary>
        /// Each level maps to WinInet request flags. Default and any level not listed give 0, which
        /// leaves the cache behaviour up to WinInet.
        /// </summary>
        protected override long TranslateCachePolicy(RequestCacheLevel cacheLevel)
        {
            NativeMethods.Flags flags = 0;
            switch (cacheLevel)
            {
                case RequestCacheLevel.BypassCache:
                    flags = NativeMethods.Flags.Reload | NativeMethods.Flags.PragmaNoCache;
                    break;

                case RequestCacheLevel.CacheIfAvailable:
                    flags = NativeMethods.Flags.CacheIfNetFail;
                    break;

                case RequestCacheLevel.CacheOnly:
                    flags = NativeMethods.Flags.RequestFromCache;
                    break;

                case RequestCacheLevel.NoCacheNoStore:
                    flags = NativeMethods.Flags.NoCacheWrite | NativeMethods.Flags.PragmaNoCache;
                    break;

                case RequestCacheLevel.Reload:
                    flags = NativeMethods.Flags.Reload;
                    break;

                case RequestCacheLevel.Revalidate:
                    flags = NativeMethods.Flags.Resynchronize;
                    break;

                case RequestCacheLevel.Default:
                    break;
            }
            return (int)flags;
        }

        /// <summary>
        /// Uses the plain lookup, which does not pass the HttpOnly flag that TryGetCookiesEx uses;
        /// this matches ExcludeHttpOnlyCookies always reporting true.
        /// </summary>
        public override bool TryGetCookies(out string cookieString)
        {
            return WinInetClient.TryGetCookies(RequestUri.AbsoluteUri, out cookieString);
        }

        public override bool ExcludeHttpOnlyCookies
        {
            get
            {
                return true;
            }
        }
    }
}
