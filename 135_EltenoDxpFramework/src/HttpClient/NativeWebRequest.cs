using Elteno.Dxp.Internal.Diagnostics;
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using log4net;
using Elteno.Dxp.Framework.HttpClient.WinInet;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.HttpClient
{
	/// <summary>
	/// The implementation of the WebRequest for native http calls to the server.
	/// </summary>
	[FriendVisible(false)]
	abstract class NativeWebRequest : WebRequest, INativeWebRequest
	{
		/// <summary>
		/// HTTP GET verb.
		/// </summary>
		public const string HttpVerbGet = "GET";

		/// <summary>
		/// HTTP POST verb.
		/// </summary>
		public const string HttpVerbPost = "POST";

		/// <summary>
		/// HTTP PUT verb.
		/// </summary>
		public const string HttpVerbPut = "PUT";

		/// <summary>
		/// HTTP OPTIONS verb.
		/// </summary>
		public const string HttpVerbOptions = "OPTIONS";

		/// <summary>
		/// HTTP HEAD verb.
		/// </summary>
		public const string HttpVerbHead = "HEAD";

		/// <summary>
		/// HTTP TRACE verb.
		/// </summary>
		public const string HttpVerbTrace = "TRACE";

		/// <summary>
		/// HTTP DELETE verb.
		/// </summary>
		public const string HttpVerbDelete = "DELETE";

		/// <summary>
		/// HTTP TRACK verb.
		/// </summary>
		public const string HttpVerbTrack = "TRACK";

		/// <summary>
		/// HTTP MOVE verb.
		/// </summary>
		public const string HttpVerbMove = "MOVE";

		/// <summary>
		/// HTTP COPY verb.
		/// </summary>
		public const string HttpVerbCopy = "COPY";

		/// <summary>
		/// HTTP PROPFIND verb.
		/// </summary>
		public const string HttpVerbPropFind = "PROPFIND";

		/// <summary>
		/// HTTP PROPPATCH verb.
		/// </summary>
		public const string HttpVerbPropPatch = "PROPPATCH";

		/// <summary>
		/// HTTP MKCOL verb.
		/// </summary>
		public const string HttpVerbMkcol = "MKCOL";

		/// <summary>
		/// HTTP LOCK verb.
		/// </summary>
		public const string HttpVerbLock = "LOCK";

		/// <summary>
		/// HTTP UNLOCK verb.
		/// </summary>
		public const string HttpVerbUnlock = "UNLOCK";

		/// <summary>
		/// HTTP SEARCH verb.
		/// </summary>
		public const string HttpVerbSearch = "SEARCH";

		private static readonly string[] supportedHttpVerbs = new[]
			{
				HttpVerbGet,
				HttpVerbPost,
				HttpVerbPut,
				HttpVerbOptions,
				HttpVerbHead,
				HttpVerbTrace,
				HttpVerbDelete,
				HttpVerbTrack,
				HttpVerbMove,
				HttpVerbCopy,
				HttpVerbPropFind,
				HttpVerbPropPatch,
				HttpVerbMkcol,
				HttpVerbLock,
				HttpVerbUnlock,
				HttpVerbSearch
			};

		private static readonly ILog Log = LogManager.GetLogger(typeof(NativeWebRequest));

		readonly Uri uri;

		private ICredentials credentials;
		private readonly WebHeaderCollection headers;

		private string contentType;
		private readonly WebRequestStream requestStream;
		private WebResponse response;
		private Exception responseException;

		private readonly NativeHttpClient httpClient;
		private X509CertificateCollection clientCertificates;
		private string connectionGroupName;
		private bool keepAlive;
		private bool isPrompting;
		private AuthenticationSchemes authenticationSchemes;

		/// <summary>
		/// -1 means no timeout.
		/// </summary>
		private int timeout = -1; // timeout in miliseconds, -1==infinity
		private bool preauthenticate = true;
		private string method = HttpVerbGet;
		private Version protocolVersion = HttpVersion.Version11;
		/// <summary>
		/// The "N" format gives 32 hex digits with no dashes.
		/// </summary>
		private readonly string requestId = Guid.NewGuid().ToString("N");
		private IWebProxy proxy = DefaultWebProxy;
		private bool useDefaultCredentials = true;
		private RequestCachePolicy cachePolicy = DefaultCachePolicy;
		/// <summary>
		/// -1 means no length has been set.
		/// </summary>
		private long contentLength = -1;

		/// <summary>
		/// Creates a new instance of the WebRequest class using the provided native http client.
		/// </summary>
		/// <param name="httpClient">HttClient object that has the logic behind this request.</param>
		/// <param name="uri">A Uri instance of the resource we are trying to hit.</param>
		protected NativeWebRequest(NativeHttpClient httpClient, Uri uri)
		{
			// httpClient is used without a null check, so the constructor reads it directly below.
			this.httpClient = httpClient;
			Robustness.ValidateArgumentNotNull("uri", uri);
			this.uri = uri;

			// A host that Uri cannot classify, or one that contains '_', is rejected here. Such a
			// request is never created.
			if (Uri.CheckHostName(this.uri.Host) == UriHostNameType.Unknown || this.uri.Host.Contains("_"))
			{
				// underscore is not allowed to be in the host name.
				throw new WebException(Localization.FormatInvariant("The host '{0}' contains illegal characters. Only 'a-z', 'A-Z', '0-9', '-' and '.' are allowed in a hostname.", this.uri.Host));
			}

			headers = new WebHeaderCollection();
			// The User-Agent value is whatever the client's ToString returns.
			headers.Add(HttpRequestHeader.UserAgent, this.httpClient.ToString());
			// Accept-Encoding is sent only when the client has decoding enabled.
			if (httpClient.HttpDecodingEnabled)
			{
				headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");
			}
			if (this.httpClient.HttpLoggingEnabled)
			{
				// The id header is added only when HTTP logging is on. This lets log lines be
				// matched to requests.
				headers.Add("elteno-req-id", requestId);
				if (Log.IsDebugEnabled)
				{
					Log.Debug("Creating new request with id " + requestId);
				}
			}

			// The body is buffered in memory and only read when the request is sent.
			requestStream = new WebRequestStream(new HybridStream("nwr"));
			clientCertificates = new X509CertificateCollection();
		}

		/// <summary>
		/// Creates a new instance of the WebRequest class using the provided native http client.
		/// </summary>
		/// <param name="httpClient">HttClient object that has the logic behind this request.</param>
		/// <param name="uri">A string representation of the resource we are trying to hit.</param>
		protected NativeWebRequest(NativeHttpClient httpClient, string uri)
			: this(httpClient, new Uri(uri))
		{
		}

		/// <inheritdoc />
		/// <remarks>Asynchronous operations are not supported in this WebRequest instance.</remarks>
		public sealed override IAsyncResult BeginGetRequestStream(AsyncCallback callback, object state)
		{
			// Only the synchronous GetRequestStream and GetResponse are supported. All async
			// members throw.
			throw new NotSupportedException("Asynchronous operations are not supported.");
		}

		/// <inheritdoc />
		/// <remarks>Asynchronous operations are not supported in this WebRequest instance.</remarks>
		public sealed override IAsyncResult BeginGetResponse(AsyncCallback callback, object state)
		{
			throw new NotSupportedException("Asynchronous operations are not supported.");
		}

		/// <inheritdoc />
		/// <remarks>Asynchronous operations are not supported in this WebRequest instance.</remarks>
		public sealed override void Abort()
		{
			// Abort also throws, so a request already in progress cannot be cancelled through this
			// class.
			throw new NotSupportedException("Asynchronous operations are not supported.");
		}

		/// <inheritdoc />
		/// <remarks>Asynchronous operations are not supported in this WebRequest instance.</remarks>
		public sealed override Stream EndGetRequestStream(IAsyncResult asyncResult)
		{
			throw new NotSupportedException("Asynchronous operations are not supported.");
		}

		/// <inheritdoc />
		/// <remarks>Asynchronous operations are not supported in this WebRequest instance.</remarks>
		public sealed override WebResponse EndGetResponse(IAsyncResult asyncResult)
		{
			throw new NotSupportedException("Asynchronous operations are not supported.");
		}

		/// <summary>
		/// Returns the response that is received from the request.
		/// </summary>
		public sealed override WebResponse GetResponse()
		{
			// The first call does the work and stores either the response or the exception. Later
			// calls never send again: they return the same response or throw the same stored
			// exception.
			if (this.response == null && responseException == null)
			{
				try
				{
					SetRequestCookies();
					// The request stream is closed before the subclass sends, so the body is
					// complete when GetResponseCore runs. ContentLength reads the inner stream's
					// length, so the body must not change after this point.
					requestStream.Close();
					this.response = GetResponseCore();

					// Response cookies are stored on the principal only when a current principal
					// exists and the host is one of the product's own. This matches the rule in
					// SetRequestCookies.
					if (EltenoPrincipal.Current != null && global::Elteno.Dxp.Framework.HttpClient.HttpClient.WebRequestCreator.IsEltenoHost(this.RequestUri))
					{
						EltenoPrincipal.Current.SetCookies(response);
					}
				}
				catch (Exception e)
				{
					// The exception is kept so that a repeated GetResponse fails the same way and
					// does not send a second time.
					responseException = e;
					throw;
				}
				finally
				{
					// The inner buffer is closed even when sending fails. A request can therefore
					// be sent only once.
					GetInnerRequestStream().Close();
				}
			}

			if (responseException != null)
			{
				throw responseException;
			}

			return response;
		}

		/// <inheritdoc />
		public sealed override Stream GetRequestStream()
		{
			return requestStream;
		}

		/// <summary>
		/// Build a string array representation of the headers, 1 header per entry.
		/// </summary>
		/// <returns>An array of strings describing the header, in the format 'Name: Value'.</returns>
		public string[] BuildHeaderRepresentation()
		{
			// The array has one entry per header name. A name with several values gives one entry
			// holding all of them.
			string[] buffer = new string[headers.Count];
			for (int i = 0; i < headers.Count; i++)
			{
				// Keys[i] and the indexer at i refer to the same entry. Each line has the form
				// "Name: Value", for example "User-Agent: x".
				buffer[i] = headers.Keys[i] + ": " + headers[i];
			}

			return buffer;
		}

		/// <summary>
		/// Gets in the cache policy flags corresponding to the currently set cache policy
		/// </summary>
		/// <returns>the flags from SPF_CACHE_POLICY</returns>
		public long GetCachePolicyFlags()
		{
			// The cache level is mapped to native flags by the subclass.
			return TranslateCachePolicy(CachePolicy.Level);
		}

		/// <summary>
		/// Marks the request as prompting.
		/// </summary>
		[FriendVisible(false)]
		internal void StartPrompt()
		{
			// Together with EndPrompt, this sets the flag that IsPromting reports.
			isPrompting = true;
		}

		/// <summary>
		/// Marks the request as no longer prompting.
		/// </summary>
		[FriendVisible(false)]
		internal void EndPrompt()
		{
			isPrompting = false;
		}

		#region Protected members

		/// <summary>
		/// Inheritors should override this method to make the real network call to the server.
		/// This method is called in GetResponse and all things can create a response object.
		/// </summary>
		/// <returns>The WebResponse corresponding to this WebRequest instance.</returns>
		protected abstract WebResponse GetResponseCore();

		protected NativeHttpClient HttpClient
		{
			get
			{
				return httpClient;
			}
		}

		#endregion

		#region Public properties

		/// <summary>
		/// The timeout that will be honoured when communicating with the server.
		/// </summary>
		public sealed override int Timeout
		{
			get
			{
				return timeout;
			}
			set
			{
				timeout = value;
			}
		}

		/// <summary>
		/// Gets or sets the credentials of the request.
		/// </summary>
		public sealed override ICredentials Credentials
		{
			get
			{
				return credentials;
			}
			set
			{
				credentials = value;
			}
		}

		/// <inheritdoc />
		public sealed override string Method
		{
			get
			{
				return method;
			}
			set
			{
				Robustness.ValidateArgumentNotNullOrEmptyString("value", value);
				// The verb is upper-cased before an ordinal compare, so "post" is accepted and
				// stored as "POST".
				value = value.ToUpperInvariant();
				bool ok = false;
				StringBuilder sb = new StringBuilder();
				foreach (string supportedHttpVerb in supportedHttpVerbs)
				{
					if (string.Compare(value, supportedHttpVerb, StringComparison.Ordinal) == 0)
					{
						ok = true;
						break;
					}

					// The list is built only from verbs checked before a match. It is complete
					// only when nothing matched, which is the only case where it is shown.
					if (sb.Length > 0)
					{
						sb.Append(", ");
					}

					sb.Append(supportedHttpVerb);
				}

				if (!ok)
				{
					// The message lists every supported verb, comma-separated.
					throw new NotSupportedException(Localization.FormatInvariant("Only {0} calls are supported.", sb));
				}

				method = value;
			}
		}

		/// <summary>
		/// Gets a collection of the name/value pairs that comprise the HTTP header associated with the request.
		/// </summary>
		public sealed override WebHeaderCollection Headers
		{
			get
			{
				// The getter hands out the live collection, not a copy. Anything a caller adds
				// becomes part of the request.
				WebHeaderCollection ret = headers;
				// Expect is removed on every read, so a caller cannot keep it set through this
				// property.
				ret.Remove(HttpRequestHeader.Expect);
				// Content-Length is written only for a positive length. At 0 or the default of -1,
				// any existing header value stays as it is.
				if (ContentLength > 0)
				{
					ret[HttpRequestHeader.ContentLength] = ContentLength.ToString(NumberFormatInfo.InvariantInfo);
				}
				return ret;
			}
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				// The setter merges into the existing headers and does not replace them. Adding a
				// name that is already present appends another value under that name.
				foreach (string name in value.AllKeys)
				{
					headers.Add(name, value[name]);
				}
			}
		}

		/// <summary>
		/// Gets the URI of the request.
		/// </summary>
		public sealed override Uri RequestUri
		{
			get
			{
				return uri;
			}
		}

		/// <summary>
		/// Property to always authenticate the user when communicating to the server.
		/// </summary>
		public sealed override bool PreAuthenticate
		{
			get
			{
				return preauthenticate;
			}
			set
			{
				preauthenticate = value;
			}
		}

		/// <summary>
		/// Gets or sets a <see cref="T:System.String"/> containing the value of the HTTP content type header.
		/// </summary>
		public sealed override string ContentType
		{
			get
			{
				return contentType;
			}
			set
			{
				Robustness.ValidateArgumentNotNullOrEmptyString("value", value);
				// The field and the Content-Type header are set together. ContentEncoding reads
				// the header, not the field.
				contentType = value;
				headers[HttpRequestHeader.ContentType] = value;
			}
		}

		/// <summary>
		/// Gets or sets the content length of the request data being sent.
		/// </summary>
		public sealed override long ContentLength
		{
			get
			{
				// A non-empty body wins over the stored value. With 120 bytes written, the result
				// is 120 whatever was set. With no body, the set value is returned, which is -1 by
				// default.
				if (GetInnerRequestStream().Length > 0)
				{
					return GetInnerRequestStream().Length;
				}
				return contentLength;
			}
			set
			{
				contentLength = value;
			}
		}

		/// <summary>
		/// The HTTP version to use when doing the request.
		/// </summary>
		public Version ProtocolVersion
		{
			internal get
			{
				return protocolVersion;
			}
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				// Only 1.0 and 1.1 are accepted. Any other version throws, and the previous value
				// is kept.
				if (Equals(HttpVersion.Version10, value) || Equals(HttpVersion.Version11, value))
				{
					protocolVersion = value;
				}
				else
				{
					throw new ArgumentException("Only versions 1.1 and 1.0 are supported.");
				}
			}
		}

		/// <summary>
		/// Shortcut request id to internal request id.
		/// </summary>
		internal string RequestId
		{
			get
			{
				return requestId;
			}
		}

		/// <summary>
		/// Gets or sets the proxy of the request.
		/// </summary>
		public sealed override IWebProxy Proxy
		{
			get
			{
				return proxy;
			}
			set
			{
				proxy = value;
			}
		}

		/// <summary>
		/// Gets the content encoding. Encoding will be UTF-8 if not set.
		/// </summary>
		public Encoding ContentEncoding
		{
			get
			{
				Encoding encoding = Encoding.UTF8;
				string contentTypeHeader = headers.Get("Content-Type");
				// With no Content-Type header, or one without "charset=", UTF-8 is used.
				if (string.IsNullOrEmpty(contentTypeHeader) || contentTypeHeader.IndexOf("charset=", StringComparison.Ordinal) < 0)
				{
					return encoding;
				}

				// The charset is taken from the text after the first ';'. For "text/xml;
				// charset=utf-8" the text after ';' is " charset=utf-8". Trimmed and stripped of
				// "charset=", it becomes "utf-8".
				encoding = Encoding.GetEncoding(contentTypeHeader.Substring(contentTypeHeader.IndexOf(";", StringComparison.OrdinalIgnoreCase) + 1).Trim().Replace("charset=", string.Empty));
				return encoding;
			}
		}

		/// <summary>
		/// Gets the client certificates attached to this request (only attached to HTTPS-connections).
		/// </summary>
		public X509CertificateCollection ClientCertificates
		{
			get
			{
				return clientCertificates;
			}
			set
			{
				// Null is rejected, so the collection is never null. An empty collection means no
				// client certificate is sent.
				Robustness.ValidateArgumentNotNull("value", value);
				clientCertificates = value;
			}
		}

		/// <summary>
		/// Tells whether to keep the connection alive or not.
		/// </summary>
		public bool KeepAlive
		{
			get
			{
				return keepAlive;
			}
			set
			{
				keepAlive = value;
			}
		}

		/// <summary>
		/// Gets whether or not the request is prompting for user authentication.
		/// </summary>
		public bool IsPromting
		{
			get
			{
				return isPrompting;
			}
		}

		/// <summary>
		/// The name of the connection group for the request.
		/// </summary>
		public sealed override string ConnectionGroupName
		{
			get
			{
				return connectionGroupName;
			}
			set
			{
				connectionGroupName = value;
			}
		}

		/// <summary>
		/// If default credentials will be used for authentication.
		/// </summary>
		public sealed override bool UseDefaultCredentials
		{
			get
			{
				return useDefaultCredentials;
			}
			set
			{
				useDefaultCredentials = value;
			}
		}

		/// <summary>
		/// Gets or sets the cache policy.
		/// </summary>
		public sealed override RequestCachePolicy CachePolicy
		{
			set
			{
				cachePolicy = value;
			}
			get
			{
				return cachePolicy;
			}
		}

		/// <summary>
		/// Returns the inner request stream of the webrequest. For internal usage only!
		/// </summary>
		/// <returns>the inner request stream.</returns>
		internal HybridStream GetInnerRequestStream()
		{
			// The length of this buffer is what ContentLength reports once a body has been
			// written.
			return requestStream.InnerStream;
		}

		/// <summary>
		/// Gets or sets the authentication schemes allowed on this request.
		/// </summary>
		internal AuthenticationSchemes AuthenticationSchemes 
		{
			get
			{
				return authenticationSchemes;
			}
			set
			{
				authenticationSchemes = value;
			}
		}

		#endregion

		/// <summary>
		/// Inheritors should override this method to produce a method call flag for the correct cache policy for WININET.
		/// It is assumed that cache policying here has nothing to do with if we have authorization-headers or any other
		/// state of the WebRequest that needs this to return in a certain way.
		/// </summary>
		/// <param name="cacheLevel">the cache level to create a method call flag for.</param>
		/// <returns>a flag to be used in the wininet method call.</returns>
		protected abstract long TranslateCachePolicy(RequestCacheLevel cacheLevel);

		/// <summary>
		/// Tries to get the cookies from the cross platform cookie wrapper. If this is successful true is
		/// returned, otherwise this request should default to it's default way of getting the cookies.
		/// </summary>
		/// <param name="cookieString">The cookie string of the wrapper.</param>
		/// <returns>True if the cookies were found in the wrapper, false otherwise.</returns>
		public abstract bool TryGetCookies(out string cookieString);

		/// <summary>
		/// Indicated if this request should exclude cookies marked with HttpOnly when set on this request.
		/// </summary>
		public abstract bool ExcludeHttpOnlyCookies
		{
			get;
		}

		/// <summary>
		/// Sets the cookies on the request. This instance automatically sets the cookies unless the inheritor uses shared cookies.
		/// </summary>
		void SetRequestCookies()
		{
			// Cookies are attached only when a principal exists and the host is one of the
			// product's own.
			if (EltenoPrincipal.Current == null)
			{
				return;
			}

			if (!global::Elteno.Dxp.Framework.HttpClient.HttpClient.WebRequestCreator.IsEltenoHost(this.RequestUri))
			{
				return;
			}

			// WinInet requests get no Cookie header from this method.
			if (this is WinInetWebRequest)
			{
				return;
			}

			// If the helper returns an empty string, no Cookie header is added.
			string cookies = EltenoPrincipal.GetCookieString(EltenoPrincipal.Current.GetCookies(this.RequestUri), this.ExcludeHttpOnlyCookies);
			if (cookies.Length > 0)
			{
				if (TraceLogger.IsTraceEnabled(Log) || httpClient.HttpLoggingEnabled)
				{
					Log.DebugFormat("Set cookies on request '{0}'.", this.RequestUri);
				}

				// The cookie is added through the Headers property, not the field. That getter
				// also removes Expect and writes Content-Length.
				Headers.Add(HttpRequestHeader.Cookie, cookies);
			}
		}
	}
}
