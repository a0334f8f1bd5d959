using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using log4net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.HttpClient
{
	/// <summary>
	/// The WebResponse of a <see cref="NativeWebRequest"/>: sends the request through the native HTTP
	/// library of the derived class (open, set options and headers, send, authenticate, read) when it is
	/// created, and holds the status, headers, cookies and body of the answer.
	/// </summary>
	[FriendVisible(false)]
	internal abstract class NativeWebResponse : WebResponse
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(NativeWebResponse));

		/// <summary>
		/// How many times the user is prompted, or credentials are set, for one request.
		/// </summary>
		protected const int MaxRetryAttempts = 3;

		/// <summary>
		/// How many times a request that failed with a transient error is sent again at once.
		/// </summary>
		private const int MaxImmediateRetries = 2;

		/// <summary>
		/// The HTTP client that sends the request.
		/// </summary>
		protected readonly NativeHttpClient httpClient;

		/// <summary>
		/// The request this is the response of.
		/// </summary>
		protected readonly NativeWebRequest request;

		private readonly WebHeaderCollection headers = new WebHeaderCollection();
		private readonly CookieCollection cookies = new CookieCollection();
		private MemoryStream responseStream;
		private Uri responseUri;
		private HttpStatusCode statusCode;
		private string contentType;

		/// <summary>
		/// Sends <paramref name="request"/> through <paramref name="httpClient"/> and reads the response.
		/// </summary>
		protected NativeWebResponse(NativeHttpClient httpClient, NativeWebRequest request)
		{
			Robustness.ValidateArgumentNotNull("httpClient", httpClient);
			Robustness.ValidateArgumentNotNull("request", request);
			this.httpClient = httpClient;
			this.request = request;
			// Until the server answers, errors name the requested address.
			responseUri = request.RequestUri;
			PostBufferSize = 65536;
			GetResponse();
		}

		/// <summary>
		/// The size of the chunks in which a request body is written.
		/// </summary>
		protected int PostBufferSize { get; }

		/// <summary>
		/// The HTTP status code of the response.
		/// </summary>
		public HttpStatusCode StatusCode
		{
			get { return statusCode; }
		}

		/// <summary>
		/// The cookies the server set in this response.
		/// </summary>
		public CookieCollection Cookies
		{
			get { return cookies; }
		}

		/// <inheritdoc />
		public override Uri ResponseUri
		{
			get { return responseUri; }
		}

		/// <inheritdoc />
		public override WebHeaderCollection Headers
		{
			get { return headers; }
		}

		/// <inheritdoc />
		public override string ContentType
		{
			get { return contentType; }
			set { contentType = value; }
		}

		/// <inheritdoc />
		public override long ContentLength
		{
			get { return responseStream == null ? 0 : responseStream.Length; }
			set { throw new NotSupportedException(); }
		}

		/// <inheritdoc />
		public override Stream GetResponseStream()
		{
			if (responseStream == null)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
			return responseStream;
		}

		/// <inheritdoc />
		public override void Close()
		{
			if (responseStream != null)
			{
				responseStream.Dispose();
				responseStream = null;
			}
		}

		/// <summary>
		/// Gets the cookies the native library holds for the request's address.
		/// </summary>
		public abstract bool TryGetCookies(out string cookieString);

		/// <summary>Gets the address the response came from (after redirects), or null.</summary>
		protected abstract Uri GetResponseUri(IntPtr handle);

		/// <summary>Opens a request handle on the connection.</summary>
		protected abstract IntPtr OpenRequest(IntPtr sessionHandle, Uri targetUri, string connectionMethod, string protocol, long cachePolicyFlags, IntPtr contextPointer, bool keepAlive);

		/// <summary>Sets the time-out in milliseconds (-1 for none) on the request.</summary>
		protected abstract void SetTimeout(IntPtr requestHandle, int timeout);

		/// <summary>Makes the request go through <paramref name="proxyUri"/>.</summary>
		protected virtual void SetProxy(IntPtr requestHandle, Uri proxyUri)
		{
			if (TraceLogger.IsTraceEnabled(Log) || httpClient.HttpLoggingEnabled)
			{
				Log.DebugFormat(CultureInfo.InvariantCulture, "Using proxy {0} for {1} using {2}.", proxyUri, request.RequestUri, request.RequestId);
			}
		}

		/// <summary>Sets the client certificates (at least one) on the request.</summary>
		protected virtual void SetClientCertificates(IntPtr requestHandle, X509CertificateCollection certificates)
		{
			if (TraceLogger.IsTraceEnabled(Log) || httpClient.HttpLoggingEnabled)
			{
				Log.DebugFormat(CultureInfo.InvariantCulture, "Using client certificate {0} for {1} using {2}.", certificates[0].Subject, request.RequestUri, request.RequestId);
			}
		}

		/// <summary>Sets the cookies received so far on the request before it is sent again.</summary>
		protected abstract void UpdateCookieHeaders(IntPtr requestHandle);

		/// <summary>Adds a "Name: value" header to the request.</summary>
		protected abstract void AddRequestHeader(IntPtr requestHandle, string header);

		/// <summary>Adds a "Name: value" header to the request, replacing one of the same name.</summary>
		protected abstract void ReplaceRequestHeader(IntPtr requestHandle, string header);

		/// <summary>Sends the request with its body and waits for the response; false on failure (see the last Win32 error).</summary>
		protected abstract bool SendRequestCore(IntPtr requestHandle, HybridStream requestStream);

		/// <summary>Tells whether a send that failed with <paramref name="errorCode"/> is sent again at once.</summary>
		protected abstract bool ShouldRetryRequestImmediately(int errorCode, int maxImmediateRetries, ref int tries);

		/// <summary>Reads the Content-Type header of the response.</summary>
		protected abstract string ReadContentType(IntPtr requestHandle);

		/// <summary>Reads the status code of the response.</summary>
		protected abstract HttpStatusCode GetHttpStatusCode(IntPtr requestHandle);

		/// <summary>Reads the Set-Cookie headers of the response, joined by ','.</summary>
		protected abstract string ReadCookies(IntPtr requestHandle);

		/// <summary>Reads the raw headers of the response, one a line.</summary>
		protected abstract string GetResponseHeaders(IntPtr requestHandle);

		/// <summary>Reads the next part of the body; <paramref name="bytesRead"/> is 0 at its end.</summary>
		protected abstract bool ReadResponseData(IntPtr requestHandle, byte[] buffer, ref int bytesRead);

		/// <summary>Reads the authentication schemes the server or proxy asks for.</summary>
		protected abstract AuthenticationInfo QueryAuthenticationSchemes(IntPtr requestHandle);

		/// <summary>Sets the credentials for the server on the request.</summary>
		protected abstract void SetCredentials(IntPtr requestHandle, WebAuthenticationCredentials credentials);

		/// <summary>Sets the credentials for the proxy on the request.</summary>
		protected abstract void SetProxyCredentials(IntPtr requestHandle, WebAuthenticationCredentials credentials);

		/// <summary>Tells (and sets up) whether the default Windows credentials may be sent for the schemes asked.</summary>
		protected abstract bool SetAutoLoginPolicy(AuthenticationInfo authenticationInfo, IntPtr requestHandle);

		/// <summary>Lets the user resolve the failure <paramref name="sendResult"/>; true when the request is to be sent again.</summary>
		protected abstract bool AcquireUserInput(IntPtr requestHandle, int sendResult);

		/// <summary>Turns the failure <paramref name="sendResult"/> into an exception, or tells whether the user is to be asked (true).</summary>
		protected abstract bool HandleSendResult(IntPtr requestHandle, long sendResult);

		/// <summary>Closes the request handle.</summary>
		protected abstract bool CloseRequest(IntPtr requestHandle);

		/// <summary>
		/// Creates a WebException for a failure of the request to <paramref name="uri"/>.
		/// </summary>
		protected WebException CreateWebException(string message, WebExceptionStatus status, Uri uri)
		{
			if (Log.IsDebugEnabled)
			{
				Log.DebugFormat(CultureInfo.InvariantCulture, "Request {0} to {1} failed: {2} ({3}).", request.RequestId, uri, message, status);
			}
			return new WebException(message, status);
		}

		/// <summary>
		/// Throws the WebException for a body that could not be written whole.
		/// </summary>
		protected void ThrowSendFailureException()
		{
			throw CreateWebException(Localization.FormatInvariant("The request body could not be sent to {0}.", ResponseUri), WebExceptionStatus.SendFailure, ResponseUri);
		}

		private void GetResponse()
		{
			NativeHttpConnection connection = httpClient.GetConnection(request.RequestUri);
			string protocol = "HTTP/" + request.ProtocolVersion.ToString(2);
			IntPtr requestHandle = OpenRequest(connection.UnsafeHandle, request.RequestUri, request.Method, protocol, request.GetCachePolicyFlags(), connection.UnsafeContextPointer, request.KeepAlive);
			if (requestHandle == IntPtr.Zero)
			{
				throw ExceptionHelper.NativeException("Could not open a request to {0}.", request.RequestUri);
			}

			try
			{
				SetTimeout(requestHandle, request.Timeout);
				IWebProxy proxy = request.Proxy;
				if (proxy != null && !proxy.IsBypassed(request.RequestUri))
				{
					Uri proxyUri = proxy.GetProxy(request.RequestUri);
					if (proxyUri != null && proxyUri != request.RequestUri)
					{
						SetProxy(requestHandle, proxyUri);
					}
				}
				if (request.ClientCertificates != null && request.ClientCertificates.Count > 0)
				{
					SetClientCertificates(requestHandle, request.ClientCertificates);
				}
				foreach (string header in request.BuildHeaderRepresentation())
				{
					AddRequestHeader(requestHandle, header);
				}

				HybridStream requestStream = request.GetInnerRequestStream();
				int immediateTries = 0;
				int authenticationAttempts = 0;
				while (true)
				{
					requestStream.Position = 0;
					if (!SendRequestCore(requestHandle, requestStream))
					{
						int errorCode = Marshal.GetLastWin32Error();
						if (ShouldRetryRequestImmediately(errorCode, MaxImmediateRetries, ref immediateTries))
						{
							continue;
						}
						if (HandleSendResult(requestHandle, errorCode) && AcquireUserInput(requestHandle, errorCode))
						{
							continue;
						}
						throw CreateWebException(Localization.FormatInvariant("The request to {0} failed with error {1}.", request.RequestUri, errorCode), WebExceptionStatus.SendFailure, request.RequestUri);
					}

					statusCode = GetHttpStatusCode(requestHandle);
					responseUri = GetResponseUri(requestHandle) ?? request.RequestUri;
					AddCookies(ReadCookies(requestHandle));

					if ((statusCode == HttpStatusCode.Unauthorized || statusCode == HttpStatusCode.ProxyAuthenticationRequired)
						&& authenticationAttempts < MaxRetryAttempts && TrySetCredentials(requestHandle))
					{
						authenticationAttempts++;
						// The body of the challenge is read and dropped, so the handle can be sent again.
						ReadBody(requestHandle);
						UpdateCookieHeaders(requestHandle);
						continue;
					}
					break;
				}

				contentType = ReadContentType(requestHandle);
				ParseHeaders(GetResponseHeaders(requestHandle));
				responseStream = ReadBody(requestHandle);
			}
			finally
			{
				if (!CloseRequest(requestHandle) && Log.IsDebugEnabled)
				{
					Log.DebugFormat(CultureInfo.InvariantCulture, "Could not close request handle of {0}, error {1}.", request.RequestId, Marshal.GetLastWin32Error());
				}
			}

			if ((int)statusCode >= 400)
			{
				// As HttpWebRequest does, an error status is thrown with this response in it.
				throw new WebException(Localization.FormatInvariant("The remote server returned an error: ({0}) {1}.", (int)statusCode, statusCode), null, WebExceptionStatus.ProtocolError, this);
			}
		}

		/// <summary>
		/// Sets the credentials of the request (or its proxy) for the schemes the server asked; false when there are none to set.
		/// </summary>
		private bool TrySetCredentials(IntPtr requestHandle)
		{
			AuthenticationInfo authenticationInfo = QueryAuthenticationSchemes(requestHandle);
			bool proxy = authenticationInfo.Target == AuthenticationTarget.Proxy || statusCode == HttpStatusCode.ProxyAuthenticationRequired;
			ICredentials credentials = proxy ? (request.Proxy == null ? null : request.Proxy.Credentials) : request.Credentials;
			if (credentials == null)
			{
				return false;
			}

			AuthenticationSchemes schemes = authenticationInfo.SupportedSchemes | authenticationInfo.PreferredScheme;
			if (request.AuthenticationSchemes != AuthenticationSchemes.None)
			{
				schemes &= request.AuthenticationSchemes;
			}
			AuthenticationSchemes scheme = ChooseScheme(authenticationInfo.PreferredScheme & schemes);
			if (scheme == AuthenticationSchemes.None)
			{
				scheme = ChooseScheme(schemes);
			}
			if (scheme == AuthenticationSchemes.None)
			{
				return false;
			}

			NetworkCredential credential = credentials.GetCredential(proxy ? responseUri : request.RequestUri, scheme.ToString());
			if (credential == null)
			{
				return false;
			}
			bool defaultCredential = string.IsNullOrEmpty(credential.UserName) && string.IsNullOrEmpty(credential.Password);
			if (defaultCredential)
			{
				// The logged-on user's credentials go only where the policy allows them, and only with Windows schemes.
				if ((scheme & AuthenticationSchemes.IntegratedWindowsAuthentication) == 0 || !SetAutoLoginPolicy(authenticationInfo, requestHandle))
				{
					return false;
				}
			}

			string userName = string.IsNullOrEmpty(credential.Domain) ? credential.UserName : credential.Domain + "\\" + credential.UserName;
			var authenticationCredentials = new WebAuthenticationCredentials(userName, credential.Password, scheme);
			if (proxy)
			{
				SetProxyCredentials(requestHandle, authenticationCredentials);
			}
			else
			{
				SetCredentials(requestHandle, authenticationCredentials);
			}
			return true;
		}

		private static AuthenticationSchemes ChooseScheme(AuthenticationSchemes schemes)
		{
			foreach (var scheme in new[] { AuthenticationSchemes.Negotiate, AuthenticationSchemes.Ntlm, AuthenticationSchemes.Digest, AuthenticationSchemes.Basic })
			{
				if ((schemes & scheme) != 0)
				{
					return scheme;
				}
			}
			return AuthenticationSchemes.None;
		}

		private MemoryStream ReadBody(IntPtr requestHandle)
		{
			var body = new MemoryStream();
			var buffer = new byte[PostBufferSize];
			while (true)
			{
				int bytesRead = 0;
				if (!ReadResponseData(requestHandle, buffer, ref bytesRead))
				{
					throw CreateWebException(Localization.FormatInvariant("Could not read the response from {0}, error {1}.", responseUri, Marshal.GetLastWin32Error()), WebExceptionStatus.ReceiveFailure, responseUri);
				}
				if (bytesRead == 0)
				{
					break;
				}
				body.Write(buffer, 0, bytesRead);
			}
			body.Position = 0;
			return body;
		}

		private void AddCookies(string setCookieHeader)
		{
			if (string.IsNullOrEmpty(setCookieHeader))
			{
				return;
			}
			try
			{
				var container = new CookieContainer();
				container.SetCookies(responseUri, setCookieHeader);
				cookies.Add(container.GetCookies(responseUri));
			}
			catch (CookieException e)
			{
				Log.Info(Localization.FormatInvariant("Could not read the cookies of the response from {0}.", responseUri), e);
			}
		}

		private void ParseHeaders(string rawHeaders)
		{
			if (string.IsNullOrEmpty(rawHeaders))
			{
				return;
			}
			foreach (string line in rawHeaders.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
			{
				int colon = line.IndexOf(':');
				// The status line ("HTTP/1.1 200 OK") has no name.
				if (colon <= 0 || line.StartsWith("HTTP/", StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}
				headers.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
			}
		}
	}
}
