using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using log4net;

// ReSharper disable once CheckNamespace
namespace Elteno.Dxp.Services.Http
{
	/// <summary>
	/// The http client used for communication with remote servers. It handles retry, authentication, traceability among other things.
	/// </summary>
	internal class EltenoHttpClient 
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(EltenoHttpClient));
		private static EltenoHttpClient instance;
		/// <summary>
		/// Which type of client that is using the server
		/// </summary>
		public enum ClientType
		{
			/// <summary>
			/// WebPlayer
			/// </summary>
			WebPlayer,
			/// <summary>
			/// AutomationServices
			/// </summary>
			AutomationServices,
			/// <summary>
			/// Elteno Professional client.
			/// </summary>
			Professional,
			/// <summary>
			/// Elteno Professional client that is non interactive
			/// </summary>
			NonInteractiveProfessional,
			/// <summary>
			/// PackageBuilder.
			/// </summary>
			PackageBuilder,
			/// <summary>
			/// Unit tests
			/// </summary>
			UnitTest,
			/// <summary>
			/// A server process acting for many users.
			/// </summary>
			Server
		}

		/// <summary>
		/// Access to configure settings for the http client
		/// </summary>
		public HttpSettings Settings { get; }

		/// <summary>
		/// Access to configure settings for http client
		/// </summary>
		public static EltenoHttpClient Instance
		{
			get
			{
				// Create must run first. Access before that throws rather than returning null.
				if (instance == null)
				{
					throw new InvalidOperationException("Cannot use " + nameof(EltenoHttpClient) + " before object has been initialized");
				}
				return instance;
			}
		}

		private static bool HttpLoggingEnabled => HttpSettings.HttpLoggingEnabled;

		private EltenoHttpClient(HttpSettings settings)
		{
			Robustness.ValidateArgumentNotNull(nameof(settings), settings);
			Settings = settings;
		}

		/// <summary>
		/// True if http tracing should occur.
		/// </summary>
		public static bool IsHttpTraceEnabled => TraceLogger.IsTraceEnabled(Log) || HttpLoggingEnabled;

		/// <summary>
		/// True if both trace logging and http logging is enabled.
		/// </summary>
		public static bool IsHttpAndTraceEnabled => TraceLogger.IsTraceEnabled(Log) && HttpLoggingEnabled;

		/// <summary>
		/// True if either log is trace and http tracing should occur.
		/// </summary>
		public static bool HttpTraceEnabled(ILog log)
		{
			return TraceLogger.IsTraceEnabled(log) || HttpLoggingEnabled;
		}

		/// <summary>
		/// True if either debug logging or http logging is enabled.
		/// </summary>
		public static bool HttpDebugEnabled(ILog log)
		{
			return log.IsDebugEnabled || HttpLoggingEnabled;
		}

		/// <summary>
		/// Create the singleton instance.
		/// </summary>
		/// <param name="settings">Settings to use for Http Communication.</param>
		public static void Create(HttpSettings settings)
		{
			// Only one instance may exist for the process. A second Create throws instead of
			// replacing the settings.
			if (instance != null)
			{
				throw new InvalidOperationException(nameof(EltenoHttpClient) + " cannot be initialized more than once.");
			}

			Log.Info($"{nameof(Create)}(NetFramework): Settings: {settings}");

			instance = new EltenoHttpClient(settings);

			var userAgent = new StringBuilder();
			// An example result is "Mozilla/4.0 Elteno.Dxp.Framework.HttpClient/<asm>
			// Managed.Net/<net> Elteno.Dxp.VersionInfo/<prod> Elteno.Dxp.ClientType/Professional
			// (compatible; .NET CLR4.0.30319.42000)". Every part ends in a space so the parts stay
			// separate.
			userAgent.Append("Mozilla/4.0 ");
			userAgent.Append("Elteno.Dxp.Framework.HttpClient/" + AssemblyInformation.GetVersion(typeof(EltenoHttpClient).Assembly) + " ");
			userAgent.Append("Managed.Net/" + SystemInformation.GetNetVersion() + " ");
			userAgent.Append("Elteno.Dxp.VersionInfo/" + ProductConstants.ProductVersion + " ");
			userAgent.Append($"Elteno.Dxp.ClientType/{settings.ClientType} (compatible; .NET CLR{Environment.Version})");

			EltenoHttpRequest.Init(settings, userAgent.ToString());
			NetHttpLogging.InitHttpLogging();

			Log.Info("Global settings: " + GetDotNetHttpSettings());
		}

		/// <summary>
		/// Releases all global resources used by the singleton instance. Once this method is called, the instance should no longer be used.
		/// </summary>
		public static void DisposeGlobalResources()
		{
			// Only the global resources are released. The instance reference stays set, so Create
			// cannot be called again.
			EltenoHttpRequest.DisposeGlobalResources();
			Servers.DisposeGlobalResources();
		}

		/// <summary>
		/// Check and log if members in .NET HTTP classes are set in a manner that is inconsistent with the WebPlayer.
		/// </summary>
		public static void CheckAndLogGlobalHttpSettings()
		{
			if (instance == null)
			{
				Log.Error("Instance should not be null.");
				return;
			}

			// Delegates compare equal when they wrap the same method on the same target, so a
			// fresh delegate over this instance's callback matches the one installed at startup;
			// any other callback, or null, triggers the warning.
			if (ServicePointManager.ServerCertificateValidationCallback != new RemoteCertificateValidationCallback(Instance.RemoteCertificateValidationCallback))
			{
				Log.Warn($"Global HTTPS certificate callback check ({nameof(ServicePointManager)}.{nameof(ServicePointManager.ServerCertificateValidationCallback)}) has been modified: {ServicePointManager.ServerCertificateValidationCallback?.Method.DeclaringType}.{ServicePointManager.ServerCertificateValidationCallback?.Method.Name}");
			}

			// Compared for exact equality, so a protocol set that only adds or removes one flag
			// still counts as modified.
			if (ServicePointManager.SecurityProtocol != HttpSettings.AllowedTlsTypes)
			{
				Log.Warn($"Global HTTPS protocols ({nameof(ServicePointManager)}.{nameof(ServicePointManager.SecurityProtocol)}) has been modified: {ServicePointManager.SecurityProtocol} ({HttpSettings.AllowedTlsTypes}).");
			}

			if (ServicePointManager.DefaultConnectionLimit != Instance.Settings.MaxConnections)
			{
				Log.Warn($"Global HTTP Connection Limit ({nameof(ServicePointManager)}.{nameof(ServicePointManager.DefaultConnectionLimit)}) has been modified: {ServicePointManager.DefaultConnectionLimit} ({instance.Settings.MaxConnections}).");
			}

			// MaxServicePointIdleTime is in milliseconds and the setting is in seconds, so a
			// setting of 100 must match 100000 here.
			if (ServicePointManager.MaxServicePointIdleTime != Instance.Settings.ConnectionIdleTimeoutSeconds * 1000)
			{
				Log.Warn($"Global HTTP service point idle timeout ({nameof(ServicePointManager)}.{nameof(ServicePointManager.MaxServicePointIdleTime)}) has been modified: {ServicePointManager.MaxServicePointIdleTime} ({instance.Settings.ConnectionIdleTimeoutSeconds}).");
			}
		}

		/// <summary>
		/// Callback to verify the remote server certificate.
		/// </summary>
		public bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			// A certificate without policy errors is always accepted, and settings are not
			// consulted.
			if (sslPolicyErrors == SslPolicyErrors.None)
			{
				return true;
			}

			if (IsHttpTraceEnabled)
			{
				Log.Debug("Cert warning when testing zalvinia server.\n" +
				          $"Info: '{sslPolicyErrors}' for '{GetSenderInformation(sender)}'.\n" +
				          $"Certificate with problem: {X509CertificateInformation.GetCertificateDebugInformation(certificate)}");
			}

			// Settings may accept specific errors, and they do so before anything is logged as an
			// error. The request is rejected only when these settings decline.
			if (Settings.AllowCertificateErrors(certificate, sslPolicyErrors))
			{
				return true;
			}

			if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
			{
				Log.Error(Localization.FormatInvariant("Certificate validation error.\n" +
				                                       "Chain error ({0}) found on '{1}'.\n" +
				                                       "Chain error: {2}.\n" +
				                                       "Certificate with problem: {3}.\n" +
				                                       "Certificate chain with problem: {4}.",
					sslPolicyErrors, GetSenderInformation(sender), GetChainError(chain), X509CertificateInformation.GetCertificateDebugInformation(certificate), X509CertificateInformation.GetCertificateChainInformation(chain)));
			}

			if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
			{
				Log.Error(Localization.FormatInvariant("Certificate host name error.\n" +
				                                       "Error ({0}) found on '{1}'.\n" +
				                                       "Certificate with problem: {2}",
					sslPolicyErrors, GetSenderInformation(sender), X509CertificateInformation.GetCertificateDebugInformation(certificate)));
			}

			if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0)
			{
				Log.Error(Localization.FormatInvariant("Remote certificate not available error.\n" +
				                                       "Error ({0}) found on '{1}'.\n" +
				                                       "Certificate with problem: {2}",
					sslPolicyErrors, GetSenderInformation(sender), X509CertificateInformation.GetCertificateDebugInformation(certificate)));
			}

			// None is zero, so the mask holds every flag except the three handled above. Any other
			// bit, such as one added by a newer framework, is reported as unknown rather than
			// ignored.
			var mask = ~(SslPolicyErrors.None | SslPolicyErrors.RemoteCertificateChainErrors | SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable);
			if ((sslPolicyErrors & mask) != 0)
			{
				Log.Error(Localization.FormatInvariant("Unknown certificate error.\n" +
				                                       "Error ({0}) found on '{1}'.\n" +
				                                       "Certificate with problem: {2}",
					sslPolicyErrors, GetSenderInformation(sender), X509CertificateInformation.GetCertificateDebugInformation(certificate)));
			}

			// Reached only when errors exist and settings did not allow them. Several error kinds
			// can be logged for one certificate because the checks are independent bit tests.
			return false;

			string GetSenderInformation(object theSender)
			{
				// For a web request the URI identifies the failing server better than the
				// request's type name.
				if (theSender is WebRequest webRequest)
				{
					return webRequest.RequestUri?.ToString();
				}
				return theSender?.ToString();
			}

			string GetChainError(X509Chain theChain)
			{
				var builder = new StringBuilder();
				// The chain may be null when no chain was built, which yields an empty string.
				if (theChain != null)
				{
					foreach (X509ChainStatus chainStatus in theChain.ChainStatus)
					{
						builder.AppendLine(Localization.Format("  Error {0} - {1}.", chainStatus.Status, chainStatus.StatusInformation));
					}
				}
				return builder.ToString();
			}
		}

		#region Elteno Server

		/// <summary>
		/// Executes the request with retry on the specific Elteno server. The caller is responsible for disposing the response to avoid memory bloat or other strange problems.
		/// </summary>
		/// <param name="absoluteUri">The absolute url.</param>
		/// <param name="principal">The principal to use for the request.</param>
		/// <param name="retryOptions">When and how retry should occur.</param>
		/// <param name="requestApply">A delegate that should apply the request parameters.</param>
		/// <param name="requestOptions">The request options if not default should be used.</param>
		/// <returns></returns>
		public static EltenoHttpResponse ExecuteRequestOnSpecificEltenoServerWithRetry(Uri absoluteUri, EltenoPrincipal principal, RetryOptions retryOptions,
			Action<EltenoHttpRequest> requestApply = null, RequestOptions requestOptions = null)
		{
			// The identity response action with disposeResponse false hands the live response to
			// the caller, who must dispose it.
			return ExecuteEltenoServerRequestWithRetry(principal, CreateRequestCreator, retryOptions, response => response, disposeResponse: false);

			EltenoHttpRequest CreateRequestCreator()
			{
				EltenoHttpRequest request = null;
				try
				{
					request = EltenoHttpRequest.CreateOnSpecificEltenoServer(absoluteUri, principal, requestOptions);
					requestApply?.Invoke(request);
					return request;
				}
				catch (Exception)
				{
					// If requestApply throws, the half-built request is disposed here because the
					// retry loop never receives it.
					request?.Dispose();
					throw;
				}
			}
		}

		/// <summary>
		/// Executes the request with retry on any Elteno server. The caller is responsible for disposing the response to avoid memory bloat or other strange problems.
		/// </summary>
		/// <param name="relativeUri">The relative url usually starting with a /, i.e. /elteno/webplayer/script.ashx.</param>
		/// <param name="principal">The principal to use for the request.</param>
		/// <param name="retryOptions">When and how retry should occur.</param>
		/// <param name="requestApply">A delegate that should apply the request parameters.</param>
		/// <param name="requestOptions">The request options if not default should be used.</param>
		/// <returns></returns>
		public static EltenoHttpResponse ExecuteRequestOnAnyEltenoServerWithRetry(Uri relativeUri, EltenoPrincipal principal, RetryOptions retryOptions,
			Action<EltenoHttpRequest> requestApply = null, RequestOptions requestOptions = null)
		{
			return ExecuteEltenoServerRequestWithRetry(principal, CreateRequestCreator, retryOptions, response => response, disposeResponse: false);

			EltenoHttpRequest CreateRequestCreator()
			{
				EltenoHttpRequest request = null;
				try
				{
					request = EltenoHttpRequest.CreateOnAnyEltenoServer(relativeUri, principal, requestOptions);
					requestApply?.Invoke(request);
					return request;
				}
				catch (Exception)
				{
					request?.Dispose();
					throw;
				}
			}
		}

		/// <summary>
		/// Executes the request with retry on the specific Elteno server. The request and the response object will be automatically disposed.
		/// </summary>
		/// <param name="absoluteUri">The absolute url.</param>
		/// <param name="principal">The principal to use for the request.</param>
		/// <param name="retryOptions">When and how retry should occur.</param>
		/// <param name="responseAction">A delegate with the response that should produce the result to be returned from this method.</param>
		/// <param name="requestApply">A delegate that should apply the request parameters.</param>
		/// <param name="requestOptions">The request options if not default should be used.</param>
		/// <returns></returns>
		public static T ExecuteRequestOnSpecificEltenoServerWithRetry<T>(Uri absoluteUri, EltenoPrincipal principal, RetryOptions retryOptions, Func<EltenoHttpResponse, T> responseAction, 
			Action<EltenoHttpRequest> requestApply = null, RequestOptions requestOptions = null)
		{
			return ExecuteEltenoServerRequestWithRetry(principal, CreateRequestCreator, retryOptions, responseAction);

			EltenoHttpRequest CreateRequestCreator()
			{
				EltenoHttpRequest request = null;
				try
				{
					request = EltenoHttpRequest.CreateOnSpecificEltenoServer(absoluteUri, principal, requestOptions);
					requestApply?.Invoke(request);
					return request;
				}
				catch (Exception)
				{
					request?.Dispose();
					throw;
				}
			}
		}

		/// <summary>
		/// Executes the request with retry on any Elteno server. The request and the response object will be automatically disposed.
		/// </summary>
		/// <typeparam name="T">The response type.</typeparam>
		/// <param name="relativeUri">The relative url usually starting with a /, i.e. /elteno/webplayer/script.ashx.</param>
		/// <param name="principal">The principal to use for the request.</param>
		/// <param name="retryOptions">When and how retry should occur.</param>
		/// <param name="requestOptions">The request options if default options should be changed.</param>
		/// <param name="requestApply">A delegate that should apply the request parameters.</param>
		/// <param name="responseAction">A delegate with the response that should produce the result to be returned from this method.</param>
		/// <returns></returns>
		public static T ExecuteRequestOnAnyEltenoServerWithRetry<T>(Uri relativeUri, EltenoPrincipal principal, RetryOptions retryOptions, RequestOptions requestOptions, Action<EltenoHttpRequest> requestApply, Func<EltenoHttpResponse, T> responseAction)
		{
			return ExecuteEltenoServerRequestWithRetry(principal, CreateRequestCreator, retryOptions, responseAction);

			EltenoHttpRequest CreateRequestCreator()
			{
				EltenoHttpRequest request = null;
				try
				{
					request = EltenoHttpRequest.CreateOnAnyEltenoServer(relativeUri, principal, requestOptions);
					requestApply?.Invoke(request);
					return request;
				}
				catch (Exception)
				{
					request?.Dispose();
					throw;
				}
			}
		}

		/// <summary>
		/// Executes the request with retry and usage of load balancing information if any.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="principal">The principal to use for the request.</param>
		/// <param name="requestCreator">A delegate that can create the request.</param>
		/// <param name="retryOptions">When and how retry should occur.</param>
		/// <param name="responseAction">A delegate with the response that should produce the result to be returned from this method.</param>
		/// <param name="disposeResponse">True if the response should be disposed after <paramref name="responseAction"/> has been called.</param>
		/// <returns></returns>
		private static T ExecuteEltenoServerRequestWithRetry<T>(EltenoPrincipal principal, Func<EltenoHttpRequest> requestCreator, RetryOptions retryOptions, Func<EltenoHttpResponse, T> responseAction, bool disposeResponse = true)
		{
			Robustness.ValidateArgumentNotNull(nameof(principal), principal);
			Robustness.ValidateArgumentNotNull(nameof(requestCreator), requestCreator);
			Robustness.ValidateArgumentNotNull(nameof(responseAction), responseAction);

			// The retry context is created once per call and disposed when the loop ends by return
			// or by throw.
			using (var retryContext = new ServerRetryContext(principal, retryOptions))
			{
				EltenoHttpRequest request = null;
				EltenoHttpResponse response = null;

				while (true)
				{
					try
					{
						// The logger is created only at debug level. A null in a using statement
						// is allowed and skipped at disposal.
						using (RequestResponseLogger logger = Log.IsDebugEnabled ? new RequestResponseLogger(disposeResponse) : null)
						{
							// Cleared before creation so that, if the creator throws, the
							// exception filter and the finally block do not see the request from
							// the previous attempt, which is already disposed.
							request = null;
							// Runs before each attempt, including the first, so the retry context
							// can act before a request is built.
							retryContext.BeforeRequest();
							request = requestCreator();
							logger?.RequestCreated(request);

							// Lets a retried request carry the id chosen by the retry context so
							// attempts can be correlated in logs.
							request.SetRequestIdFromRetryIfOne(retryContext);

							if (IsHttpTraceEnabled)
							{
								Log.Debug($"{nameof(ExecuteEltenoServerRequestWithRetry)}: GetResponse({request.Uri}, {retryOptions?.RequestLoggingFunctionName}).");
							}

							response = request.Execute();
							logger?.RequestExecuted();
							// Load balancing data is taken from every response, including ones
							// later passed to the caller.
							Servers.UpdateLoadBalancingInformation(response);

							if (Log.IsDebugEnabled)
							{
								CookieContext.LogSetCookieHeader(response, principal);
							}

							if (IsHttpTraceEnabled)
							{
								Log.Debug($"{nameof(ExecuteEltenoServerRequestWithRetry)}({response.Request.Uri}, {retryOptions?.RequestLoggingFunctionName}): OK.");
							}

							// The logger is disposed after this call, so when the response is
							// disposed here the logged read time includes the work done by
							// responseAction.
							return responseAction(response);
						}
					}
					catch (Exception exception) when (EltenoHttpClientException.TryCreate(exception, request, out EltenoHttpClientException httpClientException))
					{
						// A failure also updates load balancing information, so the next attempt
						// can be routed differently.
						Servers.UpdateLoadBalancingInformation(httpClientException);

						if (!retryContext.ShouldRetry(request, httpClientException))
						{
							LogHttpWarningException(
								nameof(ExecuteEltenoServerRequestWithRetry),
								"Failed to make request " + retryOptions?.RequestLoggingFunctionName + ", giving up.",
								request,
								httpClientException);
							// An exception that already is the client exception is rethrown
							// unchanged to keep its stack trace. Otherwise the wrapped exception
							// is thrown.
							if (exception is EltenoHttpClientException)
							{
								throw;
							}
							throw httpClientException;
						}

						Log.Debug($"{nameof(ExecuteEltenoServerRequestWithRetry)}: Waiting to retry request {retryOptions?.RequestLoggingFunctionName} to {httpClientException.RequestUri}...");
						// After the wait the loop continues. The finally block has already
						// disposed the failed request, and the failed response when
						// disposeResponse is true.
						retryContext.WaitBeforeNextRetry(request);
					}
					catch (Exception exception)
					{
						Log.Debug($"{nameof(ExecuteEltenoServerRequestWithRetry)}: Failed to make request {retryOptions?.RequestLoggingFunctionName} to {request}.", exception);
						throw;
					}
					finally
					{
						// The request is always disposed, even when its response is handed back to
						// the caller.
						request?.Dispose();
						// When false the caller owns the response, because it is the value
						// returned by the identity responseAction.
						if (disposeResponse)
						{
							response?.Dispose();
						}
					}
				}
			}
		}
		#endregion

		#region Non Elteno Server

		/// <summary>
		/// Executes the non Elteno server request with retry. The caller is responsible for disposing the response.
		/// </summary>
		/// <param name="requestCreator">A delegate that can create the request.</param>
		/// <param name="retryOptions">When and how retry should occur.</param>
		public static EltenoHttpResponse ExecuteNonEltenoServerRequestWithRetry(Func<EltenoHttpRequest> requestCreator, RetryOptions retryOptions)
		{
			return ExecuteNonEltenoServerRequestWithRetry(requestCreator, retryOptions, response => response, disposeResponse: false);
		}

		/// <summary>
		/// The optionally credentials to use with the web request, the credentials are stored in the EltenoHttpRequest.
		/// </summary>
		/// <param name="absoluteUri">The absolute uri to request.</param>
		/// <param name="requestOptions">The request options if not default should be used.</param>
		/// <param name="requestAction">The delegate that shall be called that has options and can create query parameters etc.</param>
		/// <param name="retryOptions">When and how retry should occur.</param>
		/// <param name="responseAction">A delegate with the response that should produce the result to be returned from this method.</param>
		/// <returns></returns>
		public static T ExecuteNonEltenoServerRequestWithRetry<T>(Uri absoluteUri, RequestOptions requestOptions, Action<EltenoHttpRequest> requestAction,
			RetryOptions retryOptions, Func<EltenoHttpResponse, T> responseAction)
		{
			return ExecuteNonEltenoServerRequestWithRetry(CreateRequestCreator, retryOptions, responseAction);

			EltenoHttpRequest CreateRequestCreator()
			{
				return CreateWithDefaultWindowsCredentialsIfAllowed(absoluteUri, requestAction, requestOptions);
			}
		}

		/// <summary>
		/// Executes the non Elteno server request with retry. The response object will be automatically disposed.
		/// </summary>
		/// <param name="requestCreator">A delegate that can create the request.</param>
		/// <param name="retryOptions">When and how retry should occur.</param>
		/// <param name="responseAction">A delegate with the response that should produce the result to be returned from this method.</param>
		public static T ExecuteNonEltenoServerRequestWithRetry<T>(Func<EltenoHttpRequest> requestCreator, RetryOptions retryOptions, Func<EltenoHttpResponse, T> responseAction)
		{
			return ExecuteNonEltenoServerRequestWithRetry(requestCreator, retryOptions, responseAction, disposeResponse: true);
		}

		private static T ExecuteNonEltenoServerRequestWithRetry<T>(Func<EltenoHttpRequest> requestCreator, RetryOptions retryOptions, Func<EltenoHttpResponse, T> responseAction, bool disposeResponse)
		{
			Robustness.ValidateArgumentNotNull(nameof(requestCreator), requestCreator);
			// Retry options are required here, whereas the server variant accepts null options.
			Robustness.ValidateArgumentNotNull(nameof(retryOptions), retryOptions);
			Robustness.ValidateArgumentNotNull(nameof(responseAction), responseAction);

			// Unlike the server variant, this context is not disposed and knows no principal, and
			// no load balancing information is updated.
			var retryContext = new HttpRetryContext(retryOptions);
			EltenoHttpRequest request = null;
			EltenoHttpResponse response = null;

			while (true)
			{
				try
				{
					using (RequestResponseLogger logger = Log.IsDebugEnabled ? new RequestResponseLogger(disposeResponse) : null)
					{
						request = null;
						request = requestCreator();
						logger?.RequestCreated(request);

						request.SetRequestIdFromRetryIfOne(retryContext);

						if (IsHttpTraceEnabled)
						{
							Log.Debug($"{nameof(ExecuteNonEltenoServerRequestWithRetry)}: GetResponse({request.Uri}, {retryOptions?.RequestLoggingFunctionName}).");
						}

						response = request.Execute();
						logger?.RequestExecuted();

						if (IsHttpTraceEnabled)
						{
							Log.Debug($"{nameof(ExecuteNonEltenoServerRequestWithRetry)}({response.ResponseUri}, {retryOptions?.RequestLoggingFunctionName}): OK.");
						}

						return responseAction(response);
					}
				}
				catch (Exception exception) when (EltenoHttpClientException.TryCreate(exception, request, out EltenoHttpClientException httpClientException))
				{
					if (!retryContext.ShouldRetry(request, httpClientException))
					{
						LogHttpWarningException(
							nameof(ExecuteNonEltenoServerRequestWithRetry),
							"Failed to make request " + retryOptions?.RequestLoggingFunctionName + ", giving up.",
							request,
							httpClientException);
						if (exception is EltenoHttpClientException)
						{
							throw;
						}
						throw httpClientException;
					}

					Log.Debug($"{nameof(ExecuteNonEltenoServerRequestWithRetry)}: Waiting to retry request {retryOptions?.RequestLoggingFunctionName} to {httpClientException.RequestUri}...");
					retryContext.WaitBeforeNextRetry(request);
				}
				catch (Exception exception)
				{
					Log.Debug($"{nameof(ExecuteNonEltenoServerRequestWithRetry)}: Failed to make request {retryOptions?.RequestLoggingFunctionName} to {request}.", exception);
					throw;
				}
				finally
				{
					request?.Dispose();
					if (disposeResponse)
					{
						response?.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// The optionally credentials to use with the web request, the credentials are stored in the EltenoHttpRequest.
		/// </summary>
		/// <param name="absoluteUri">The absolute uri to request.</param>
		/// <param name="requestAction">The optional delegate that can set parameters for the request.</param>
		/// <param name="requestOptions">The request options if not default should be used.</param>
		public static EltenoHttpResponse ExecuteNonEltenoServerRequestWithoutRetry(Uri absoluteUri, Action<EltenoHttpRequest> requestAction = null, RequestOptions requestOptions = null)
		{
			// With no retry, the first failure that converts to a client exception is rethrown
			// after a warning is logged.
			return ExecuteNonEltenoServerRequestWithRetry(requestCreator, RetryOptions.NoRetry);

			EltenoHttpRequest requestCreator()
			{
				return CreateWithDefaultWindowsCredentialsIfAllowed(absoluteUri, requestAction, requestOptions);
			}
		}

		private static EltenoHttpRequest CreateWithDefaultWindowsCredentialsIfAllowed(Uri absoluteUri, Action<EltenoHttpRequest> requestAction = null, RequestOptions requestOptions = null)
		{
			EltenoHttpRequest request = null;
			try
			{
				request = EltenoHttpRequest.CreateWithDefaultWindowsCredentialsIfAllowed(absoluteUri, requestOptions);
				requestAction?.Invoke(request);
			}
			catch (Exception)
			{
				// A request that fails during setup is disposed here. On success ownership passes
				// to the caller.
				request?.Dispose();
				throw;
			}
			return request;
		}

		/// <summary>
		/// The optionally credentials to use with the web request, the credentials are stored in the EltenoHttpRequest.
		/// </summary>
		/// <param name="requestCreator">A delegate that can create the request.</param>
		public static EltenoHttpResponse ExecuteNonEltenoServerRequestWithoutRetry(Func<EltenoHttpRequest> requestCreator)
		{
			return ExecuteNonEltenoServerRequestWithRetry(requestCreator, RetryOptions.NoRetry);
		}

		#endregion

		/// <summary>
		/// Logs how long the creation, execution and reading of a request took.
		/// </summary>
		private class RequestResponseLogger : IDisposable
		{
			private EltenoHttpRequest request;
			private readonly bool logResponseReadTime;
			private readonly Stopwatch sw = Stopwatch.StartNew();
			/// <summary>
			/// -1 means the point was never reached, so the Dispose method leaves out that part of
			/// the timing.
			/// </summary>
			private long requestCreationPointMs = -1;
			private long requestExecutionPointMs = -1;

			public RequestResponseLogger(bool logResponseReadTime)
			{
				this.logResponseReadTime = logResponseReadTime;
			}

			public void RequestCreated(EltenoHttpRequest request)
			{
				this.request = request;
				this.requestCreationPointMs = sw.ElapsedMilliseconds;
			}

			public void RequestExecuted()
			{
				requestExecutionPointMs = sw.ElapsedMilliseconds;
			}

			public void Dispose()
			{
				// Nothing is logged if creation failed before a request existed.
				if (request == null)
				{
					return;
				}

				StringBuilder builder = new StringBuilder(150);
				builder.Append($"{request?.Method} request to '{request?.Uri}' took: ");
				if (requestCreationPointMs >= 0)
				{
					// "send" is the time from construction to request creation. For example,
					// creation at 5 ms, execution at 125 ms and a total of 140 ms logs send 5ms,
					// execute 120ms, read 15ms, total 140ms.
					builder.Append($"send {requestCreationPointMs}ms");
				}
				if (requestExecutionPointMs >= 0)
				{
					builder.Append($", execute {requestExecutionPointMs - requestCreationPointMs}ms");
				}
				// Read time is logged only when the response is consumed inside the call.
				// Otherwise it would measure nothing the caller did.
				if (logResponseReadTime && requestExecutionPointMs >= 0)
				{
					builder.Append($", read {sw.ElapsedMilliseconds - requestExecutionPointMs}ms");
				}
				builder.Append($", total {sw.ElapsedMilliseconds}ms, id {request?.Id}.");

				Log.Debug(builder.ToString());
			}
		}

		#region Others
		/// <summary>
		/// Creates the manifest request and controls the retry handling for the certificate callback.
		/// </summary>
		internal static EltenoHttpResponse ExecuteEltenoManifestRequestWithPromptForClientCertificate(Uri absoluteUri)
		{
			if (IsHttpTraceEnabled)
			{
				Log.Debug($"Manifest download '{absoluteUri}'.");
			}

			// Prompting for a certificate needs a user, so non-interactive clients are refused
			// before any request is made.
			Robustness.Validate(Instance.Settings.IsInteractiveClient, "Cannot prompt in non interactive client " + Instance.Settings.ClientType);
			
			while (true)
			{
				// The flag and handler are new on each attempt, so only a certificate accepted
				// during this attempt counts.
				bool promptedOkForCertificateWarning = false;
				// The prompt can take longer than the manifest timeout, so a timeout after the
				// user accepted a certificate is treated as retryable.
				EventHandler<X509Certificate> certificateAdded = (sender, certificate) => { promptedOkForCertificateWarning = true; };
				// The handler is removed in the finally block on every path, including continue,
				// so handlers never pile up across attempts.
				HttpPromptHandler.CertificateAdded += certificateAdded;

				EltenoHttpRequest request = null;
				try
				{
					// The lambda stores the request so the catch blocks can log it. Each attempt
					// uses its own request with the manifest timeout.
					EltenoHttpResponse requestResponse = ExecuteNonEltenoServerRequestWithoutRetry(() => request = EltenoHttpRequest.CreateWithEltenoServerCertificate(absoluteUri, new RequestOptions {Timeout = HttpSettings.ManifestDownloadTimeout}));
					return requestResponse;
				}
				catch (EltenoHttpClientException httpClientException)
				{
					// True means the user was prompted and responded, and the request is tried
					// again with no limit on attempts.
					if (HttpRetryContext.CheckAndPromptForClientCertificateAuthenticationError(absoluteUri, httpClientException))
					{
						continue;
					}
					if (httpClientException.WebStatus == WebExceptionStatus.Timeout && promptedOkForCertificateWarning)
					{
						Log.Info("Retry for request timeout since was prompted for certificate error.");
						continue;
					}
					LogHttpWarningException(
						nameof(ExecuteEltenoManifestRequestWithPromptForClientCertificate),
						$"No retry on manifest request error {httpClientException.WebStatus} ({httpClientException.HttpStatus}/{httpClientException.HResult}).",
						request,
						httpClientException);
					request?.Dispose();
					throw;
				}
				catch (Exception exception)
				{
					Log.Debug($"{nameof(ExecuteEltenoManifestRequestWithPromptForClientCertificate)}: Failed to make request {request}.", exception);
					request?.Dispose();
					throw;
				}
				finally
				{
					HttpPromptHandler.CertificateAdded -= certificateAdded;
				}
			}
		}

		/// <summary>
		/// Allows executing file requests through the webrequest library instead of having to do it in File.Open.
		/// This is useful because the same error handling can be used both for files and http resources.
		/// </summary>
		/// <param name="absoluteUri"></param>
		/// <returns></returns>
		/// <exception cref="InvalidOperationException"></exception>
		public static FileStream ExecuteFileRequest(Uri absoluteUri)
		{
			if (IsHttpTraceEnabled)
			{
				Log.Debug($"{nameof(ExecuteFileRequest)}({absoluteUri}).");
			}
			Robustness.ValidateArgumentNotNull(nameof(absoluteUri), absoluteUri);
			// Only absolute file URIs are accepted. A relative Uri would throw on Scheme, so
			// IsAbsoluteUri is checked first.
			if (!(absoluteUri.IsAbsoluteUri && absoluteUri.Scheme == Uri.UriSchemeFile))
			{
				throw new InvalidOperationException($"Cannot use internal file request function with relative urls or with other schema than file:// for uri '{absoluteUri}'.");
			}
			// LocalPath turns the file URI into a local or UNC path. The caller owns the returned
			// stream.
			return File.OpenRead(absoluteUri.LocalPath);
		}

		/// <summary>
		/// Download request to retrieve file.
		/// </summary>
		internal static bool TryDownloadBytesAsyncWithProxyAndNoRetry(Uri uri, Action<byte[]> resultHandler)
		{
			Robustness.ValidateArgumentNotNull(nameof(uri), uri);
			Robustness.ValidateArgumentNotNull(nameof(resultHandler), resultHandler);
			// A URI with unescaped characters is rejected up front.
			Robustness.Validate(uri.IsWellFormedOriginalString(), "Not a well formed Url");

			if (Log.IsDebugEnabled)
			{
				Log.Debug($"Download bytes from {uri}.");
			}

			try
			{
				// The request is disposed when this returns. Completion is reported through
				// resultHandler, and false means the download could not be started.
				using (EltenoHttpRequest request = EltenoHttpRequest.Create(uri, null))
				{
					return request.TryDownloadBytesAsync(resultHandler);
				}
			}
			catch (Exception exception)
			{
				Log.Error($"{nameof(TryDownloadBytesAsyncWithProxyAndNoRetry)}: Failed to make request {uri}.", exception);
				return false;
			}
		}

		/// <summary>
		/// Creates a websocket with proxy and client certificates set.
		/// </summary>
		public ClientWebSocket CreateWebSocketWithProxyAndClientCertificate(Uri socketUri)
		{
			var clientSocket = new ClientWebSocket();
			clientSocket.Options.Proxy = EltenoHttpRequest.DefaultProxy;
			// Credentials are applied only when the default proxy exists. A null proxy means
			// direct connection.
			if (Settings.ProxyCredentials != null && clientSocket.Options.Proxy != null)
			{
				if (IsHttpTraceEnabled)
				{
					Log.Debug("Appending proxy credentials to socket.");
				}
				clientSocket.Options.Proxy.Credentials = Settings.ProxyCredentials;
			}
			// A client certificate is attached only when settings map one to this URI.
			if (Settings.TryGetClientCertificate(socketUri, out X509Certificate2 certificate))
			{
				if (IsHttpTraceEnabled)
				{
					Log.Debug("Appending certificate to socket.");
				}
				clientSocket.Options.ClientCertificates.Add(certificate);
			}
			return clientSocket;
		}

		/// <summary>
		/// Logs a warning with information about a failed http request.
		/// </summary>
		public static void LogHttpWarningException(string functionName, string errorMessage, EltenoHttpRequest request, EltenoHttpClientException httpException)
		{
			var httpStatusCode = $" Status: {httpException.WebStatus} ({httpException.HttpStatus}),";
			var httpResult = $" Response: {httpException.ResponseBody}.";

			// Global settings are checked on every warning, so outside changes to
			// ServicePointManager appear next to the failure they may explain.
			CheckAndLogGlobalHttpSettings();
			Log.Warn($"{functionName}({httpException.RequestUri}, RequestId {httpException.RequestId}, User {EltenoPrincipal.Current}):\n {errorMessage}{httpStatusCode}{httpResult}\n {GetDotNetHttpSettings()}\n {request}", httpException);
		}

		public static string GetDotNetHttpSettings()
		{
			string serverCertificateCallback = $"{ServicePointManager.ServerCertificateValidationCallback?.Method.DeclaringType}.{ServicePointManager.ServerCertificateValidationCallback?.Method.Name}";
			return $"SecurityProtocol {ServicePointManager.SecurityProtocol}, DefaultConnectionLimit {ServicePointManager.DefaultConnectionLimit}, MaxServicePointIdleTime {ServicePointManager.MaxServicePointIdleTime} ServerCertificateValidationCallback {serverCertificateCallback}";
		}

		/// <summary>
		/// Get the http status code from an exception if set.
		/// </summary>
		internal static bool TryGetHttpStatusCode(Exception exception, out HttpStatusCode httpStatusCode)
		{
			WebException webException = exception.GetAs<WebException>();
			if (webException != null)
			{
				// Only a protocol error carries an HTTP response with a status code. Other
				// statuses, such as timeouts, fall through.
				if (webException.Status == WebExceptionStatus.ProtocolError)
				{
					if (webException.Response is HttpWebResponse httpWebResponse)
					{
						httpStatusCode = httpWebResponse.StatusCode;
						return true;
					}
				}
			}
			// The client exception is used as a fallback when no WebException with a response is
			// found.
			EltenoHttpClientException httpException = exception.GetAs<EltenoHttpClientException>();
			if (httpException != null)
			{
				if (httpException.HttpStatus != null)
				{
					httpStatusCode = httpException.HttpStatus.Value;
					return true;
				}
			}
			// With no status found, the out value is default, which is 0 and not a valid HTTP
			// status.
			httpStatusCode = default(HttpStatusCode);
			return false;
		}

		/// <summary>
		/// Set the global http proxy credentials to the client (this will affect the WebProxy).
		/// </summary>
		internal static void SetGlobalProxyCredentials(ICredentials credentials)
		{
			// Stored in settings so later websockets pick them up, and set on the process-wide
			// default proxy so plain web requests use them too.
			Instance.Settings.ProxyCredentials = credentials;
			if (WebRequest.DefaultWebProxy != null)
			{
				WebRequest.DefaultWebProxy.Credentials = credentials;
			}
		}

		#endregion

	}
}
