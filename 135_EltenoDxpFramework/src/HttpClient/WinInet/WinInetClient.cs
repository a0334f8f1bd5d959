/*
 * Wraps WinInet as the native HTTP client. The constructor raises the process-wide per-server and
 * per-proxy connection limits. OpenSession opens a session handle and applies decoding, HTTP/2,
 * behaviour-suppression and HSTS options to it, and the base type then gets connections and
 * requests through CreateConnection and CreateCore. Static helpers read and write WinInet's cookie
 * store by URL and are shared with the request type. The client identifier is built lazily from
 * the loaded wininet.dll file version, falling back to the version WinInet reports about itself.
 */
using System;
using System.Collections.Immutable;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Cache;
using System.Runtime.InteropServices;
using System.Text;
using log4net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.HttpClient.WinInet
{
    [FriendVisible(false)]
    internal sealed class WinInetClient : NativeHttpClient
    {
        /// <summary>
        /// Both flags are read once, when the type initializes, so a settings change made after
        /// that does not reach sessions opened later.
        /// </summary>
        private static readonly bool Http2Enabled = ServicesSettings.Instance.Http2Enabled;
        private static readonly bool HstsEnabled = ServicesSettings.Instance.HstsEnabled;

        private string winInetVersion;
        /// <summary>
        /// Starts true and is cleared only when OpenSession fails to enable decoding; callers see
        /// it through HttpDecodingEnabled.
        /// </summary>
        private bool httpDecodingEnabled = true;

        private static readonly ILog Log = LogManager.GetLogger(typeof(WinInetClient));

        /// <summary>
        /// Sets limits process-wide, on the null handle, so the limits apply to every WinInet
        /// session in the process and not just this client.
        /// </summary>
        [FriendVisible(true)]
        internal static class MaxHttpConnectionsHelper
        {
            /// <summary>
            /// The same value is written to MaxConnsPerServer, MaxConnsPer10Server and
            /// MaxConnsPerProxy.
            /// </summary>
            public const int NoOfHttpConnections = 8;

            private static ILog log = LogManager.GetLogger(typeof(MaxHttpConnectionsHelper));

            internal static void SetMaxConnections()
            {
                // Any exception from logging or the native calls is caught and logged as a
                // warning, so a failure here never stops a client from being constructed.
                try
                {
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("Set the no of connections to: {0}", NoOfHttpConnections);
                    }
                    SetOptions(NativeMethods.Option.MaxConnsPerServer, NoOfHttpConnections);
                    SetOptions(NativeMethods.Option.MaxConnsPer10Server, NoOfHttpConnections);
                    SetOptions(NativeMethods.Option.MaxConnsPerProxy, NoOfHttpConnections);
                    // The values are read back after the writes to log what WinInet actually kept,
                    // which can differ from what was requested.
                    LogOptionsValue(NativeMethods.Option.MaxConnsPerServer);
                    LogOptionsValue(NativeMethods.Option.MaxConnsPer10Server);
                    LogOptionsValue(NativeMethods.Option.MaxConnsPerProxy);
                }
                catch (Exception e)
                {
                    log.Warn("Cannot set WinInet options.", e);
                }
            }

            private static void SetOptions(NativeMethods.Option option, int value)
            {
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("Setting {0} to {1}.", option, value);
                }

                // The zero handle targets WinInet's global settings, and 4 is the byte length of
                // the int that BitConverter.GetBytes produces. A refused option is logged at info
                // level with the Win32 error and otherwise ignored.
                if (!NativeMethods.InternetSetOption(new IntPtr(0),
                            option, BitConverter.GetBytes(value), 4))
                {
                    log.InfoFormat("Could not set {0} since {1}.",
                        option, Marshal.GetLastWin32Error());
                }
            }

            private static void LogOptionsValue(NativeMethods.Option option)
            {
                var value = 0;
                // In/out size of the int being read. It is logged on failure because WinInet may
                // write back the size it needed.
                var maxConnBuf = 4;
                if (!NativeMethods.InternetQueryOption(IntPtr.Zero, option, ref value, ref maxConnBuf))
                {
                    log.InfoFormat("Could not get {0} since {1} length {2}.",
                        option, Marshal.GetLastWin32Error(), maxConnBuf);
                    return;
                }

                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("{0} is now set to {1}.", option, value);
                }
            }
        }

        public WinInetClient()
        {
            // Runs on every construction, so the same global limits are applied again each time a
            // client is created.
            MaxHttpConnectionsHelper.SetMaxConnections();
        }

        /// <summary>
        /// Uses a two-call pattern: the first call has no buffer and only reports the needed size,
        /// and its return value is not checked. When that size stays 0, the method returns true
        /// with an empty string, so "no cookies" and a failed size query look the same to callers.
        /// Only the second, buffered call can make it return false, and then cookieString is null.
        /// </summary>
        internal static bool TryGetCookies(string url, out string cookieString)
        {
            var bytes = 0;
            var cookieBuf = new StringBuilder();
            NativeMethods.InternetGetCookie(url, null, null, ref bytes);
            if (bytes > 0)
            {
                cookieBuf.EnsureCapacity(bytes);
                if (!NativeMethods.InternetGetCookie(url, null, cookieBuf, ref bytes))
                {
                    var error = Marshal.GetLastWin32Error();
                    Log.InfoFormat(CultureInfo.InvariantCulture, "Failed to retrieve cookies for {0}, reason {1}.", url, error);
                    cookieString = null;
                    return false;
                }
            }
            cookieString = cookieBuf.ToString();
            return true;
        }

        /// <summary>
        /// Same two-call pattern as TryGetCookies, but it passes InternetCookieHttpOnly so HttpOnly
        /// cookies are included in the result. A failed buffered read is logged as a warning rather
        /// than at info level.
        /// </summary>
        internal static bool TryGetCookiesEx(string url, out string cookieString)
        {
            var numCookieBytes = 0;
            var cookieBuf = new StringBuilder();
            NativeMethods.InternetGetCookieEx(url, null, null, ref numCookieBytes, NativeMethods.CookieFlags.InternetCookieHttpOnly, IntPtr.Zero);
            if (numCookieBytes > 0)
            {
                cookieBuf.EnsureCapacity(numCookieBytes);
                if (!NativeMethods.InternetGetCookieEx(url, null, cookieBuf, ref numCookieBytes, NativeMethods.CookieFlags.InternetCookieHttpOnly, IntPtr.Zero))
                {
                    var error = Marshal.GetLastWin32Error();
                    Log.WarnFormat(CultureInfo.InvariantCulture, "Failed to retrieve cookies (ex) for {0}, reason {1}.", url, error);
                    cookieString = null;
                    return false;
                }
            }
            cookieString = cookieBuf.ToString();
            return true;
        }

        /// <summary>
        /// Only the cookie's name and value are handed to WinInet, and the HttpOnly flag is carried
        /// over as a cookie flag. Any returned state other than CookieStateAccept is logged and
        /// reported as false.
        /// </summary>
        internal static bool SetCookiesEx(string url, Cookie cookie)
        {
            var flags = NativeMethods.CookieFlags.InternetCookieNone;
            if (cookie.HttpOnly)
            {
                flags = NativeMethods.CookieFlags.InternetCookieHttpOnly;
            }

            var cookieState = NativeMethods.InternetSetCookieEx(url, cookie.Name, cookie.Value, flags, IntPtr.Zero);
            if (cookieState != NativeMethods.InternetCookieState.CookieStateAccept)
            {
                Log.WarnFormat(CultureInfo.InvariantCulture, "Could not set cookie {0} for url {1} reason {2}", cookie.Name, url, cookieState);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Does nothing but log when no session is open. Otherwise it sends EndBrowserSession with
        /// no buffer on the session handle and logs whether WinInet accepted it, without throwing.
        /// </summary>
        internal override void EndBrowserSession()
        {
            if (IntPtr.Zero == SessionHandle)
            {
                Log.Debug("No session handle when trying to clear browser session");
                return;
            }

            if (NativeMethods.InternetSetOption(
                    SessionHandle,
                    NativeMethods.Option.EndBrowserSession,
                    (string)null,
                    0))
            {
                Log.Debug("Cleared browser session");
            }
            else
            {
                Log.InfoFormat(CultureInfo.InvariantCulture, "Could not end browser session, error={0}", Marshal.GetLastWin32Error());
            }
        }

        /// <summary>
        /// The options are applied to the new handle before it is returned, so they are in place
        /// before any connection is created from it. Each option WinInet refuses is logged and
        /// skipped. Only a failed decoding option changes state, by clearing httpDecodingEnabled.
        /// </summary>
        protected override IntPtr OpenSession()
        {
            var sessionHandle = NativeMethods.InternetOpen(ToString(), NativeMethods.OpenType.Preconfigured, null, null, 0);

            // Each option value here uses the same encoding: the int from BitConverter.GetBytes
            // with a length of 4 bytes.
            if (!NativeMethods.InternetSetOption(sessionHandle, NativeMethods.Option.HttpDecoding, BitConverter.GetBytes(1), 4))
            {
                httpDecodingEnabled = false;
                Log.InfoFormat("Failed to enable http decoding, error = '{0}'", Marshal.GetLastWin32Error());
            }

            if (Http2Enabled)
            {
                if (!NativeMethods.InternetSetOption(sessionHandle, NativeMethods.Option.EnableHttpProtocol,
                    BitConverter.GetBytes(2), 4))
                {
                    Log.InfoFormat("Failed to enable HTTP/2 on session, error = '{0}'", Marshal.GetLastWin32Error());
                }
                else
                {
                    Log.Debug("Enabled HTTP/2 on session");
                }
            }
            else
            {
                Log.Debug("HTTP/2 not enabled in settings");
            }

            if (!NativeMethods.InternetSetOption(sessionHandle, NativeMethods.Option.SuppressBehavior,
                    BitConverter.GetBytes(3), 4))
            {
                Log.InfoFormat("Failed to disable persistence of cookies, error = '{0}'", Marshal.GetLastWin32Error());
            }

            if (HstsEnabled)
            {
                if (!NativeMethods.InternetSetOption(sessionHandle, NativeMethods.Option.Hsts,
                        BitConverter.GetBytes(1), 4))
                {
                    // The Win32 error is fetched and logged only when debug logging is on, so an
                    // HSTS failure leaves no trace at other log levels.
                    if (Log.IsDebugEnabled)
                    {
                        var e = Marshal.GetLastWin32Error();
                        Log.Debug("Failed to set HTTP Strict Transport Security (HSTS), reason:" + e);
                    }
                }
                else
                {
                    Log.Debug("HTTP Strict Transport Security (HSTS) set on session:" + sessionHandle);
                }
            }
            else
            {
                Log.Debug("HSTS not enabled in settings");
            }
            return sessionHandle;
        }

        protected override NativeHttpConnection CreateConnection(IntPtr sessionHandle, Uri uri)
        {
            return new WinInetConnection(sessionHandle, uri);
        }

        public override bool HttpDecodingEnabled
        {
            get { return httpDecodingEnabled; }
        }

        /// <summary>
        /// Returns WinInet's close result instead of throwing, which leaves the caller to decide
        /// how to treat a failed close.
        /// </summary>
        protected override bool EndSession(IntPtr sessionHandle)
        {
            return NativeMethods.InternetCloseHandle(sessionHandle);
        }

        public override bool IsInteractive
        {
            get { return true; }
        }

        protected override string ClientIdentifier
        {
            get
            {
                if (string.IsNullOrEmpty(winInetVersion))
                {
                    winInetVersion = GetWinInetVersionString();
                }
                return "WinInet/" + winInetVersion;
            }
        }

        /// <summary>
        /// isInternalRequest is not used; every request is a WinInetWebRequest bound to this
        /// client.
        /// </summary>
        protected override WebRequest CreateCore(Uri uri, bool isInternalRequest)
        {
            return new WinInetWebRequest(this, uri);
        }

        private static string GetWinInetVersionString()
        {
            // Try to get version from wininet.dll, fallback to internet options.
            var versionInfo = default(NativeMethods.InternetVersionInfo);
            var bufferSize = Marshal.SizeOf(typeof(NativeMethods.InternetVersionInfo));
            // This query must succeed even though its result is used only as the fallback. When it
            // fails, the method throws before any module is examined.
            if (!NativeMethods.InternetQueryOption(
                    IntPtr.Zero,
                    NativeMethods.Option.Version,
                    ref versionInfo,
                    ref bufferSize))
            {
                throw ExceptionHelper.NativeException("Could not parse WinInet version.");
            }

            using (var process = Process.GetCurrentProcess())
            {
                // The first loaded module whose path ends in wininet.dll supplies the four-part
                // file version. If none matches, or reading it raises IOException, the loop ends
                // and the major.minor fallback below is returned.
                foreach (ProcessModule module in process.Modules)
                {
                    if (module.FileName.EndsWith("wininet.dll", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            var info = FileVersionInfo.GetVersionInfo(module.FileName);
                            return Localization.FormatInvariant(
                                    "{0}.{1}.{2}.{3}",
                                    info.FileMajorPart,
                                    info.FileMinorPart,
                                    info.FileBuildPart,
                                    info.FilePrivatePart);
                        }
                        catch (System.IO.IOException)
                        {
                            // Module changed since we first enumerated - continue to fallback.
                            break;
                        }
                    }
                }
            }

            return Localization.FormatInvariant(
                    "{0}.{1}",
                    versionInfo.majorVersion,
                    versionInfo.minorVersion);
        }
    }
}
