/*
 * Declares the managed bindings through which the WinHTTP client reaches winhttp.dll. Enums and
 * the AuthenticationScheme constants name the numeric codes, three sequential structs and one
 * delegate mirror native layouts, and extern methods bind the exports. Managed logic is limited to
 * two scheme translators and the WinHttpSendRequest wrapper, which turns an int context into the
 * pointer-sized value the native export takes. Every import sets the Win32 last error, so a false
 * or zero return can be explained through Marshal.GetLastWin32Error; no call order is enforced
 * here.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace Elteno.Dxp.Framework.HttpClient.WinHttp
{
	/// <summary>
	/// P/Invoke declarations of winhttp.dll (and the few structures and constants) used by the WinHTTP client.
	/// Only available on Windows; <see cref="WinHttpClient"/> is chosen only there.
	/// </summary>
	internal static class NativeMethods
	{
		/// <summary>
		/// Every DllImport in this class binds to this one library name, so a missing library
		/// surfaces as an exception on the first extern call, not when the class loads.
		/// </summary>
		private const string WinHttpDll = "winhttp.dll";

		/// <summary>
		/// WinHTTP error codes (ERROR_WINHTTP_*), and the Win32 errors that WinHTTP calls report.
		/// </summary>
		internal enum Error : uint
		{
			/// <summary>
			/// The underlying type is uint so a value compares directly with AsyncResult.dwError;
			/// InsufficientBuffer sits far below the 12000s range of the other members because it
			/// is a general Win32 code.
			/// </summary>
			InsufficientBuffer = 122,
			Timeout = 12002,
			NameNotResolved = 12007,
			OperationCancelled = 12017,
			CannotConnect = 12029,
			ConnectionError = 12030,
			ResendRequest = 12032,
			ClientAuthCertNeeded = 12044,
			InvalidServerResponse = 12152,
			SecureFailure = 12175
		}

		/// <summary>
		/// WINHTTP_OPTION_* values.
		/// </summary>
		internal enum Option
		{
			/// <summary>
			/// Passed as the option argument of WinHttpSetOption and WinHttpQueryOption; the
			/// overload chosen has to suit the option, for example Proxy goes with the ref
			/// ProxyInformation overload.
			/// </summary>
			SecurityFlags = 31,
			Url = 34,
			Proxy = 38,
			ClientCertContext = 47,
			DisableFeature = 63,
			AutoLogonPolicy = 77,
			SecureProtocols = 84
		}

		/// <summary>
		/// WINHTTP_ACCESS_TYPE_* values.
		/// </summary>
		internal enum AccessType
		{
			/// <summary>
			/// Used both by WinHttpOpen and as the first field of ProxyInformation; DefaultProxy is
			/// 0, so a default-initialised ProxyInformation carries it.
			/// </summary>
			DefaultProxy = 0,
			NoProxy = 1,
			NamedProxy = 3
		}

		/// <summary>
		/// WINHTTP_FLAG_SECURE_PROTOCOL_* values.
		/// </summary>
		[Flags]
		internal enum SecureProtocols
		{
			/// <summary>
			/// Members combine with OR, e.g. Tls1_1 | Tls1_2 = 0x200 | 0x800 = 0xA00; no
			/// WinHttpSetOption overload takes this enum, so the value has to travel as bytes or
			/// behind an IntPtr.
			/// </summary>
			Ssl2 = 0x08,
			Ssl3 = 0x20,
			Tls1 = 0x80,
			Tls1_1 = 0x200,
			Tls1_2 = 0x800
		}

		/// <summary>
		/// WINHTTP_CALLBACK_FLAG_* values.
		/// </summary>
		[Flags]
		internal enum CallbackFlag : uint
		{
			/// <summary>
			/// Given as the notification mask of WinHttpSetStatusCallback; both members together
			/// make 0x00210000.
			/// </summary>
			SecureFailure = 0x00010000,
			RequestError = 0x00200000
		}

		/// <summary>
		/// WINHTTP_CALLBACK_STATUS_* values.
		/// </summary>
		internal enum CallbackStatus : uint
		{
			/// <summary>
			/// Uses the same bit values as CallbackFlag, so the status argument of a StatusCallback
			/// can be matched against the flag that enabled it.
			/// </summary>
			SecureFailure = 0x00010000,
			RequestError = 0x00200000
		}

		/// <summary>
		/// WINHTTP_CALLBACK_STATUS_FLAG_* values given with <see cref="CallbackStatus.SecureFailure"/>.
		/// </summary>
		[Flags]
		internal enum CallbackSecureFailureFlag : uint
		{
			/// <summary>
			/// Several bits can be set at once, e.g. 0x00000028 means InvalidCa and
			/// CertDateInvalid; SecurityChannelError uses the top bit, which is why the underlying
			/// type is uint.
			/// </summary>
			CertRevFailed = 0x00000001,
			InvalidCert = 0x00000002,
			CertRevoked = 0x00000004,
			InvalidCa = 0x00000008,
			CertCnInvalid = 0x00000010,
			CertDateInvalid = 0x00000020,
			CertUsageWrong = 0x00000040,
			SecurityChannelError = 0x80000000
		}

		/// <summary>
		/// WINHTTP_DISABLE_* values for <see cref="Option.DisableFeature"/>.
		/// </summary>
		[Flags]
		internal enum Disable : uint
		{
			/// <summary>
			/// Passed with Option.DisableFeature; e.g. Cookies | Redirects gives 0x3.
			/// </summary>
			Cookies = 0x00000001,
			Redirects = 0x00000002,
			Authentication = 0x00000004,
			KeepAliveConnection = 0x00000008
		}

		/// <summary>
		/// WinHttpOpenRequest flags (WINHTTP_FLAG_*).
		/// </summary>
		[Flags]
		internal enum Flags
		{
			/// <summary>
			/// Secure has the same value, 0x00800000, as the Secure flag in the WinInet
			/// NativeMethods.
			/// </summary>
			EscapeDisable = 0x00000040,
			BypassProxyCache = 0x00000100,
			Secure = 0x00800000
		}

		/// <summary>
		/// SECURITY_FLAG_* values for <see cref="Option.SecurityFlags"/>.
		/// </summary>
		[Flags]
		internal enum Security
		{
			/// <summary>
			/// None is 0, so ORing Ignore* members onto it yields only the chosen bits, e.g.
			/// IgnoreUnknownCa | IgnoreCertCnInvalid = 0x1100.
			/// </summary>
			None = 0,
			IgnoreUnknownCa = 0x00000100,
			IgnoreCertWrongUsage = 0x00000200,
			IgnoreCertCnInvalid = 0x00001000,
			IgnoreCertDateInvalid = 0x00002000
		}

		/// <summary>
		/// WINHTTP_AUTOLOGON_SECURITY_LEVEL_* values.
		/// </summary>
		internal enum AutoLoginSecurityLevel
		{
			/// <summary>
			/// Used with Option.AutoLogonPolicy; Medium is 0, so default(AutoLoginSecurityLevel) is
			/// Medium, not Low.
			/// </summary>
			Medium = 0,
			Low = 1,
			High = 2
		}

		/// <summary>
		/// WINHTTP_ADDREQ_FLAG_* values.
		/// </summary>
		[Flags]
		internal enum AddRequirements : uint
		{
			/// <summary>
			/// Passed as the modifiers of WinHttpAddRequestHeaders; Replace uses the top bit, which
			/// fits only because the underlying type is uint.
			/// </summary>
			AddIfNew = 0x10000000,
			Add = 0x20000000,
			CoalesceWithComma = 0x40000000,
			Replace = 0x80000000
		}

		/// <summary>
		/// WINHTTP_QUERY_* values.
		/// </summary>
		[Flags]
		internal enum Query : uint
		{
			/// <summary>
			/// An info level ORed with FlagNumber is read through the ref ulong overload of
			/// WinHttpQueryHeaders, e.g. StatusCode | FlagNumber = 19 | 0x20000000 = 0x20000013.
			/// </summary>
			ContentType = 1,
			StatusCode = 19,
			RawHeadersCrlf = 22,
			WwwAuthenticate = 40,
			SetCookie = 43,
			FlagNumber = 0x20000000
		}

		/// <summary>
		/// WINHTTP_AUTH_TARGET_* values.
		/// </summary>
		internal enum AuthenticationTarget
		{
			/// <summary>
			/// Filled in by WinHttpQueryAuthSchemes through a ref argument and passed on to
			/// WinHttpSetCredentials; Unknown is -1 rather than 0, so a caller starting from it can
			/// tell whether the native call set the value.
			/// </summary>
			Unknown = -1,
			Server = 0,
			Proxy = 1
		}

		/// <summary>
		/// The WINHTTP_AUTH_SCHEME_* values and their translation to and from <see cref="AuthenticationSchemes"/>.
		/// </summary>
		internal static class AuthenticationScheme
		{
			/// <summary>
			/// Plain int constants, so they OR together and go straight into the int scheme
			/// arguments of WinHttpQueryAuthSchemes and WinHttpSetCredentials.
			/// </summary>
			public const int Basic = 0x00000001;
			public const int Ntlm = 0x00000002;
			public const int Passport = 0x00000004;
			public const int Digest = 0x00000008;
			public const int Negotiate = 0x00000010;

			/// <summary>
			/// Translates a set of WinHTTP scheme bits into <see cref="AuthenticationSchemes"/>; -1 (not filled in) gives None.
			/// </summary>
			public static AuthenticationSchemes ToAuthenticationSchemes(int nativeSchemes)
			{
				var result = AuthenticationSchemes.None;
				// The -1 check has to come first: -1 has every bit set and would otherwise map to
				// all four schemes.
				if (nativeSchemes == -1)
					return result;
				// Passport has no counterpart, so 0x04 alone gives None, while 0x0A (Ntlm |
				// Digest) gives Ntlm | Digest.
				if ((nativeSchemes & Basic) != 0)
					result |= AuthenticationSchemes.Basic;
				if ((nativeSchemes & Ntlm) != 0)
					result |= AuthenticationSchemes.Ntlm;
				if ((nativeSchemes & Digest) != 0)
					result |= AuthenticationSchemes.Digest;
				if ((nativeSchemes & Negotiate) != 0)
					result |= AuthenticationSchemes.Negotiate;
				return result;
			}

			/// <summary>
			/// Translates <see cref="AuthenticationSchemes"/> into WinHTTP scheme bits.
			/// </summary>
			public static int ToNativeValue(AuthenticationSchemes schemes)
			{
				// IntegratedWindowsAuthentication contains the Ntlm and Negotiate bits, so it
				// gives 0x02 | 0x10 = 0x12; Anonymous has no counterpart and adds nothing, and
				// None gives 0.
				int result = 0;
				if ((schemes & AuthenticationSchemes.Basic) != 0)
					result |= Basic;
				if ((schemes & AuthenticationSchemes.Ntlm) != 0)
					result |= Ntlm;
				if ((schemes & AuthenticationSchemes.Digest) != 0)
					result |= Digest;
				if ((schemes & AuthenticationSchemes.Negotiate) != 0)
					result |= Negotiate;
				return result;
			}
		}

		/// <summary>
		/// WINHTTP_ASYNC_RESULT.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct AsyncResult
		{
			/// <summary>
			/// dwResult is pointer-sized, so the struct's layout follows the process bitness;
			/// dwError is uint to match the Error enum.
			/// </summary>
			public IntPtr dwResult;
			public uint dwError;
		}

		/// <summary>
		/// CERT_CONTEXT (only its size is used).
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct CertificateContext
		{
			/// <summary>
			/// The IntPtr fields make Marshal.SizeOf of this struct differ between 32- and 64-bit
			/// processes.
			/// </summary>
			public int dwCertEncodingType;
			public IntPtr pbCertEncoded;
			public int cbCertEncoded;
			public IntPtr pCertInfo;
			public IntPtr hCertStore;
		}

		/// <summary>
		/// WINHTTP_PROXY_INFO.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct ProxyInformation
		{
			/// <summary>
			/// The Unicode CharSet marshals both string fields as UTF-16 pointers, matching the
			/// CharSet of the ref ProxyInformation overload of WinHttpSetOption.
			/// </summary>
			public AccessType dwAccessType;
			public string lpszProxy;
			public string lpszProxyBypass;

			public ProxyInformation(AccessType accessType, Uri proxyUri)
			{
				dwAccessType = accessType;
				// Only Authority is kept, so a Uri with host proxy and port 8080 gives
				// "proxy:8080" and the default port is left out; a null Uri leaves the field null.
				lpszProxy = proxyUri == null ? null : proxyUri.Authority;
				lpszProxyBypass = null;
			}
		}

		/// <summary>
		/// WINHTTP_STATUS_CALLBACK.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate void StatusCallback(IntPtr internetHandle, IntPtr context, CallbackStatus callbackStatus, IntPtr statusInformation, int statusInformationLength);

		[DllImport(WinHttpDll, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool WinHttpCheckPlatform();

		/// <summary>
		/// Returns IntPtr.Zero on failure; this handle and those from WinHttpConnect and
		/// WinHttpOpenRequest are released through WinHttpCloseHandle.
		/// </summary>
		[DllImport(WinHttpDll, SetLastError = true, CharSet = CharSet.Unicode)]
		internal static extern IntPtr WinHttpOpen(string userAgent, AccessType accessType, string proxyName, string proxyBypass, int flags);

		/// <summary>
		/// serverPort is a short, so ports above 32767 are passed as their wrapped value, e.g.
		/// 50000 becomes -15536 in C#, the same 16 bits natively.
		/// </summary>
		[DllImport(WinHttpDll, SetLastError = true, CharSet = CharSet.Unicode)]
		internal static extern IntPtr WinHttpConnect(IntPtr session, string serverName, short serverPort, int reserved);

		[DllImport(WinHttpDll, SetLastError = true, CharSet = CharSet.Unicode)]
		internal static extern IntPtr WinHttpOpenRequest(IntPtr connect, string verb, string objectName, string version, string referrer, string acceptTypes, Flags flags);

		[DllImport(WinHttpDll, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool WinHttpCloseHandle(IntPtr handle);

		/// <summary>
		/// The three overloads of this export differ only in how the buffer marshals: a byte array,
		/// a raw pointer the caller owns, or a struct by reference.
		/// </summary>
		[DllImport(WinHttpDll, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool WinHttpSetOption(IntPtr handle, Option option, byte[] buffer, int bufferLength);

		[DllImport(WinHttpDll, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool WinHttpSetOption(IntPtr handle, Option option, IntPtr buffer, int bufferLength);

		[DllImport(WinHttpDll, SetLastError = true, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool WinHttpSetOption(IntPtr handle, Option option, ref ProxyInformation buffer, int bufferLength);

		/// <summary>
		/// bufferLength is by reference so the call can report the required size when the
		/// StringBuilder is too small, which shows up as Error.InsufficientBuffer.
		/// </summary>
		[DllImport(WinHttpDll, SetLastError = true, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool WinHttpQueryOption(IntPtr handle, Option option, StringBuilder buffer, ref int bufferLength);

		/// <summary>
		/// The delegate is marshalled to a native function pointer, so the managed delegate has to
		/// stay referenced for as long as WinHTTP may call it, or the garbage collector can collect
		/// it.
		/// </summary>
		[DllImport(WinHttpDll, SetLastError = true)]
		internal static extern StatusCallback WinHttpSetStatusCallback(IntPtr handle, StatusCallback callback, CallbackFlag notificationFlags, IntPtr reserved);

		[DllImport(WinHttpDll, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool WinHttpSetTimeouts(IntPtr handle, int resolveTimeout, int connectTimeout, int sendTimeout, int receiveTimeout);

		[DllImport(WinHttpDll, SetLastError = true, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool WinHttpAddRequestHeaders(IntPtr request, string headers, int headersLength, AddRequirements modifiers);

		/// <summary>
		/// Private because the native context is pointer-sized; callers go through the int wrapper
		/// below.
		/// </summary>
		[DllImport(WinHttpDll, EntryPoint = "WinHttpSendRequest", SetLastError = true, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool WinHttpSendRequestNative(IntPtr request, string headers, int headersLength, byte[] optional, int optionalLength, uint totalLength, IntPtr context);

		/// <summary>
		/// Sends the request; the body, if any, follows through <see cref="WinHttpWriteData"/>.
		/// </summary>
		internal static bool WinHttpSendRequest(IntPtr request, string headers, int headersLength, byte[] optional, int optionalLength, uint totalLength, int context)
		{
			// new IntPtr(int) sign-extends in a 64-bit process, so a context of -1 arrives with
			// all 64 bits set.
			return WinHttpSendRequestNative(request, headers, headersLength, optional, optionalLength, totalLength, new IntPtr(context));
		}

		[DllImport(WinHttpDll, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool WinHttpReceiveResponse(IntPtr request, IntPtr reserved);

		/// <summary>
		/// A true return with bytesRead 0 marks the end of the response body.
		/// </summary>
		[DllImport(WinHttpDll, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool WinHttpReadData(IntPtr request, byte[] buffer, int bufferLength, ref int bytesRead);

		[DllImport(WinHttpDll, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool WinHttpWriteData(IntPtr request, byte[] buffer, int bufferLength, ref int bytesWritten);

		/// <summary>
		/// The ulong overload pairs with Query.FlagNumber and takes its index as a raw pointer; the
		/// StringBuilder overload takes the index by reference, so repeated headers such as
		/// SetCookie can be walked.
		/// </summary>
		[DllImport(WinHttpDll, SetLastError = true, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool WinHttpQueryHeaders(IntPtr request, Query infoLevel, string name, ref ulong buffer, ref int bufferLength, IntPtr index);

		[DllImport(WinHttpDll, SetLastError = true, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool WinHttpQueryHeaders(IntPtr request, Query infoLevel, string name, StringBuilder buffer, ref int bufferLength, ref int index);

		/// <summary>
		/// Both scheme outputs are AuthenticationScheme bit sets, which
		/// AuthenticationScheme.ToAuthenticationSchemes translates.
		/// </summary>
		[DllImport(WinHttpDll, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool WinHttpQueryAuthSchemes(IntPtr request, ref int supportedSchemes, ref int firstScheme, ref AuthenticationTarget authTarget);

		/// <summary>
		/// authScheme takes one AuthenticationScheme value, such as ToNativeValue gives for a
		/// single scheme.
		/// </summary>
		[DllImport(WinHttpDll, SetLastError = true, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool WinHttpSetCredentials(IntPtr request, AuthenticationTarget authTargets, int authScheme, string userName, string password, IntPtr authParams);
	}
}
