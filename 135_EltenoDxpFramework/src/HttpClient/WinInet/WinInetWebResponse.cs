/*
 * WinInet-specific steps for the NativeWebResponse base, supplied through protected overrides:
 * opening a request handle, applying timeouts, headers and credentials, sending the body,
 * classifying send errors, prompting through WinInet dialogs, and reading the status, headers,
 * cookies and data back. Cookie headers are not sent as headers. They are written into the WinInet
 * cookie jar for the response URI, and WinInet attaches them itself. Static helpers wrap
 * HttpQueryInfo, InternetSetOption and InternetErrorDlg. The only per-instance state is
 * retryAttempts, which caps how often a dialog-forced retry is granted across calls to
 * AcquireUserInput.
 */
using Elteno.Dxp.Internal.Diagnostics;
namespace Elteno.Dxp.Framework.HttpClient.WinInet
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Net;
	using System.Net.Mime;
	using System.Text;
	using System.Threading;
	using System.Globalization;
	using System.Runtime.InteropServices;

	using Elteno.Dxp.Framework.HttpClient;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Properties;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Services;

	using log4net;

	/// <summary>
	/// Sealed WinInet implementation of NativeWebResponse. Every override works on the native
	/// request handle passed in by its caller.
	/// </summary>
	[FriendVisible( true )]
	internal sealed class WinInetWebResponse : NativeWebResponse
	{
		private static readonly ILog Log = LogManager.GetLogger( typeof( WinInetWebResponse ) );
		/// <summary>
		/// Native code reported for an invalid server response; ShouldRetryRequestImmediately
		/// retries it a bounded number of times.
		/// </summary>
		private const int HttpInvalidServerResponseError = 12152;
		/// <summary>
		/// Upper bound on the caller-owned tries counter for invalid-server-response retries.
		/// </summary>
		private const int MaxInvalidServerResponseRetries = 3;
		/// <summary>
		/// Counts retries granted after InternetErrorDlg returned InternetForceRetry;
		/// AcquireUserInput refuses once it reaches MaxRetryAttempts.
		/// </summary>
		private int retryAttempts;

		internal WinInetWebResponse( NativeHttpClient httpClient, WinInetWebRequest request )
			: base( httpClient, request )
		{
		}

		public static bool TryGetCookiesEx( string uri, out string cookieString )
		{
			return WinInetClient.TryGetCookiesEx( uri, out cookieString );
		}

		/// <summary>
		/// Does nothing and returns true unless the SetCookiesFederated setting is on and
		/// cookieString is non-null. Otherwise it ends the WinInet browser session first and then
		/// writes the cookies, so the fresh cookies are what remains for the URL.
		/// </summary>
		public static bool ResetCookiesFromBrowserControl( string url, string cookieString )
		{
			// The Web browser isn't notified of this event, no need to keep the session related cookie updated after EndBrowserSession.
			// It seems to work to do the order as under so that the new cookie will be updated if we use the new SSO web browser.
			if ( Properties.Settings.Default.SetCookiesFederated && cookieString != null )
			{
				Log.Debug( "Reset browser session " + EltenoPrincipal.HashServerSessionIdInCookieHeader( cookieString ) );
				// A failure to end the session is only logged; the cookies are still written and
				// their result is returned.
				if ( !NativeMethods.InternetSetOption( IntPtr.Zero, NativeMethods.Option.EndBrowserSession, null, 0 ) )
				{
					int errorCode = Marshal.GetLastWin32Error();
					Log.WarnFormat( CultureInfo.InvariantCulture, "Failed to reset session in browser control {0}.", errorCode );
				}
				return SetCookiesEx( url, cookieString );
			}
			return true;
		}

		/// <summary>
		/// Null or empty input counts as success. Parsing goes through CookieContainer, which
		/// expects comma-separated Set-Cookie syntax, so ';' is turned into ','. For example "a=1;
		/// b=2" becomes "a=1, b=2" and yields two cookies, a and b.
		/// </summary>
		private static bool SetCookiesEx( string url, string cookieString )
		{
			if ( string.IsNullOrEmpty( cookieString ) )
			{
				Log.Debug( "Set cookie ex: (none)." );
				return true;
			}

			// The debug text hashes the server session id rather than logging it raw.
			if ( Log.IsDebugEnabled )
			{
				Log.Debug( "Set cookies ex: " + EltenoPrincipal.HashServerSessionIdInCookieHeader( cookieString.Replace( ';', ',' ) ) );
			}

			CookieContainer container = new CookieContainer();
			Uri uri = new Uri( url );
			bool result = true;
			try
			{
				container.SetCookies( uri, cookieString.Replace( ';', ',' ) );
			}
			catch ( CookieException ex )
			{
				Log.Warn( "Failed to set cookies from header '" + EltenoPrincipal.HashServerSessionIdInCookieHeader( cookieString ) + "': ", ex );
				// A parse failure returns false before any cookie reaches WinInet.
				return false;
			}
			foreach ( Cookie cookie in container.GetCookies( uri ) )
			{
				if ( Log.IsDebugEnabled )
				{
					Log.Debug( "Set cookie ex: " + EltenoPrincipal.GetCookieLogString( cookie ) );
				}
				// Because && short-circuits, after the first failed write the remaining cookies
				// are not passed to WinInetClient, and false is returned.
				result = result && WinInetClient.SetCookiesEx( url, cookie );
			}
			return result;
		}

		/// <summary>
		/// Reads the jar for the original request URI, not for ResponseUri.
		/// </summary>
		public override bool TryGetCookies( out string cookieString )
		{
			return WinInetClient.TryGetCookies( request.RequestUri.AbsoluteUri, out cookieString );
		}

		/// <summary>
		/// The cache policy value is reused directly as the WinInet open flags, and connection
		/// behaviour bits are ORed in. Only PathAndQuery is passed, because the host and port
		/// belong to the session handle.
		/// </summary>
		protected override IntPtr OpenRequest( IntPtr sessionHandle, Uri targetUri, string connectionMethod, string protocol, long cachePolicyflags, IntPtr contextPointer, bool keepAlive )
		{
			NativeMethods.Flags flags = (NativeMethods.Flags) cachePolicyflags;

			if ( keepAlive )
			{
				flags |= NativeMethods.Flags.KeepConnection;
			}

			// The scheme comparison ignores case, so "HTTPS" also gets the Secure flag.
			if ( string.Equals( targetUri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase ) )
			{
				flags |= NativeMethods.Flags.Secure;
			}

			IntPtr requestHandle = NativeMethods.HttpOpenRequest( sessionHandle, connectionMethod, targetUri.PathAndQuery, protocol, null, null, flags, contextPointer );
			// Without keep-alive the server is asked to close the connection. This goes through
			// AddRequestHeader, so it is merged like any other non-cookie header.
			if ( !keepAlive )
			{
				AddRequestHeader( requestHandle, "Connection: Close" );
			}
			return requestHandle;
		}

		/// <summary>
		/// Applies one timeout in milliseconds to receive, send and connect. Any option that cannot
		/// be set throws a native exception.
		/// </summary>
		protected override void SetTimeout( IntPtr requestHandle, int timeout )
		{
			// Timeout.Infinite is -1, which WinInet would read as a signed value, so it becomes
			// the largest positive int.
			if ( timeout == Timeout.Infinite )
			{
				timeout = int.MaxValue; //WinInet timers are signed integers
			}

			// Receive timeout add at least one hour to cover long downloads.
			if ( !NativeMethods.InternetSetOption( requestHandle, NativeMethods.Option.ReceiveTimeout, BitConverter.GetBytes( Math.Max( timeout, (int) TimeSpan.FromHours( 1 ).TotalMilliseconds ) ), Marshal.SizeOf( typeof( int ) ) ) )
			{
				throw ExceptionHelper.NativeException( "Could not set receive time-out on request {0}.", requestHandle.ToInt64() );
			}

			if ( !NativeMethods.InternetSetOption( requestHandle, NativeMethods.Option.SendTimeout, BitConverter.GetBytes( timeout ), Marshal.SizeOf( typeof( int ) ) ) )
			{
				throw ExceptionHelper.NativeException( "Could not set send time-out on request {0}.", requestHandle.ToInt64() );
			}

			if ( !NativeMethods.InternetSetOption( requestHandle, NativeMethods.Option.ConnectTimeout, BitConverter.GetBytes( timeout ), Marshal.SizeOf( typeof( int ) ) ) )
			{
				throw ExceptionHelper.NativeException( "Could not set connect time-out on request {0}.", requestHandle.ToInt64() );
			}
		}

		/// <summary>
		/// Intentionally empty. Cookies reach the server through the WinInet jar filled by
		/// AddRequestHeader, not as per-request headers.
		/// </summary>
		protected override void UpdateCookieHeaders( IntPtr requestHandle )
		{
		}

		/// <summary>
		/// Cookie headers are detected by a case-insensitive "Cookie" prefix and redirected to the
		/// jar. Every other header is added with Add|Coalesce, so it is merged into an existing
		/// header of the same name. A failed add is logged at debug level and does not stop the
		/// request.
		/// </summary>
		protected override void AddRequestHeader( IntPtr requestHandle, string header )
		{
			// Cookie headers are stored in the WinInet cookie jar instead of added as headers, so
			// the native layer sends them once.
			if ( header.StartsWith( HttpRequestHeader.Cookie.ToString(), StringComparison.CurrentCultureIgnoreCase ) )
			{
				// text after the the ':'
				string cookie = header.Substring( header.IndexOf( ':' ) + 1 ).Trim();
				// Takes the text after the first ':', trimmed; "Cookie: a=1" stores "a=1" for
				// ResponseUri.
				SetCookies( cookie );

				// don't send cookies here - will cause duplicate issues
				return;
			}

			if ( !NativeMethods.HttpAddRequestHeadersW( requestHandle, header + Environment.NewLine, header.Length, (uint) ( (int) NativeMethods.RequestHeaderFlag.Add | (int) NativeMethods.RequestHeaderFlag.Coalesce ) ) )
			{
				int errorCode = Marshal.GetLastWin32Error();
				Log.DebugFormat( CultureInfo.InvariantCulture, "Failed to add request header on {0}, error {1}, header {2}", request.RequestId, errorCode, header );
			}
		}

		/// <summary>
		/// Add|Replace overwrites an existing header of the same name, or adds it if absent.
		/// Failure is only logged.
		/// </summary>
		protected override void ReplaceRequestHeader( IntPtr requestHandle, string header )
		{
			if ( !NativeMethods.HttpAddRequestHeadersW( requestHandle, header + Environment.NewLine, header.Length, unchecked( (uint) ( (int) NativeMethods.RequestHeaderFlag.Add | (int) NativeMethods.RequestHeaderFlag.Replace ) ) ) )
			{
				int errorCode = Marshal.GetLastWin32Error();
				Log.DebugFormat( CultureInfo.InvariantCulture, "Failed to set request header on {0}, error {1}, header {2}", request.RequestId, errorCode, header );
			}
		}

		/// <summary>
		/// A body-less request is sent in one HttpSendRequest call with no optional data; otherwise
		/// SendBody chooses between a single send and a streamed upload.
		/// </summary>
		protected override bool SendRequestCore( IntPtr requestHandle, HybridStream requestStream )
		{
			//Send the request.
			if ( requestStream.Length == 0 )
			{
				return NativeMethods.HttpSendRequest( requestHandle, null, 0, null, 0 );
			}

			return SendBody( requestHandle, requestStream );
		}

		/// <summary>
		/// tries is owned by the caller and incremented here only for invalid server responses.
		/// Starting from 0, the results are true, true, true, then false on the fourth occurrence.
		/// ForceRetry is always retried, and every other code is refused.
		/// </summary>
		protected override bool ShouldRetryRequestImmediately( int errorCode, int maxImmediateRetries, ref int tries )
		{
			switch ( errorCode )
			{
				// ERROR_INTERNET_FORCE_RETRY
				case ( (int) NativeMethods.Error.InternetForceRetry ):
					return true;
				// ERROR_HTTP_INVALID_SERVER_RESPONSE
				case HttpInvalidServerResponseError:
					return ++tries <= MaxInvalidServerResponseRetries;
			}

			return false;
		}

		protected override string ReadContentType( IntPtr requestHandle )
		{
			return QueryHttpStringHeader( requestHandle, NativeMethods.Query.ContentType );
		}

		/// <summary>
		/// Throws, through QueryHttpIntegerInformation, when the status cannot be read.
		/// </summary>
		protected override HttpStatusCode GetHttpStatusCode( IntPtr requestHandle )
		{
			return (HttpStatusCode) QueryHttpIntegerInformation( requestHandle, NativeMethods.Query.StatusCode );
		}

		protected override string ReadCookies( IntPtr requestHandle )
		{
			return QueryHttpStringHeader( requestHandle, NativeMethods.Query.HttpQuerySetCookie );
		}

		/// <summary>
		/// Two-call pattern. The first query with zero length is expected to fail with
		/// InternetBufferTooSmall and report the needed size in len. The second call fills the
		/// enlarged builder. Any other outcome is logged and yields null.
		/// </summary>
		protected override Uri GetResponseUri( IntPtr handle )
		{
			StringBuilder sb = new StringBuilder();
			int len = 0;

			bool result = NativeMethods.InternetQueryOption( handle, NativeMethods.Option.Url, sb, ref len );

			int error = Marshal.GetLastWin32Error();
			if ( !result && error == ( (int) NativeMethods.Error.InternetBufferTooSmall ) )
			{
				sb.EnsureCapacity( len );
				if ( !NativeMethods.InternetQueryOption( handle, NativeMethods.Option.Url, sb, ref len ) )
				{
					error = Marshal.GetLastWin32Error();
					Log.DebugFormat( Localization.InvariantCulture, "Could not get response uri: {0}.", error );
					return null;
				}

				return new Uri( sb.ToString() );
			}

			Log.DebugFormat( Localization.InvariantCulture, "Could not get response uri: {0}.", error );
			return null;
		}

		/// <summary>
		/// The cookie name argument is null, so cookiestr itself carries name=value pairs. They are
		/// stored for ResponseUri, and a refusal throws.
		/// </summary>
		private void SetCookies( string cookiestr )
		{
			if ( !NativeMethods.InternetSetCookie( ResponseUri.AbsoluteUri, null, cookiestr ) )
			{
				throw ExceptionHelper.NativeException( Localization.FormatInvariant( "Could not set cookie {0}.", cookiestr ) );
			}
		}

		protected override string GetResponseHeaders( IntPtr requestHandle )
		{
			// Raw headers come back as one string separated by CRLF; instances of the same query
			// are joined with ','.
			return QueryHttpStringHeader( requestHandle, NativeMethods.Query.RawHeadersCrLf ); //HTTP_QUERY_RAW_HEADERS_CRLF
		}

		/// <summary>
		/// Reads at most buffer.Length bytes, and bytesRead receives the count. Under
		/// InternetReadFile semantics, success with zero bytes marks the end of the response.
		/// </summary>
		protected override bool ReadResponseData( IntPtr requestHandle, byte[] buffer, ref int bytesRead )
		{
			return NativeMethods.InternetReadFile( requestHandle, buffer, buffer.Length, ref bytesRead );
		}

		protected override AuthenticationInfo QueryAuthenticationSchemes( IntPtr requestHandle )
		{
			// A 407 status means the challenge came from a proxy; every other status is treated as
			// a server challenge.
			AuthenticationInfo result = ( StatusCode == HttpStatusCode.ProxyAuthenticationRequired )
			                            	? new AuthenticationInfo( AuthenticationTarget.Proxy )
			                            	: new AuthenticationInfo( AuthenticationTarget.Server );

			// A proxy's challenge is read from Proxy-Authenticate, a server's from WWW-Authenticate;
			// preferred and supported schemes are the same set.
			var schemeStrings = QueryHttpStringHeaderAsList( requestHandle, result.Target == AuthenticationTarget.Proxy ? NativeMethods.Query.ProxyAuthenticate : NativeMethods.Query.WwwAuthenticate );

			// All offered schemes become one flags value, used as both preferred and supported.
			result.PreferredScheme = NativeMethods.AuthenticationScheme.ToAuthenticationSchemes( schemeStrings );
			result.SupportedSchemes = result.PreferredScheme;

			return result;
		}

		protected override void SetCredentials( IntPtr requestHandle, WebAuthenticationCredentials credentials )
		{
			// Basic is sent as an Authorization header built here; other schemes hand username and
			// password to WinInet as options.
			if ( request.AuthenticationSchemes == AuthenticationSchemes.Basic )
			{
				string authenticationString = BasicAuthenticator.GetAuthenticationString( request, new NetworkCredential( credentials.Username, credentials.Password ) );
				// The header name comes from HttpRequestHeader.Authorization.ToString(), giving
				// "Authorization:<value>".
				AddRequestHeader( requestHandle, HttpRequestHeader.Authorization + ":" + authenticationString );
			}
			else
			{
				SetOption( NativeMethods.Option.Username, requestHandle, credentials.Username );
				SetOption( NativeMethods.Option.Password, requestHandle, credentials.Password );
			}
		}

		/// <summary>
		/// Proxy credentials are always handed to WinInet as options, whatever the scheme.
		/// </summary>
		protected override void SetProxyCredentials( IntPtr requestHandle, WebAuthenticationCredentials credentials )
		{
			SetOption( NativeMethods.Option.ProxyUsername, requestHandle, credentials.Username );
			SetOption( NativeMethods.Option.ProxyPassword, requestHandle, credentials.Password );
		}

		/// <summary>
		/// Determines whether to skip the automatic login for credentials supplied to autorization using negotiation.
		/// Config value automaticLogonPolicyForWindowsCredntialsOnAllDomains set to false fix the problem with missing SPNs.
		/// See http://support.microsoft.com/kb/050066 for detailes about this issue.
		/// </summary>
		protected override bool SetAutoLoginPolicy( AuthenticationInfo authenticationInfo, IntPtr requestHandle )
		{
			// Returns false only when Integrated Windows authentication is preferred, the request
			// has no credentials or only the default ones, and neither the all-domains setting nor
			// pre-authentication server membership allows it. Every other case returns true.
			if ( ( authenticationInfo.PreferredScheme & AuthenticationSchemes.IntegratedWindowsAuthentication ) != 0 )
			{
				if ( TraceLogger.IsTraceEnabled( Log ) || httpClient.HttpLoggingEnabled )
				{
					Log.DebugFormat( CultureInfo.InvariantCulture, "SetAutoLoginPolicy {0} for {1} {2} {3} {4}", request.RequestUri, request.RequestId, request.Credentials, ServicesSettings.Instance.Authentication.AllowAutomaticLogonPolicyForWindowsCredentialsOnAllDomains, ServerInformation.IsAmongPreAuthenticationServers( request ) );
				}
				if ( request.Credentials == null || request.Credentials == CredentialCache.DefaultCredentials )
				{
					return ServicesSettings.Instance.Authentication.AllowAutomaticLogonPolicyForWindowsCredentialsOnAllDomains
						|| ServerInformation.IsAmongPreAuthenticationServers( request );
				}
			}
			return true;
		}

		/// <summary>
		/// Shows the WinInet error dialog for sendResult and returns whether the request should be
		/// sent again. StartPrompt and EndPrompt bracket the dialog, and the finally block makes
		/// EndPrompt run even when an exception is thrown.
		/// </summary>
		protected override bool AcquireUserInput( IntPtr requestHandle, int sendResult )
		{
			// Once the forced-retry budget is used up, no dialog is shown at all.
			if ( retryAttempts >= MaxRetryAttempts )
			{
				return false;
			}

			bool forcedRetry = false;
			try
			{
				request.StartPrompt();

				Log.DebugFormat( CultureInfo.InvariantCulture, "Prompting for user input using {0}, for {1}.", request.RequestId, (NativeMethods.Error) sendResult );

				var result = ShowInternetDialog( requestHandle, sendResult );

				// An invalid handle and a user cancel both throw. A forced retry is granted only
				// while the budget lasts. For a Success result, the outcome depends on the
				// original error.
				switch ( result )
				{
					case NativeMethods.Error.InvalidHandle:
						throw ExceptionHelper.NativeException( "An invalid handle {0} was used.", requestHandle.ToInt32() );
					case NativeMethods.Error.Canceled:
						throw new WebException( "The request was canceled.", WebExceptionStatus.RequestCanceled );
					case NativeMethods.Error.InternetForceRetry:
						forcedRetry = true;
						break;
					case NativeMethods.Error.Success:
						switch ( (NativeMethods.Error) sendResult )
						{
							// For these certificate errors a successful dialog means the user
							// accepted them, so the request is retried.
							case NativeMethods.Error.InternetSecCertDateInvalid:
							case NativeMethods.Error.InternetSecCertCnInvalid:
							case NativeMethods.Error.InternetClientAuthCertNeeded:
							case NativeMethods.Error.InternetInvalidCa:
								return true;
							// A revocation check failure is retried only if IgnoreRevocation could
							// be added to the security flags; otherwise the request is not
							// retried.
							case NativeMethods.Error.InternetSecCertRevFailed:
								if ( AppendOptionFlag( requestHandle, NativeMethods.Option.SecurityFlags, (int) NativeMethods.SecurityOptions.IgnoreRevocation ) )
									return true;
								break;
						}
						break;
				}

				if ( forcedRetry && retryAttempts < MaxRetryAttempts )
				{
					retryAttempts++;
					return true;
				}

				// Any other dialog result, including Success for errors not listed above, ends
				// without a retry.
				return false;
			}
			finally
			{
				request.EndPrompt();
			}
		}

		/// <summary>
		/// Maps a send result to an action. Connection, name resolution, timeout and secure-channel
		/// errors throw a WebException with the matching status. Certificate, redirect and
		/// mixed-security errors return true so that the caller prompts. Everything else returns
		/// false.
		/// </summary>
		protected override bool HandleSendResult( IntPtr requestHandle, long sendResult )
		{
			bool retryWithPrompt = false;

			switch ( (NativeMethods.Error) sendResult )
			{
				//all is well
				case NativeMethods.Error.Success:
					retryWithPrompt = false;
					break;

				// A login failure falls through with false, leaving authentication handling to the
				// caller.
				case NativeMethods.Error.InternetInvalidOperation_LoginFailure:
					break;

				case NativeMethods.Error.InternetConnectionReset:
					var e = CreateWebException( Localization.FormatInvariant( "The underlying connection was reset: An unexpected error occurred on a send." ), WebExceptionStatus.ConnectionClosed, ResponseUri );
					throw e;

				case NativeMethods.Error.InternetCannotConnect:
					throw CreateWebException( Localization.FormatInvariant( "Cannot connect to host '{0}'.", ResponseUri.Host ), WebExceptionStatus.ConnectFailure, ResponseUri );

				case NativeMethods.Error.InternetNameNotResolved:
					throw CreateWebException( Localization.FormatInvariant( "Cannot resolve host name '{0}'.", ResponseUri.Host ), WebExceptionStatus.NameResolutionFailure, ResponseUri );

				case NativeMethods.Error.InternetTimeout:
					throw CreateWebException( Localization.FormatInvariant( "The request timed out {0}.", ResponseUri ), WebExceptionStatus.Timeout, ResponseUri );

				// Client-certificate and channel errors are thrown here instead of being prompted
				// for.
				case NativeMethods.Error.InternetClientAuthCertNeeded:
				case NativeMethods.Error.InternetSecurityChannelError:
				case NativeMethods.Error.Explorer6CertError:
					throw CreateWebException( "The request was aborted: Could not create SSL/TLS secure channel. Contact the administrator to make sure that the SSL certificate has been installed.", WebExceptionStatus.SecureChannelFailure, ResponseUri );

				//have to individually enumerate these statuses
				case NativeMethods.Error.InternetSecCertErrors:
				case NativeMethods.Error.HttpCookieNeedsConfirmation:
				case NativeMethods.Error.HttpRedirectNeedsConfirmation:
				case NativeMethods.Error.InternetSecInvalidCert:
				case NativeMethods.Error.InternetSecCertRevoked:
				case NativeMethods.Error.InternetHttpToHttpsOnRedir:
				case NativeMethods.Error.InternetHttpsToHttpOnRedir:
				case NativeMethods.Error.InternetHttpsHttpSubmitRedir:
				case NativeMethods.Error.InternetMixedSecurity:
				case NativeMethods.Error.InternetChgPostIsNonSecure:
				case NativeMethods.Error.InternetInvalidCa:
				case NativeMethods.Error.InternetPostIsNonSecure:
				case NativeMethods.Error.InternetSecCertCnInvalid:
				case NativeMethods.Error.InternetSecCertDateInvalid:
				case NativeMethods.Error.InternetClientAuthNotSetup:
					retryWithPrompt = true;
					break;

				// we can potentially prompt and retry
				case NativeMethods.Error.InternetForceRetry:
				case NativeMethods.Error.InternetDialogPending:
				case NativeMethods.Error.InternetHandleExists:
				case NativeMethods.Error.InternetInsertCdrom:
				case NativeMethods.Error.InternetInvalidProxyRequest:
				case NativeMethods.Error.InternetAsyncThreadFailed:
				case NativeMethods.Error.InternetRetryDialog:
				case NativeMethods.Error.InternetNeedUi:
				case NativeMethods.Error.InternetRedirectSchemeChange:
				case NativeMethods.Error.InternetFortezzaLoginNeeded:
				// Unlisted codes join the listed ones: nonzero codes are only logged, and the
				// result stays false.
				default:
					if ( sendResult != 0 )
					{
						if ( Log.IsDebugEnabled )
						{
							Log.DebugFormat( "WinInet request {0} failed with code ({1}): {2}.", request.RequestId, sendResult, (NativeMethods.Error) sendResult );
						}
					}
					break;
			}
			return retryWithPrompt;
		}

		protected override bool CloseRequest( IntPtr requestHandle )
		{
			return NativeMethods.InternetCloseHandle( requestHandle );
		}

		#region Helper Methods (static) Request

		/// <summary>
		/// Non-POST requests, and POST requests whose media type is text/xml (a parameter such as
		/// charset is ignored), are sent in one call with the whole body. Other POST bodies are
		/// streamed with HttpSendRequestEx, InternetWriteFile and HttpEndRequest. A ContentType
		/// string that cannot be parsed throws from the ContentType constructor.
		/// </summary>
		private bool SendBody( IntPtr requestHandle, HybridStream requestStream )
		{
			// don't do this for SOAP - this will be chunked on the server
			if ( !"POST".Equals( request.Method, StringComparison.OrdinalIgnoreCase )
				|| ( !string.IsNullOrEmpty( request.ContentType ) && "text/xml".Equals( new ContentType( request.ContentType ).MediaType, StringComparison.OrdinalIgnoreCase ) ) )
			{
				byte[] requestData = null;
				if ( requestStream != null )
				{
					//memstream.ToArray() is more expensive than buffer.GetBuffer()...
					requestData = requestStream.GetBuffer();
				}
				else
				{
					using ( MemoryStream ms = new MemoryStream() )
					{
						InternalIOUtilities.CopyContentTo( requestStream, ms );
						requestData = ms.GetBuffer();
					}
				}
				return NativeMethods.HttpSendRequest( requestHandle, null, 0, requestData, (int) requestStream.Length );
			}

			NativeMethods.InternetBuffers buffers = new NativeMethods.InternetBuffers();
			var size = (uint) Marshal.SizeOf( buffers );
			buffers.dwStructSize = size;
			// The total is declared up front, and the loop must write exactly that many bytes.
			buffers.dwBufferTotal = (uint) requestStream.Length;

			bool sendRequestResult = NativeMethods.HttpSendRequestEx( requestHandle, ref buffers, IntPtr.Zero, NativeMethods.Flags.Initiate, IntPtr.Zero );
			if ( sendRequestResult )
			{
				// The chunk is at most PostBufferSize bytes; a 10-byte body gets a 10-byte buffer.
				byte[] bytes = new byte[Math.Min( PostBufferSize, requestStream.Length )];
				long writtenBytes = 0;
				while ( true )
				{
					int length = requestStream.Read( bytes, 0, bytes.Length );
					if ( length == 0 )
					{
						break;
					}

					int bytesWritten = 0;
					// A failed or partial write throws immediately; chunks are never resent.
					if ( !NativeMethods.InternetWriteFile( requestHandle, bytes, length, ref bytesWritten ) || bytesWritten != length )
					{
						ThrowSendFailureException();
					}

					writtenBytes += bytesWritten;
				}
				//did we error?
				if ( writtenBytes != requestStream.Length )
				{
					ThrowSendFailureException();
				}
				// HttpEndRequest runs only after every byte has been written, and its result
				// becomes the return value.
				sendRequestResult = NativeMethods.HttpEndRequest( requestHandle, IntPtr.Zero, NativeMethods.Flags.Initiate, IntPtr.Zero );
			}

			return sendRequestResult;
		}

		#endregion

		#region Helper Methods (static) Headers and Options

		private static void SetOption( NativeMethods.Option option, IntPtr connectionHandle, string value )
		{
			// The length is a character count, and a null value is passed with length 0.
			int len = value == null ? 0 : value.Length;
			NativeMethods.InternetSetOption( connectionHandle, option, value, len );
		}

		/// <summary>
		/// Reads headers in request. This supports multiple headers with the same name. For example:
		/// WWW-Authenticate: Negotiate
		/// WWW-Authenticate: NTLM
		/// WWW-Authenticate: Basic realm=”Ringo”
		/// </summary>
		/// <returns>All headers concatenated by ','</returns>
		private static string QueryHttpStringHeader( IntPtr requestHandle, NativeMethods.Query queryFlags )
		{
			// No matching header gives an empty list, which joins to an empty string.
			var str = QueryHttpStringHeaderAsList( requestHandle, queryFlags );
			return string.Join( ",", str );
		}

		/// <summary>
		/// Reads headers in request. This supports multiple values in each header, for example:
		/// WWW-Authenticate: Negotiate
		/// WWW-Authenticate: NTLM
		/// WWW-Authenticate: Basic realm=”Ringo”
		/// </summary>
		/// <returns>The list of values for specified header(s).</returns>
		private static List<string> QueryHttpStringHeaderAsList( IntPtr requestHandle, NativeMethods.Query queryFlags )
		{
			// Each pass asks for the size with a null buffer, then reads the value. On success
			// WinInet advances queryIndex to the next instance of the header. The loop stops when
			// the index stops advancing or when the size query does not report
			// InternetBufferTooSmall, for example when no further instance exists. With two
			// WWW-Authenticate headers, the index goes 0→1 and then 1→2, and the list holds two
			// values.
			int queryIndex = 0;
			int previousQueryIndex;
			List<string> headers = new List<string>();
			do
			{
				int bufferLength = 0;
				StringBuilder buffer = new StringBuilder();

				previousQueryIndex = queryIndex;

				bool result = NativeMethods.HttpQueryInfo( requestHandle, queryFlags, null, ref bufferLength, ref queryIndex );
				int error = Marshal.GetLastWin32Error();

				if ( result || error != (int) NativeMethods.Error.InternetBufferTooSmall )
				{
					break;
				}

				//create buffer
				buffer.EnsureCapacity( bufferLength );

				//query header
				if ( !NativeMethods.HttpQueryInfo( requestHandle, queryFlags, buffer, ref bufferLength, ref queryIndex ) )
				{
					// The size was known, so a failing second read throws instead of silently
					// returning fewer values.
					throw ExceptionHelper.NativeException( "Could not parse HTTP header." );
				}

				//add to list of header values
				headers.Add( buffer.ToString() );
			}
			while ( queryIndex > previousQueryIndex );

			return headers;
		}

		/// <summary>
		/// Reads a numeric header from the specified request. If no header is returned, an exception will be thrown.
		/// </summary>
		/// <param name="handle">The request.</param>
		/// <param name="queryFlags">The query flags.</param>
		/// <returns>The value of the specified header.</returns>
		private static int QueryHttpIntegerInformation( IntPtr handle, NativeMethods.Query queryFlags )
		{
			// The Number modifier makes HttpQueryInfo write a 4-byte integer into information;
			// index 0 selects the first instance.
			int information = 0;
			int infoLength = sizeof( int );
			int index = 0;

			//the query will fail if the header is not present, so only include the header (HTTP_QUERY_HEADER) in the query flags
			if ( !NativeMethods.HttpQueryInfo( handle, queryFlags | NativeMethods.Query.Number, ref information, ref infoLength, ref index ) )
			{
				throw ExceptionHelper.NativeException( "Could not query Integer info {0} from handle {1}.", queryFlags, handle.ToInt32() );
			}

			return information;
		}

		/// <summary>
		/// InternetRetryDialog means the dialog asked to be shown again, so it loops until any
		/// other result. ChangeOptions lets the user's choices be stored on the request handle for
		/// the next send.
		/// </summary>
		private static NativeMethods.Error ShowInternetDialog( IntPtr requestHandle, int error )
		{
			NativeMethods.Error result;
			do
			{
				result = NativeMethods.InternetErrorDlg( GetParentWindow(), requestHandle, error, NativeMethods.ErrorUserInterfaceFlags.FilterForErrors |
																								  NativeMethods.ErrorUserInterfaceFlags.ChangeOptions |
				                                                                                  NativeMethods.ErrorUserInterfaceFlags.GenerateData, IntPtr.Zero );
			} while ( result == NativeMethods.Error.InternetRetryDialog );

			return result;
		}

		/// <summary>
		/// Reads the current integer option and ORs flag into it, so the bits already set are kept.
		/// The combined value is written to the SecurityFlags option. Either failure is logged at
		/// info level and returns false.
		/// </summary>
		private bool AppendOptionFlag( IntPtr requestHandle, NativeMethods.Option option, int flag )
		{
			int flags = 0;
			int dataSize = sizeof( int );
			if ( !NativeMethods.InternetQueryOption( requestHandle, option, ref flags, ref dataSize ) )
			{
				int error = Marshal.GetLastWin32Error();
				Log.InfoFormat( CultureInfo.InvariantCulture, "Could not get option on {0} for {1} since {2} length {3}.", request.RequestId, option, error, dataSize );
				return false;
			}

			int newFlags = flags | flag;
			if ( !NativeMethods.InternetSetOption( requestHandle, NativeMethods.Option.SecurityFlags, BitConverter.GetBytes( newFlags ), sizeof( int ) ) )
			{
				int error = Marshal.GetLastWin32Error();
				Log.InfoFormat( CultureInfo.InvariantCulture, "Failed to set option on {0} for {1} on request since {2}, old value {3} new value {4}.", request.RequestId, option, error, flags, newFlags );
				return false;
			}

			Log.DebugFormat( CultureInfo.InvariantCulture, "Set option {0} on request {1} from {2} to {3}.", option, request.RequestId, flags, newFlags );

			return true;
		}

		/// <summary>
		/// The foreground window is used as the owner of the dialog, and the desktop window is used
		/// when GetForegroundWindow returns zero.
		/// </summary>
		private static IntPtr GetParentWindow()
		{
			IntPtr parentHwnd = NativeMethods.GetForegroundWindow();

			//if the current thread doesn't have an active window, try the desktop window
			if ( parentHwnd == IntPtr.Zero )
			{
				parentHwnd = NativeMethods.GetDesktopWindow();
			}

			return parentHwnd;
		}

		#endregion
	}
}
