/*
 * Implements the WinHTTP side of a native HTTP response: the base class drives a request through
 * these overrides. They open a request handle, apply timeouts, proxy, client certificate, headers
 * and credentials, send the body, and read back status, headers, cookies and data. Native failures
 * surface in three ways: as debug log entries (URL query, open request, header and feature
 * options), as exceptions from ExceptionHelper.NativeException (timeouts, proxy, certificate,
 * credentials, auth schemes), or through HandleSendResult, which maps a send error code onto a
 * WebException. WinHTTP's own cookie handling is switched off on each opened handle, and
 * UpdateCookieHeaders writes the Cookie header instead.
 */
using Elteno.Dxp.Internal.Diagnostics;
using System;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using log4net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;



namespace Elteno.Dxp.Framework.HttpClient.WinHttp
{
	/// <summary>
	/// Represents an HTTP response from an Internet resource based on WinHTTP.
	/// </summary>
	[FriendVisible(false)]
	internal sealed class WinHttpWebResponse : NativeWebResponse
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(WinHttpWebResponse));

		/// <summary>
		/// Error codes used by the retry and send-result switches that NativeMethods.Error has no
		/// named member for. unchecked lets a value be cast even when it exceeds a signed 32-bit
		/// range, as the two 0x8009 values do. Both switches cast the incoming code through uint,
		/// so these constants must match it bit for bit.
		/// </summary>
		private const NativeMethods.Error ResendRequestError = unchecked((NativeMethods.Error) 12032);
		private const NativeMethods.Error ClientCertNoPrivateKeyError = unchecked((NativeMethods.Error) 12185);
		private const NativeMethods.Error ClientCertNoAccessPrivateKeyError = unchecked((NativeMethods.Error) 12186);
		private const NativeMethods.Error CertUnknownError = unchecked((NativeMethods.Error) 0x80090327);
		private const NativeMethods.Error CertExpiredError = unchecked((NativeMethods.Error) 0x80090328);

		public WinHttpWebResponse(NativeHttpClient httpClient, WinHttpWebRequest request)
			: base(httpClient, request)
		{
		}

		/// <inheritdoc />
		public override bool TryGetCookies(out string cookieString)
		{
			// Always reports no cookie string; Set-Cookie values are read through ReadCookies
			// instead.
			cookieString = null;
			return false;
		}

		/// <inheritdoc />
		protected override Uri GetResponseUri(IntPtr handle)
		{
			var builder = new StringBuilder();
			// Two-call pattern: the first query passes a zero size and is expected to fail with
			// InsufficientBuffer, writing the required size into size. The second query then fills
			// the enlarged builder.
			int size = 0;
			bool result = NativeMethods.WinHttpQueryOption(handle, NativeMethods.Option.Url, builder, ref size);
			// Read immediately after the native call, before any other call can overwrite the
			// thread's last error.
			int lastWin32Error = Marshal.GetLastWin32Error();
			if (!result && lastWin32Error == (int)NativeMethods.Error.InsufficientBuffer)
			{
				builder.EnsureCapacity(size);
				if (!NativeMethods.WinHttpQueryOption(handle, NativeMethods.Option.Url, builder, ref size))
				{
					lastWin32Error = Marshal.GetLastWin32Error();
					Log.DebugFormat(Localization.InvariantCulture, "Could not get response uri: {0}.", lastWin32Error);
					return null;
				}
				return new Uri(builder.ToString());
			}
			// Reached whenever the first query did not report InsufficientBuffer; the caller gets
			// null rather than an exception.
			Log.DebugFormat(Localization.InvariantCulture, "Could not get response uri: {0}.", lastWin32Error);
			return null;
		}

		/// <inheritdoc />
		protected override IntPtr OpenRequest(IntPtr sessionHandle, Uri targetUri, string connectionMethod, string protocol, long cachePolicyFlags, IntPtr contextPointer, bool useKeepAlive)
		{
			// The caller's cache policy bits are reused directly as WinHTTP open-request flags. An
			// https scheme, compared case-insensitively, adds Secure so the request goes over TLS.
			var flags = (NativeMethods.Flags) (int) cachePolicyFlags;
			if (String.Equals(targetUri.Scheme, "https", StringComparison.OrdinalIgnoreCase))
				flags |= NativeMethods.Flags.Secure;

			// Only path and query are passed because host and port are already bound to
			// sessionHandle. The referrer and accept types are left null.
			IntPtr requestHandle = NativeMethods.WinHttpOpenRequest(sessionHandle, connectionMethod, targetUri.PathAndQuery, protocol, null, null, flags);
			// A failed open is only logged; the zero handle is still returned.
			if (requestHandle == IntPtr.Zero)
			{
				int lastWin32Error = Marshal.GetLastWin32Error();
				if (Log.IsDebugEnabled)
					Log.DebugFormat(CultureInfo.InvariantCulture, "WinHttpOpenRequest request using {0} failed with code: {1}.", request.RequestId, lastWin32Error);
			}
			// Disabling WinHTTP cookies keeps the Cookie header written by UpdateCookieHeaders as
			// the only cookie source. Each option value goes in as a 4-byte integer buffer.
			var disable = NativeMethods.Disable.Cookies;
			NativeMethods.WinHttpSetOption(requestHandle, NativeMethods.Option.DisableFeature, BitConverter.GetBytes((int) (uint) disable), sizeof (int));
			// Keep-alive is disabled per request only when the caller asks for it; otherwise
			// WinHTTP's default applies.
			if (!useKeepAlive)
			{
				NativeMethods.WinHttpSetOption(requestHandle, NativeMethods.Option.DisableFeature, BitConverter.GetBytes((int) NativeMethods.Disable.KeepAliveConnection), sizeof (int));
			}
			return requestHandle;
		}

		/// <inheritdoc />
		protected override void SetTimeout(IntPtr requestHandle, int timeout)
		{
			// The same value is used for all four WinHTTP timeouts: resolve, connect, send and
			// receive. Each phase gets the full budget separately, so with 30000 every one of them
			// may take up to 30 seconds.
			if (!NativeMethods.WinHttpSetTimeouts(requestHandle, timeout, timeout, timeout, timeout))
				{
					throw ExceptionHelper.NativeException("Could not set time-out values on request {0}.", requestHandle.ToInt64());
				}
		}

		/// <inheritdoc />
		protected override void SetProxy(IntPtr requestHandle, Uri proxyUri)
		{
			// Base handling runs first, then a named-proxy structure is marshalled with its own
			// size and attached to this request handle.
			base.SetProxy(requestHandle, proxyUri);

			var proxyInformation = new NativeMethods.ProxyInformation(
				NativeMethods.AccessType.NamedProxy, proxyUri);
			int dataSize = Marshal.SizeOf(proxyInformation);
			if (!NativeMethods.WinHttpSetOption(requestHandle, NativeMethods.Option.Proxy, ref proxyInformation, dataSize))
			{
				throw ExceptionHelper.NativeException("Could not set proxy server on request {0}.", requestHandle.ToInt64());
			}
		}

		/// <inheritdoc />
		protected override void SetClientCertificates(IntPtr requestHandle, X509CertificateCollection certificates)
		{
			// Only the first certificate is used, so the collection must hold at least one. Its
			// native context pointer is passed with the size of a CertificateContext.
			base.SetClientCertificates(requestHandle, certificates);

			var clientCertificate = certificates[0];
			if (!NativeMethods.WinHttpSetOption(requestHandle, NativeMethods.Option.ClientCertContext, clientCertificate.Handle, Marshal.SizeOf(typeof (NativeMethods.CertificateContext))))
			{
				throw ExceptionHelper.NativeException("Could not set certificate {0} on request {1}", clientCertificate, requestHandle.ToInt64());
			}
			// Security flags are set only when a validation is turned off. Host name off adds
			// IgnoreCertCnInvalid, chain off adds IgnoreUnknownCa, and both off set both. In this
			// class these relaxations are applied here only, so they affect requests that carry a
			// client certificate. A failure to set them is only logged.
			if (!HttpClient.PerformHostNameValidation || !HttpClient.PerformChainValidation)
			{
				NativeMethods.Security securityFlags = NativeMethods.Security.None;
				if (!HttpClient.PerformHostNameValidation)
					securityFlags |= NativeMethods.Security.IgnoreCertCnInvalid;
				if (!HttpClient.PerformChainValidation)
					securityFlags |= NativeMethods.Security.IgnoreUnknownCa;
				if (!NativeMethods.WinHttpSetOption(requestHandle, NativeMethods.Option.SecurityFlags, BitConverter.GetBytes((int) securityFlags), sizeof (int)))
					if (Log.IsDebugEnabled)
						Log.DebugFormat(CultureInfo.InvariantCulture, "Failed to set security flags {0}, using {1}", securityFlags, request.RequestId);
			}
		}

		/// <inheritdoc />
		protected override void UpdateCookieHeaders(IntPtr requestHandle)
		{
			// GetCookieString must return non-null, since its Length is read. An empty string
			// leaves any existing Cookie header untouched.
			string cookieString = EltenoPrincipal.GetCookieString(Cookies, request.ExcludeHttpOnlyCookies);

			if (cookieString.Length > 0)
			{
				// Replace rather than add, so a Cookie header set earlier is overwritten instead
				// of coalesced with the new one.
				ReplaceRequestHeader(requestHandle, "Cookie: " + cookieString);
				if (TraceLogger.IsTraceEnabled(Log) || httpClient.HttpLoggingEnabled)
					Log.DebugFormat(Localization.InvariantCulture, "Re-set cookies '{0}' on request '{1}' using {2}.",
					                cookieString, ResponseUri, request.RequestId);
			}
		}

		/// <inheritdoc />
		protected override void AddRequestHeader(IntPtr requestHandle, String header)
		{
			// The header is sent with a trailing newline, but its length is passed as
			// header.Length, so the terminator is not counted. CoalesceWithComma merges a repeated
			// header: adding "Accept: a" and then "Accept: b" yields one comma-separated Accept
			// value. A failure is only logged.
			if (!NativeMethods.WinHttpAddRequestHeaders(requestHandle, header + Environment.NewLine, header.Length, NativeMethods.AddRequirements.Add | NativeMethods.AddRequirements.CoalesceWithComma))
			{
				int lastWin32Error = Marshal.GetLastWin32Error();
				Log.DebugFormat(Localization.InvariantCulture, "Failed to add request header on {0}, error {1}, header {2}", request.RequestId, lastWin32Error, header);
			}
		}

		/// <inheritdoc />
		protected override void ReplaceRequestHeader(IntPtr requestHandle, String header)
		{
			// Add together with Replace overwrites an existing header of the same name, or adds it
			// when absent. A failure is only logged.
			if (!NativeMethods.WinHttpAddRequestHeaders(requestHandle, header + Environment.NewLine, header.Length, NativeMethods.AddRequirements.Add | NativeMethods.AddRequirements.Replace))
			{
				int lastWin32Error = Marshal.GetLastWin32Error();
				Log.DebugFormat(Localization.InvariantCulture, "Failed to set request header on {0}, error {1}, header {2}", request.RequestId, lastWin32Error, header);
			}
		}

		/// <inheritdoc />
		protected override bool SendRequestCore(IntPtr requestHandle, HybridStream requestStream)
		{
			// Headers go out first, announcing the whole body length so WinHTTP expects that many
			// bytes. The body follows through SendBody only when it is non-empty.
			// WinHttpReceiveResponse then waits for the response headers, and its result decides
			// the return value.
			bool result = NativeMethods.WinHttpSendRequest(requestHandle, null, 0, null, 0, (uint) requestStream.Length, 0);
			if (result)
			{
				if (requestStream.Length > 0)
					result |= SendBody(requestHandle, requestStream);
				result &= NativeMethods.WinHttpReceiveResponse(requestHandle, IntPtr.Zero);
			}
			return result;
		}

		/// <inheritdoc />
		protected override bool ShouldRetryRequestImmediately(int errorCode, int maxImmediateRetries, ref int tries)
		{
			// The error code is cast through uint so it compares with the unsigned constants
			// above.
			switch ((NativeMethods.Error) (uint) errorCode)
			{
				case ResendRequestError:
					// This code is retried every time and does not consume the retry budget.
					return true;
				case NativeMethods.Error.InvalidServerResponse:
					// tries is passed by ref, so the count carries across calls. With
					// maxImmediateRetries 2 and tries starting at 0, the calls return true, true,
					// then false.
					return ++tries <= maxImmediateRetries;
				default:
					return false;
			}
		}

		/// <inheritdoc />
		protected override String ReadContentType(IntPtr requestHandle)
		{
			return QueryHttpStringHeader(requestHandle, NativeMethods.Query.ContentType);
		}

		/// <inheritdoc />
		protected override HttpStatusCode GetHttpStatusCode(IntPtr requestHandle)
		{
			// The status header is read as a number, so a 404 status becomes
			// HttpStatusCode.NotFound.
			return (HttpStatusCode) QueryHttpIntegerHeader(requestHandle, NativeMethods.Query.StatusCode);
		}

		/// <inheritdoc />
		protected override String ReadCookies(IntPtr requestHandle)
		{
			// Multiple Set-Cookie headers come back joined by commas through
			// QueryHttpStringHeader.
			return QueryHttpStringHeader(requestHandle, NativeMethods.Query.SetCookie);
		}

		/// <inheritdoc />
		protected override String GetResponseHeaders(IntPtr requestHandle)
		{
			// Returns the whole raw header block, with lines separated by CRLF.
			return QueryHttpStringHeader(requestHandle, NativeMethods.Query.RawHeadersCrlf);
		}

		/// <inheritdoc />
		protected override bool ReadResponseData(IntPtr requestHandle, Byte[] buffer, ref int bytesRead)
		{
			return NativeMethods.WinHttpReadData(requestHandle, buffer, buffer.Length, ref bytesRead);
		}

		/// <inheritdoc />
		protected override AuthenticationInfo QueryAuthenticationSchemes(IntPtr requestHandle)
		{
			// The -1 starting values are placeholders that WinHttpQueryAuthSchemes overwrites on
			// success; on failure the method throws before they are used.
			int supportedSchemes = -1;
			int preferredScheme = -1;
			var authTarget = NativeMethods.AuthenticationTarget.Unknown;

			if (!NativeMethods.WinHttpQueryAuthSchemes(requestHandle, ref supportedSchemes, ref preferredScheme, ref authTarget))
			{
				throw ExceptionHelper.NativeException("Could not query authentication schemes.");
			}

			AuthenticationInfo authenticationInfo;
			// A native target that is neither Server nor Proxy maps to Unknown.
			if (authTarget == NativeMethods.AuthenticationTarget.Server)
			{
				authenticationInfo = new AuthenticationInfo(AuthenticationTarget.Server);
			}
			else if (authTarget == NativeMethods.AuthenticationTarget.Proxy)
			{
				authenticationInfo = new AuthenticationInfo(AuthenticationTarget.Proxy);
			}
			else
			{
				authenticationInfo = new AuthenticationInfo(AuthenticationTarget.Unknown);
			}
			authenticationInfo.PreferredScheme = NativeMethods.AuthenticationScheme.ToAuthenticationSchemes(preferredScheme);
			authenticationInfo.SupportedSchemes = NativeMethods.AuthenticationScheme.ToAuthenticationSchemes(supportedSchemes);

			return authenticationInfo;
		}

		/// <inheritdoc />
		protected override void SetCredentials(IntPtr requestHandle, WebAuthenticationCredentials credentials)
		{
			// When NTLM is requested with both username and password empty, WinHttpSetCredentials
			// is not called at all.
			if ((credentials.AuthenticationSchemes & AuthenticationSchemes.Ntlm) != 0 &&
				String.IsNullOrEmpty(credentials.Username) && String.IsNullOrEmpty(credentials.Password))
			{
				// Do not set no-credentials Ntlm-credentials.
				return;
			}

			string username = credentials.Username;
			string password = credentials.Password;

			var result = false;
			// For any scheme set that lacks NTLM, non-empty username and password are turned into
			// UTF-8 bytes and read back under the default encoding. Where that encoding is not
			// UTF-8, a non-ASCII character such as 'é', two UTF-8 bytes, becomes two characters.
			if (AuthenticationSchemes.Ntlm != (credentials.AuthenticationSchemes & AuthenticationSchemes.Ntlm))
			{
				if (!String.IsNullOrEmpty(credentials.Username))
					username = Encoding.Default.GetString(Encoding.UTF8.GetBytes(username));
				if (!String.IsNullOrEmpty(credentials.Password))
					password = Encoding.Default.GetString(Encoding.UTF8.GetBytes(password));
			}
			// Credentials set here always target the server; proxy credentials go through
			// SetProxyCredentials. A false result throws.
			result = NativeMethods.WinHttpSetCredentials(requestHandle,
		   	                                             NativeMethods.AuthenticationTarget.Server,
		   	                                             NativeMethods.AuthenticationScheme.ToNativeValue(
		   	                                             	credentials.AuthenticationSchemes),
		   	                                             username,
		   	                                             password,
		   	                                             IntPtr.Zero);
			if (result == false) 
				throw ExceptionHelper.NativeException("Could not set WinHttp credentials.");
		}

		/// <inheritdoc />
		protected override void SetProxyCredentials(IntPtr requestHandle, WebAuthenticationCredentials credentials)
		{
			// Unlike SetCredentials, the username and password are passed as given, with no NTLM
			// skip and no re-encoding.
			if (NativeMethods.WinHttpSetCredentials(requestHandle,
			                                        NativeMethods.AuthenticationTarget.Proxy,
			                                        NativeMethods.AuthenticationScheme.ToNativeValue(
			                                        	credentials.AuthenticationSchemes),
			                                        credentials.Username,
			                                        credentials.Password,
			                                        IntPtr.Zero) == false)
				throw ExceptionHelper.NativeException("Could not set WinHttp proxy credentials.");
		}

		/// <inheritdoc />
		protected override bool SetAutoLoginPolicy(AuthenticationInfo authenticationInfo, IntPtr requestHandle)
		{
			// According to http://support.microsoft.com/kb/800734 auto-negotiation should be used for proxies and for 
			// Ntlm authentication... for Kerberos we have to explicitly enable inclusion of Windows credentials.
			if ((authenticationInfo.PreferredScheme & AuthenticationSchemes.IntegratedWindowsAuthentication)
			    != 0)
			{
				// The policy is changed only when no explicit credentials are set, or when they
				// are the default credentials. Explicit credentials skip it and are only logged.
				if (request.Credentials == null || CredentialCache.DefaultCredentials == request.Credentials)
				{
					// Either a global setting allowing all domains or membership of the request in
					// the pre-authentication server list permits the override.
					if (ServicesSettings.Instance.Authentication.AllowAutomaticLogonPolicyForWindowsCredentialsOnAllDomains ||
						ServerInformation.IsAmongPreAuthenticationServers(request))
					{
						if (Log.IsDebugEnabled)
							Log.DebugFormat(CultureInfo.InvariantCulture, "Override Auto Logon Policy to allow Windows authentication on {0} for {1}", request.RequestUri,
							                request.RequestId);

						// if AutoLogonPolicy is not set, WinHTTP will only use integrated authentication on local servers and in proxy authentication.
						if (!NativeMethods.WinHttpSetOption(requestHandle,
						                                    NativeMethods.Option.AutoLogonPolicy,
						                                    BitConverter.GetBytes((int)
						                                                          NativeMethods.AutoLoginSecurityLevel.
						                                                          	Low),
						                                    sizeof (int)))
						{
							int lastWin32Error = Marshal.GetLastWin32Error();

							// Failure is logged at error level and then thrown, so the request
							// does not continue under the default policy.
							Log.ErrorFormat(CultureInfo.InvariantCulture, "Could not set auto login policy  {0} for {1} to {2} reason {3}.", request.RequestUri, request.RequestId, NativeMethods.AutoLoginSecurityLevel.Low, lastWin32Error);
							throw ExceptionHelper.NativeException("Could not set auto login policy for {0} reason {1}.", request.RequestUri, lastWin32Error);
						}
					}
					else
					{
						if (TraceLogger.IsTraceEnabled(Log) || httpClient.HttpLoggingEnabled)
							Log.DebugFormat(CultureInfo.InvariantCulture, "Not allowed to Override Auto Logon Policy to allow Windows authentication on {0} for {1}", request.RequestUri, request.RequestId);
					}
				}
				else
				{
					if (TraceLogger.IsTraceEnabled(Log) || httpClient.HttpLoggingEnabled)
						Log.DebugFormat(CultureInfo.InvariantCulture, "Do not Override Auto Logon Policy to allow Windows authentication on {0} for {1} since credentials are set {2}.",
						                request.RequestUri, request.RequestId, request.Credentials);
				}
			}
			// Returns true in every path that does not throw, including when nothing was changed.
			return true;
		}

		/// <inheritdoc />
		protected override bool AcquireUserInput(IntPtr requestHandle, int sendResult)
		{
			// Always throws; no prompt is offered here.
			throw new NotSupportedException("WinHTTP does not support user interaction.");
		}

		/// <inheritdoc />
		protected override bool HandleSendResult(IntPtr requestHandle, long sendResult)
		{
			// The result is cast through uint so it matches the unsigned constants.
			switch ((NativeMethods.Error)(uint)sendResult)
			{
				case NativeMethods.Error.ConnectionError:
					throw CreateWebException("The underlying connection was reset: An unexpected error occurred on a send.",
						                         WebExceptionStatus.ConnectionClosed, ResponseUri);
				case NativeMethods.Error.CannotConnect:
					throw CreateWebException(
						Localization.FormatInvariant("Cannot connect to host '{0}'.", ResponseUri.Host),
						WebExceptionStatus.ConnectFailure, ResponseUri);
				case NativeMethods.Error.NameNotResolved:
					throw CreateWebException(
						Localization.FormatInvariant("Cannot resolve host name '{0}'.", ResponseUri.Host),
						WebExceptionStatus.NameResolutionFailure, ResponseUri);
				case NativeMethods.Error.Timeout:
					throw CreateWebException(
						Localization.FormatInvariant("The request timed out {0}.", ResponseUri),
						WebExceptionStatus.Timeout, ResponseUri);
				case NativeMethods.Error.InvalidServerResponse:
					throw CreateWebException(
						Localization.FormatInvariant("The server response cannot be parsed.  {0}.", ResponseUri),
						WebExceptionStatus.ReceiveFailure, ResponseUri);
				case NativeMethods.Error.OperationCancelled:
					throw CreateWebException(
						Localization.FormatInvariant("The operation was canceled.  {0}.", ResponseUri),
						WebExceptionStatus.RequestCanceled, ResponseUri);
				case NativeMethods.Error.ClientAuthCertNeeded:
				case NativeMethods.Error.SecureFailure:
				case ClientCertNoPrivateKeyError:
				case ClientCertNoAccessPrivateKeyError:
				case CertUnknownError:
				case CertExpiredError:
					// Every certificate-related code becomes SecureChannelFailure. The
					// access-denied case adds the current Windows account name to the message.
					string privateKeyAccessDeniedErrorMessage = string.Empty;
					if ((uint)sendResult == (uint)ClientCertNoAccessPrivateKeyError)
					{
						using (var wid = WindowsIdentity.GetCurrent())
							privateKeyAccessDeniedErrorMessage = string.Format("The account '{0}' do not have access to the private key of the certificate to use for the TLS request to '{1}'. ", wid.Name, ResponseUri);
					}

					throw CreateWebException(Localization.FormatInvariant("The request was aborted: Could not create SSL/TLS secure channel ({0}). " + privateKeyAccessDeniedErrorMessage + "Contact the administrator to make sure that the SSL certificate has been installed.", (NativeMethods.Error)(uint)sendResult),
						WebExceptionStatus.SecureChannelFailure, ResponseUri);
			}
			// Codes not matched above are only logged, and only when non-zero; the method then
			// returns false, and zero returns false without a log entry.
			if ((sendResult != 0) && Log.IsDebugEnabled)

				Log.DebugFormat(CultureInfo.InvariantCulture, "WinHttp request failed with code ({0}): {1}, using {2}.",
				                sendResult, (NativeMethods.Error) (uint) sendResult, request.RequestId);
			return false;
		}

		/// <inheritdoc />
		protected override bool CloseRequest(IntPtr requestHandle)
		{
			// Returns WinHttpCloseHandle's result; a false value is not turned into an exception
			// here.
			return NativeMethods.WinHttpCloseHandle(requestHandle);
		}

		private static Int32 QueryHttpIntegerHeader(IntPtr requestHandle, NativeMethods.Query queryOption)
		{
			// The header is requested as a number into an 8-byte buffer whose size comes from
			// Marshal.SizeOf. The result is truncated to Int32, and a query failure throws.
			ulong value = 0;
			int valueSize = Marshal.SizeOf(value);
			if (!NativeMethods.WinHttpQueryHeaders(requestHandle, queryOption | NativeMethods.Query.FlagNumber, null, ref value, ref valueSize, IntPtr.Zero))
			{
				throw ExceptionHelper.NativeException("Could not parse HTTP header.");
			}
			return (Int32)value;
		}

		/// <summary>
		/// Collects every occurrence of a header. WinHTTP advances index after each successful
		/// fetch, so the loop runs while index moves. Example with two Set-Cookie headers "a=1" and
		/// "b=2": pass one moves index from 0 to 1 and gives "a=1". Pass two moves it from 1 to 2
		/// and gives "a=1,b=2". Pass three fails the size query and breaks. An absent header
		/// returns an empty string.
		/// </summary>
		private static String QueryHttpStringHeader(IntPtr requestHandle, NativeMethods.Query queryOption)
		{
			Int32 bufferSize = 0;
			var builder = new StringBuilder();
			Int32 index = 0, oldIndex;
			string result = String.Empty;

			do
			{
				oldIndex = index;
				// First query for the size of the header.
				if (!NativeMethods.WinHttpQueryHeaders(requestHandle, queryOption, null, (StringBuilder) null, ref bufferSize, ref index))
				{
					int lastWin32Error = Marshal.GetLastWin32Error();
					// The only expected error is that the buffer size is too small.
					if (lastWin32Error != (int) NativeMethods.Error.InsufficientBuffer)
					{
						// Any other error, such as the header not being present, ends the loop
						// with the values collected so far.
						break;
					}
				}
				else
				{
					// Success on a null buffer leaves nothing to read, so the loop stops.
					break;
				}
				builder.EnsureCapacity(bufferSize);
				// Query again using the appropriate size of the header.
				if (!NativeMethods.WinHttpQueryHeaders(requestHandle, queryOption, null, builder, ref bufferSize, ref index))
				{
					throw ExceptionHelper.NativeException("Could not parse HTTP header.");
				}

				// A comma separates values only from the second occurrence on, so a single header
				// carries no leading comma.
				if(oldIndex > 0)
					result += ",";

				result += builder.ToString();
			} while (index > oldIndex);
			return result;
		}

		private Boolean SendBody(IntPtr requestHandle, Stream requestStream)
		{
 			// Buffer size is the smaller of PostBufferSize and the body length. With a post buffer
 			// of 8192, a 3000-byte body takes one 3000-byte write, while a 20000-byte body goes as
 			// 8192, 8192 and 3616. The caller ensures the length is non-zero.
 			var buffer = new Byte[Math.Min((long) this.PostBufferSize, requestStream.Length)];
			long totalBytesWritten = 0;
			while (true)
			{
				// Reading starts at the stream's current position. The stream must therefore be at
				// its start, or the total checked below falls short of Length and the send fails.
				int bytesRead = requestStream.Read(buffer, 0, buffer.Length);
				if (bytesRead == 0)
					break;
				int bytesWritten = 0;
				// Interpret partial writes as failures for now.
				if (!NativeMethods.WinHttpWriteData(requestHandle, buffer, bytesRead, ref bytesWritten) || bytesWritten != bytesRead)
				{
					if (Log.IsInfoEnabled)
						Log.InfoFormat(CultureInfo.InvariantCulture, "Failed to send body, bytesWritten={0}, bytesRead={1}, totalBytesWritten={2}, using {3}", bytesWritten, bytesRead, totalBytesWritten, request.RequestId);
					// Fail if a write operation fails to put nothing on the wire.
					// Failing on partial writes as well should actually be unnecessary, but we stay on
					// the safe side for now to not regress existing behavior.
					ThrowSendFailureException();
				}
				// Counts only confirmed writes, which the final length check relies on.
				totalBytesWritten += bytesWritten;
			}
			// Catches a stream that ended before its reported Length, so a body shorter than the
			// announced content length is not left unreported.
			if (totalBytesWritten != requestStream.Length)
			{
				if (Log.IsInfoEnabled)
					Log.InfoFormat(CultureInfo.InvariantCulture, "Failed to send body, totalBytesWritten={0}, requestStream.Length={1}, using {2}", totalBytesWritten, requestStream.Length, request.RequestId);
				// Fail if a bytes written != bytes read ever happened (possibly some binary data has not been transmitted).
				// Fail if available bytes != bytes read (possibly some binary data has not been transmitted).
				ThrowSendFailureException();
			}
			return true;
		}
	}
}
