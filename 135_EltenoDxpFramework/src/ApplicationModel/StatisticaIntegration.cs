/*
 * Gives Statistica a narrow bridge to the client's worker state, its current principal, and
 * authenticated HTTP calls to Elteno servers. Both request methods first check the target path
 * against a fixed set of allowed paths. They then copy the caller's IRequest onto the outgoing
 * EltenoHttpRequest through a callback and run the call with retry as the current principal. The
 * result comes back wrapped as an IResponse. Client HTTP failures are rethrown as
 * EltenoWebException, which keeps the status values and the response body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// This is a part of the API used to integrate with Statistica.
	/// </summary>
	[EltenoInternal(Justification = "This is used as an API for integration with Statistica, but should not be released to the public.")]
	public class StatisticaIntegration
	{
		/// <summary>
		/// Set once by the internal constructor; read only by GetIsWorker.
		/// </summary>
		private readonly ConnectivityService connectivityService;

		internal StatisticaIntegration(ConnectivityService connectivityService)
		{
			this.connectivityService = connectivityService;
		}

		/// <summary>
		/// This method gets the currently used version of the API between Elteno and Statistica.
		/// </summary>
		/// <returns>The version of the api.</returns>
		[EltenoInternal]
		public static int GetVersion()
		{
			// Static, so a caller can check the API version before it holds an instance.
			return 2;
		}

		/// <summary>
		/// This method tells if the client is currently connected in a worker role.
		/// </summary>
		/// <returns>if the client is connected as a worker.</returns>
		[EltenoInternal]
		public bool GetIsWorker()
		{
			return connectivityService.IsConnectedAsWorker;
		}

		/// <summary>
		/// This method tells if the client has a principal to act as.
		/// </summary>
		[EltenoInternal]
		public bool HasPrincipal()
		{
			return EltenoPrincipal.Current != null;
		}

		[EltenoInternal]
		public string GetUserName()
		{
			return EltenoPrincipal.CurrentEltenoPrincipalName;
		}

		[EltenoInternal]
		public string GetTrustName()
		{
			// Null both when there is no current principal and when the principal does not
			// implement ITrustLoginNamePrincipal.
			return (EltenoPrincipal.Current as ITrustLoginNamePrincipal)?.TrustLoginName;
		}

		[EltenoInternal]
		public IResponse ExecuteRequestOnSpecificEltenoServerWithRetry2(Uri absoluteUri, IRequest request)
		{
			// Validation runs outside the try block, so its ArgumentException reaches the caller
			// unwrapped.
			Robustness.ValidateArgumentNotNull("request", request);
			ValidateNodeUri(absoluteUri);

			try
			{
				// The parsed method sets the HTTP verb and also decides whether a retry may resend
				// the request.
				RequestMethod requestMethod = RequestOptions.ToRequestMethod(request.Method);

				return new Response(
					EltenoHttpClient.ExecuteRequestOnSpecificEltenoServerWithRetry(
						absoluteUri,
						EltenoPrincipal.CurrentNotNull,
						new RetryOptions() { AllowRetryToCauseDuplicateRequests = requestMethod == RequestMethod.Get },
						httpRequest => ApplyRequestInformation(request, httpRequest),
						new RequestOptions()
						{
							Method = requestMethod
						}));
			}
			catch(EltenoHttpClientException ex)
			{
				// Only EltenoHttpClientException is converted, with the original kept as the inner
				// exception; any other exception passes through unchanged.
				throw new EltenoWebException(ex.Message, ex, ex.WebStatus, ex.HttpStatus, ex.ResponseBody);
			}
		}

		[EltenoInternal]
		public IResponse ExecuteRequestOnAnyEltenoServerWithRetry2(Uri relativeUri, IRequest request)
		{
			Robustness.ValidateArgumentNotNull("request", request);
			// The URI is relative, so which server handles it is left to EltenoHttpClient.
			ValidateZalviniaUri(relativeUri);
			try
			{
				RequestMethod requestMethod = RequestOptions.ToRequestMethod(request.Method);

				return new Response(
					EltenoHttpClient.ExecuteRequestOnAnyEltenoServerWithRetry(
						relativeUri,
						EltenoPrincipal.CurrentNotNull,
						new RetryOptions() { AllowRetryToCauseDuplicateRequests = requestMethod == RequestMethod.Get },
						httpRequest => ApplyRequestInformation(request, httpRequest),
						new RequestOptions()
						{
							Method = requestMethod
						}));
			}
			catch (EltenoHttpClientException ex)
			{
				throw new EltenoWebException(ex.Message, ex, ex.WebStatus, ex.HttpStatus, ex.ResponseBody);
			}
		}

		/// <summary>
		/// Runs as the configure callback. Content type is copied only if non-empty and headers
		/// only if the dictionary is not null. The body writer is deferred, so it runs only when
		/// httpRequest asks for the stream.
		/// </summary>
		private static void ApplyRequestInformation(IRequest request, EltenoHttpRequest httpRequest)
		{
			if (!string.IsNullOrEmpty(request.ContentType))
			{
				httpRequest.ContentType = request.ContentType;
			}

			if (request.Headers != null)
			{
				foreach (KeyValuePair<string, string> pair in request.Headers)
				{
					httpRequest.SetHeaderValue(pair.Key, pair.Value);
				}
			}

			if (request.WriteBodyAction != null)
			{
				httpRequest.SetBody(stream => request.WriteBodyAction(stream));
			}
		}

		private static void ValidateZalviniaUri(Uri relativeUri)
		{
			if (relativeUri.IsAbsoluteUri)
			{
				throw new ArgumentException(string.Format("Url '{0}' is not relative.", relativeUri), "relativeUri");
			}

			// Resolving against a placeholder host makes LocalPath available and resolves dot
			// segments; the query is not part of it. For example, "elteno/s/statistica/job" gives
			// "/elteno/s/statistica/job".
			string localPath = new Uri(new Uri("http://server"), relativeUri).LocalPath;
			// Exact, case-sensitive match, so a trailing slash or any suffix falls through to the
			// next check.
			if (localPath == "/elteno/nodemanager/capability/STATISTICA")
			{
				return;
			}
			// The prefix keeps its trailing slash so "/elteno/s/statisticaX" is rejected; the
			// substring then drops only "/elteno/s/statistica", so "/elteno/s/statistica/job/7"
			// checks "/job/7" against the node paths.
			if (localPath.StartsWith("/elteno/s/statistica/", StringComparison.Ordinal)
				&& IsValidNodePath(localPath.Substring("/elteno/s/statistica".Length)))
			{
				return;
			}

			throw new ArgumentException(string.Format("Url '{0}' is not valid.", relativeUri), "relativeUri");
		}

		private static void ValidateNodeUri(Uri absoluteUri)
		{
			if (!absoluteUri.IsAbsoluteUri)
			{
				throw new ArgumentException(string.Format("Url '{0}' is not an absolute uri.", absoluteUri), "absoluteUri");
			}
			if (IsValidNodePath(absoluteUri.LocalPath))
			{
				return;
			}

			throw new ArgumentException(string.Format("Url '{0}' is not valid.", absoluteUri), "absoluteUri");
		}

		private static bool IsValidNodePath(string path)
		{
			// Bare names must match exactly, while prefixed paths need their trailing slash. So
			// "/jobs" and "/session" fail, but "/session/" passes with an empty remainder. All
			// comparisons are ordinal and case-sensitive.
			if (string.IsNullOrEmpty(path))
			{
				return false;
			}
			else if (path == "/jobresponse" || path == "/config" || path == "/job")
			{
				return true;
			}
			else if (path.StartsWith("/session/", StringComparison.Ordinal) || path.StartsWith("/job/", StringComparison.Ordinal) || path.StartsWith("/resource/", StringComparison.Ordinal))
			{
				return true;
			}
			return false;
		}

		[EltenoInternal]
		public class EltenoWebException : Exception
		{
			internal EltenoWebException(string message, Exception baseException, WebExceptionStatus webStatus, HttpStatusCode? httpStatus = null, string responseBody = null) : base(message, baseException)
			{
				this.WebStatus = webStatus;
				this.HttpStatus = httpStatus;
				this.ResponseBody = responseBody;
			}

			public WebExceptionStatus WebStatus { get; set; }
			public HttpStatusCode? HttpStatus { get; set; }
			public string ResponseBody { get; private set; }
			
			public override string ToString()
			{
				// Renders as message, then "(WebStatus/HttpStatus)", then the body on its own
				// line, then the base text. A null HttpStatus prints as empty, for example "msg
				// (Timeout/)".
				return string.Format("{0} ({1}/{2}){3}{4}{5}", Message, this.WebStatus, this.HttpStatus, Environment.NewLine , this.ResponseBody, Environment.NewLine) + base.ToString();
			}
		}

		[EltenoInternal]
		public interface IRequest
		{
			string Method { get; }
			/// <summary>
			/// May be null, in which case no headers are copied.
			/// </summary>
			Dictionary<string, string> Headers { get; }
			string ContentType { get; }
			/// <summary>
			/// Null means no body is set.
			/// </summary>
			Action<Stream> WriteBodyAction { get; }
		}

		[EltenoInternal]
		public interface IResponse : IDisposable
		{
			HttpStatusCode StatusCode { get; }

			string GetHeaderValue(string headerName);

			Stream GetBody();
		}

		[EltenoInternal]
		private class Response : IResponse
		{
			/// <summary>
			/// Owned by this wrapper: disposing the IResponse disposes the underlying HTTP
			/// response.
			/// </summary>
			private readonly EltenoHttpResponse response;

			public Response(EltenoHttpResponse response)
			{
				this.response = response;
			}

			public Stream GetBody()
			{
				return response.GetBodyAsStream();
			}

			public HttpStatusCode StatusCode
			{
				get { return response.StatusCode; }
			}

			public string GetHeaderValue(string headerName)
			{
				return response.GetHeaderValue(headerName);
			}

			public void Dispose()
			{
				response.Dispose();
			}
		}
	}
}
