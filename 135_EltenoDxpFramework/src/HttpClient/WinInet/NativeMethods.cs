using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace Elteno.Dxp.Framework.HttpClient.WinInet
{
	/// <summary>
	/// P/Invoke declarations of wininet.dll (and user32.dll for the dialog parent), with the structures and
	/// constants used by the WinInet client. Only available on Windows; <see cref="WinInetClient"/> is
	/// chosen only there.
	/// </summary>
	internal static class NativeMethods
	{
		private const string WinInetDll = "wininet.dll";
		private const string User32Dll = "user32.dll";

		/// <summary>
		/// WinINet error codes (ERROR_INTERNET_*, ERROR_HTTP_*) and the Win32 errors that WinINet calls report.
		/// </summary>
		internal enum Error
		{
			Success = 0,
			InvalidHandle = 6,
			InternetBufferTooSmall = 122,
			Canceled = 1223,
			InternetTimeout = 12002,
			InternetNameNotResolved = 12007,
			InternetInvalidOperation_LoginFailure = 12015,
			InternetCannotConnect = 12029,
			InternetConnectionReset = 12031,
			InternetForceRetry = 12032,
			InternetInvalidProxyRequest = 12033,
			InternetNeedUi = 12034,
			InternetHandleExists = 12036,
			InternetSecCertDateInvalid = 12037,
			InternetSecCertCnInvalid = 12038,
			InternetHttpToHttpsOnRedir = 12039,
			InternetHttpsToHttpOnRedir = 12040,
			InternetMixedSecurity = 12041,
			InternetChgPostIsNonSecure = 12042,
			InternetPostIsNonSecure = 12043,
			InternetClientAuthCertNeeded = 12044,
			InternetInvalidCa = 12045,
			InternetClientAuthNotSetup = 12046,
			InternetAsyncThreadFailed = 12047,
			InternetRedirectSchemeChange = 12048,
			InternetDialogPending = 12049,
			InternetRetryDialog = 12050,
			InternetHttpsHttpSubmitRedir = 12052,
			InternetInsertCdrom = 12053,
			InternetFortezzaLoginNeeded = 12054,
			InternetSecCertErrors = 12055,
			InternetSecCertRevFailed = 12057,
			InternetSecurityChannelError = 12157,
			HttpCookieNeedsConfirmation = 12161,
			HttpRedirectNeedsConfirmation = 12168,
			InternetSecInvalidCert = 12169,
			InternetSecCertRevoked = 12170,
			/// <summary>
			/// The secure channel failure that older WinINet versions report for certificate problems.
			/// </summary>
			Explorer6CertError = 12175
		}

		/// <summary>
		/// INTERNET_OPTION_* values.
		/// </summary>
		internal enum Option
		{
			ConnectTimeout = 2,
			SendTimeout = 5,
			ReceiveTimeout = 6,
			Username = 28,
			Password = 29,
			SecurityFlags = 31,
			Url = 34,
			Version = 40,
			EndBrowserSession = 42,
			ProxyUsername = 43,
			ProxyPassword = 44,
			HttpDecoding = 65,
			MaxConnsPerServer = 73,
			MaxConnsPer10Server = 74,
			SuppressBehavior = 81,
			MaxConnsPerProxy = 103,
			EnableHttpProtocol = 148,
			Hsts = 157
		}

		/// <summary>
		/// INTERNET_OPEN_TYPE_* values.
		/// </summary>
		internal enum OpenType
		{
			Preconfigured = 0,
			Direct = 1,
			Proxy = 3
		}

		/// <summary>
		/// INTERNET_FLAG_* values of HttpOpenRequest, and HSR_* values of HttpSendRequestEx/HttpEndRequest.
		/// </summary>
		[Flags]
		internal enum Flags : uint
		{
			Initiate = 0x00000008,
			PragmaNoCache = 0x00000100,
			Resynchronize = 0x00000800,
			CacheIfNetFail = 0x00010000,
			KeepConnection = 0x00400000,
			Secure = 0x00800000,
			RequestFromCache = 0x01000000,
			NoCacheWrite = 0x04000000,
			Reload = 0x80000000
		}

		/// <summary>
		/// HTTP_ADDREQ_FLAG_* values.
		/// </summary>
		[Flags]
		internal enum RequestHeaderFlag
		{
			Add = 0x20000000,
			Coalesce = 0x40000000,
			Replace = unchecked((int)0x80000000)
		}

		/// <summary>
		/// HTTP_QUERY_* values.
		/// </summary>
		[Flags]
		internal enum Query
		{
			ContentType = 1,
			StatusCode = 19,
			RawHeadersCrLf = 22,
			WwwAuthenticate = 40,
			ProxyAuthenticate = 41,
			HttpQuerySetCookie = 43,
			Number = 0x20000000
		}

		/// <summary>
		/// SECURITY_FLAG_* values for <see cref="Option.SecurityFlags"/>.
		/// </summary>
		[Flags]
		internal enum SecurityOptions
		{
			IgnoreRevocation = 0x00000080,
			IgnoreUnknownCa = 0x00000100,
			IgnoreCertCnInvalid = 0x00001000,
			IgnoreCertDateInvalid = 0x00002000
		}

		/// <summary>
		/// INTERNET_COOKIE_* flags.
		/// </summary>
		[Flags]
		internal enum CookieFlags
		{
			InternetCookieNone = 0,
			InternetCookieHttpOnly = 0x00002000
		}

		/// <summary>
		/// InternetCookieState (the result of InternetSetCookieEx).
		/// </summary>
		internal enum InternetCookieState
		{
			CookieStateUnknown = 0,
			CookieStateAccept = 1,
			CookieStatePrompt = 2,
			CookieStateLeash = 3,
			CookieStateDowngrade = 4,
			CookieStateReject = 5
		}

		/// <summary>
		/// FLAGS_ERROR_UI_* values of InternetErrorDlg.
		/// </summary>
		[Flags]
		internal enum ErrorUserInterfaceFlags
		{
			FilterForErrors = 0x01,
			ChangeOptions = 0x02,
			GenerateData = 0x04
		}

		/// <summary>
		/// Translates WWW-Authenticate challenges ("Negotiate", "NTLM", "Basic realm=...") into <see cref="AuthenticationSchemes"/>.
		/// </summary>
		internal static class AuthenticationScheme
		{
			public static AuthenticationSchemes ToAuthenticationSchemes(IEnumerable<string> challenges)
			{
				var result = AuthenticationSchemes.None;
				if (challenges == null)
					return result;
				foreach (var challenge in challenges)
				{
					if (string.IsNullOrEmpty(challenge))
						continue;
					string trimmed = challenge.Trim();
					int end = trimmed.IndexOfAny(new[] { ' ', ',' });
					string scheme = end < 0 ? trimmed : trimmed.Substring(0, end);
					if (string.Equals(scheme, "Basic", StringComparison.OrdinalIgnoreCase))
						result |= AuthenticationSchemes.Basic;
					else if (string.Equals(scheme, "Digest", StringComparison.OrdinalIgnoreCase))
						result |= AuthenticationSchemes.Digest;
					else if (string.Equals(scheme, "NTLM", StringComparison.OrdinalIgnoreCase))
						result |= AuthenticationSchemes.Ntlm;
					else if (string.Equals(scheme, "Negotiate", StringComparison.OrdinalIgnoreCase) || string.Equals(scheme, "Kerberos", StringComparison.OrdinalIgnoreCase))
						result |= AuthenticationSchemes.Negotiate;
				}
				return result;
			}
		}

		/// <summary>
		/// INTERNET_VERSION_INFO.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct InternetVersionInfo
		{
			public int majorVersion;
			public int minorVersion;
		}

		/// <summary>
		/// INTERNET_BUFFERS.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct InternetBuffers
		{
			public uint dwStructSize;
			public IntPtr Next;
			public IntPtr lpcszHeader;
			public uint dwHeadersLength;
			public uint dwHeadersTotal;
			public IntPtr lpvBuffer;
			public uint dwBufferLength;
			public uint dwBufferTotal;
			public uint dwOffsetLow;
			public uint dwOffsetHigh;
		}

		[DllImport(WinInetDll, SetLastError = true, CharSet = CharSet.Unicode)]
		internal static extern IntPtr InternetOpen(string agent, OpenType accessType, string proxyName, string proxyBypass, int flags);

		[DllImport(WinInetDll, SetLastError = true, CharSet = CharSet.Unicode)]
		internal static extern IntPtr InternetConnect(IntPtr session, string serverName, short serverPort, string userName, string password, int service, int flags, IntPtr context);

		[DllImport(WinInetDll, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool InternetCloseHandle(IntPtr handle);

		[DllImport(WinInetDll, SetLastError = true, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool InternetSetOption(IntPtr handle, Option option, byte[] buffer, int bufferLength);

		[DllImport(WinInetDll, EntryPoint = "InternetSetOptionW", SetLastError = true, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool InternetSetOptionString(IntPtr handle, Option option, string buffer, int bufferLength);

		/// <summary>
		/// Sets a string option (a user name or password, or none for options that take no value).
		/// </summary>
		internal static bool InternetSetOption(IntPtr handle, Option option, string buffer, long bufferLength)
		{
			return InternetSetOptionString(handle, option, buffer, (int)bufferLength);
		}

		[DllImport(WinInetDll, SetLastError = true, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool InternetQueryOption(IntPtr handle, Option option, ref int buffer, ref int bufferLength);

		[DllImport(WinInetDll, SetLastError = true, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool InternetQueryOption(IntPtr handle, Option option, StringBuilder buffer, ref int bufferLength);

		[DllImport(WinInetDll, SetLastError = true, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool InternetQueryOption(IntPtr handle, Option option, ref InternetVersionInfo buffer, ref int bufferLength);

		[DllImport(WinInetDll, SetLastError = true, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool InternetGetCookie(string url, string cookieName, StringBuilder cookieData, ref int size);

		[DllImport(WinInetDll, SetLastError = true, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool InternetGetCookieEx(string url, string cookieName, StringBuilder cookieData, ref int size, CookieFlags flags, IntPtr reserved);

		[DllImport(WinInetDll, SetLastError = true, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool InternetSetCookie(string url, string cookieName, string cookieData);

		[DllImport(WinInetDll, SetLastError = true, CharSet = CharSet.Unicode)]
		internal static extern InternetCookieState InternetSetCookieEx(string url, string cookieName, string cookieData, CookieFlags flags, IntPtr reserved);

		[DllImport(WinInetDll, SetLastError = true, CharSet = CharSet.Unicode)]
		internal static extern IntPtr HttpOpenRequest(IntPtr connect, string verb, string objectName, string version, string referrer, string acceptTypes, Flags flags, IntPtr context);

		[DllImport(WinInetDll, SetLastError = true, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool HttpAddRequestHeadersW(IntPtr request, string headers, int headersLength, uint modifiers);

		[DllImport(WinInetDll, SetLastError = true, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool HttpSendRequest(IntPtr request, string headers, int headersLength, byte[] optional, int optionalLength);

		[DllImport(WinInetDll, SetLastError = true, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool HttpSendRequestEx(IntPtr request, ref InternetBuffers buffersIn, IntPtr buffersOut, Flags flags, IntPtr context);

		[DllImport(WinInetDll, SetLastError = true, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool HttpEndRequest(IntPtr request, IntPtr buffersOut, Flags flags, IntPtr context);

		[DllImport(WinInetDll, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool InternetWriteFile(IntPtr file, byte[] buffer, int numberOfBytesToWrite, ref int numberOfBytesWritten);

		[DllImport(WinInetDll, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool InternetReadFile(IntPtr file, byte[] buffer, int numberOfBytesToRead, ref int numberOfBytesRead);

		[DllImport(WinInetDll, SetLastError = true, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool HttpQueryInfo(IntPtr request, Query infoLevel, StringBuilder buffer, ref int bufferLength, ref int index);

		[DllImport(WinInetDll, SetLastError = true, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool HttpQueryInfo(IntPtr request, Query infoLevel, ref int buffer, ref int bufferLength, ref int index);

		[DllImport(WinInetDll, SetLastError = true)]
		internal static extern Error InternetErrorDlg(IntPtr hwnd, IntPtr request, int error, ErrorUserInterfaceFlags flags, IntPtr data);

		[DllImport(User32Dll)]
		internal static extern IntPtr GetForegroundWindow();

		[DllImport(User32Dll)]
		internal static extern IntPtr GetDesktopWindow();
	}
}
