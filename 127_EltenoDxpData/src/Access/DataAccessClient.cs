/*
 * Brokers data adapter work with a remote data access node that is reached through the connected
 * server. Every remote call first fetches an endpoint descriptor (url, session id, protocol
 * version) and checks its version. It then posts a JSON bundle to a method-named path under that
 * url. Initialize fills the server-side allow set, the adapter lists and the compatibility
 * redirects, and it has to run before the lists or AllowServerSide are used. Query execution polls
 * job status with growing delays until a binary result arrives. Transport failures become
 * DataAdapterException with structured errors, and refreshed adapter tokens in response headers
 * are stored.
 */
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Adapters.Proxy;
using Elteno.Dxp.Data.Access.Authentication;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Json;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;
using Elteno.Dxp.Xml;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;

namespace Elteno.Dxp.Data.Access
{
	internal sealed class DataAccessClient
	{
		/// <summary>
		/// Compared as an exact string with the version reported by the endpoint descriptor; any
		/// mismatch fails GetEndPoint with a connection version error.
		/// </summary>
		public const string ProtocolVersion = "v3";
		private static readonly ILog Log = LogManager.GetLogger(typeof(DataAccessClient));

		/// <summary>
		/// Relative path sent to any server to obtain the endpoint descriptor JSON.
		/// </summary>
		private const string DataAccessEndPointServicePath = "/elteno/wp/dataaccess/endpoint";
		/// <summary>
		/// Placed between the endpoint url and the method name when building each request url.
		/// </summary>
		private const string DataAccessServicePath = "/DataAccessService";

		/// <summary>
		/// Read once per process from settings. It decides whether a failed server-side connector
		/// load falls back to the local licensed registry, and whether server-side web UI handlers
		/// get a local fallback handler.
		/// </summary>
		private static readonly bool AllowNonServerSideFallback = Elteno.Dxp.Data.Properties.Settings.Default.DataAccess_AllowNonServerSideFallback;

		private readonly ConnectivityService connectivityService;
		private readonly TokenAuthenticationService tokenAuthenticationService;
		private readonly Adapters.GlobalDataAdapterRegistry globalAdapterRegistry;
		private readonly Adapters.LicensedDataAdapterRegistry licensedAdapterRegistry;
		private readonly bool useServerSide;

		/// <summary>
		/// Null until Initialize; an empty set means no restriction (see AllowServerSide).
		/// </summary>
		private ImmutableSet<string> allowedServerSideAdapters;
		private ImmutableList<DataAdapterFactoryInfo> licensedAdapters;
		private ImmutableList<DataAdapterFactoryInfo> globalAdapters;
		/// <summary>
		/// Maps a compatibility type identifier to the TypeId of the adapter that declares it.
		/// </summary>
		private ImmutableDictionary<string, string> compatibilityTypeIdentifiers;
		private readonly bool isWebClient;

		public DataAccessClient(Adapters.GlobalDataAdapterRegistry globalAdapterRegistry, Adapters.LicensedDataAdapterRegistry licensedAdapterRegistry, ConnectivityService connectivityService, TokenAuthenticationService tokenAuthenticationService, bool useServerSide, bool isWebClient)
		{
			this.globalAdapterRegistry = globalAdapterRegistry;
			this.licensedAdapterRegistry = licensedAdapterRegistry;
			this.connectivityService = connectivityService;
			this.tokenAuthenticationService = tokenAuthenticationService;
			this.useServerSide = useServerSide;
			this.isWebClient = isWebClient;

			// Starting empty lets RedirectTypeId return ids unchanged before Initialize has run.
			compatibilityTypeIdentifiers = new ImmutableDictionary<string, string>();
		}

		public bool UseServerSide
		{
			get { return useServerSide; }
		}

		/// <summary>
		/// Null until Initialize assigns it.
		/// </summary>
		public IReadOnlyList<DataAdapterFactoryInfo> LicensedAdapters
		{
			get { return licensedAdapters; }
		}

		public IReadOnlyList<DataAdapterFactoryInfo> GlobalAdapters
		{
			get { return globalAdapters; }
		}

		public IReadOnlyList<DataAdapterFactoryInfo> LicensedAuthoringAdapters
		{
			get
			{
				// Web clients only see adapters that support a web UI; a new filtered list is
				// built on every access.
				if (isWebClient)
					return LicensedAdapters.Where(a => a.SupportsWebUI).ToList().AsReadOnly();
				return LicensedAdapters;
			}
		}

		/// <summary>
		/// Resolved on each use, so a request fails as soon as the client goes offline or loses its
		/// server.
		/// </summary>
		private ServerInformation ConnectedServer
		{
			get
			{
				var connectedServer = connectivityService.Server;
				if (!connectivityService.IsOnline || connectedServer == null)
					throw new DataAdapterException(DataAdapterMethodError.CreateInternalError("The server side connector needs a connection to the Elteno server."));
				return connectedServer;
			}
		}

		public bool AllowServerSide(DataAdapterTypeIdentifier typeId)
		{
			// An empty allow list allows every adapter; otherwise only names in the set pass, e.g.
			// a set {"X"} rejects every type id except "X".
			if (allowedServerSideAdapters.Count == 0)
				return true;
			return allowedServerSideAdapters.Contains(typeId.Name);
		}

		/// <summary>
		/// Lets an identifier declared as compatible by a global adapter resolve to that adapter's
		/// own TypeId; unknown names come back as the same instance.
		/// </summary>
		public DataAdapterTypeIdentifier RedirectTypeId(DataAdapterTypeIdentifier typeId)
		{
			string adapterTypeId;
			if (compatibilityTypeIdentifiers.TryGetValue(typeId.Name, out adapterTypeId))
				return new DataAdapterTypeIdentifier(adapterTypeId);
			return typeId;
		}

		public void Initialize(PreferenceManager preferenceManager)
		{
			var preferences = preferenceManager.GetPreference<DataImportSettingsPreferences>();

			// Must be set before LoadLicensedAdapters, which filters server connectors through
			// AllowServerSide.
			allowedServerSideAdapters = new ImmutableSet<string>(preferences.AllowedServerSideAdapters);
			licensedAdapters = LoadLicensedAdapters();
			// In server-side mode the global list is the same instance as the licensed list.
			globalAdapters = useServerSide ? licensedAdapters : LoadGlobalAdapters();

			var identifiers = new Dictionary<string, string>();
			foreach (var adapter in globalAdapters)
			{
				foreach (var identifier in adapter.CompatibilityTypeIdentifiers)
				{
					// If two adapters claim the same compatibility identifier, the later one in
					// globalAdapters overwrites the earlier mapping.
					identifiers[identifier] = adapter.TypeId;
				}
			}
			compatibilityTypeIdentifiers = new ImmutableDictionary<string, string>(identifiers);
		}

		/// <summary>
		/// Returns the final octet-stream response undisposed, so the caller owns it and must
		/// dispose it. Each JSON response in between is a job status that is checked, then replaced
		/// by a new GetJobStatus request.
		/// </summary>
		public HttpWebResponse ExecuteQuery(AdapterCredentials credentials, string dataSourceLinkXml, string schema, string query, string parameters, IDictionary<string, string> logContext, CancellationToken cancellationToken)
		{
			JsonBundle bundle = CreateDefaultBundle(dataSourceLinkXml, credentials);
			bundle["schema"] = schema;
			bundle["logContext"] = JsonSerializer.Serialize(logContext);
			JsonBundle query2 = new JsonBundle();
			query2["query"] = query;
			query2["parameters"] = parameters;
			// Query text and parameters travel as a nested JSON string rather than as separate
			// bundle keys.
			bundle["query"] = query2.ToJson();
			var endpoint = GetEndPoint();
			var response = endpoint.PostRequestWithRetry("ExecuteQuery", bundle);

			// The wait doubles before each sleep, so sleeps run 4, 8, 16 … 512 ms, then stay at
			// 1000 ms.
			int waitTime = 2;

			bool started = false;
			while (!IsDoneResponse(response))
			{
				var statusResult = ReadStatus(response);
				if (!started)
				{
					started = true;
					Log.DebugFormat(@"Started job '{0}'.", statusResult.JobId);
				}
				// A status that is missing or Failed ends the loop with a runtime error carrying
				// the optional detailed message.
				if (IsError(statusResult))
				{
					var details = new List<LocalizedKeyValuePair>();
					if (!string.IsNullOrWhiteSpace(statusResult.ErrorDetailedMessage))
						details.Add(new LocalizedKeyValuePair(string.Empty, statusResult.ErrorDetailedMessage));
					throw new DataAdapterException(DataAdapterMethodError.CreateKnownRuntimeError(statusResult.ErrorMessage, details));
				}
				waitTime = Math.Min(waitTime * 2, 1000);

				Thread.Sleep(waitTime);

				// Cancellation is checked only after a sleep. The server job is asked to cancel
				// before the OperationCanceledException is thrown.
				if (cancellationToken.IsCancellationRequested)
				{
					var jobId = statusResult.JobId;
					PostCancel(endpoint, jobId);
					cancellationToken.ThrowIfCancellationRequested();
				}

				var statusBundle = new JsonBundle();
				statusBundle["jobId"] = statusResult.JobId;
				// The previous status response is disposed before being replaced so its connection
				// is released.
				response.Dispose();
				response = endpoint.PostRequestWithRetry("GetJobStatus", statusBundle);
			}

			return response;
		}

		public bool TestCredentials(AdapterCredentials credentials, string dataSourceLinkXml)
		{
			var bundle = CreateDefaultBundle(dataSourceLinkXml, credentials);
			return PostJson<bool>("TestCredentials", bundle);
		}

		public DataAdapter CreateDataAdapter(IReadOnlyDictionary<string, string> parameters, string typeId, string aliasName)
		{
			// Only server-side mode can create adapters here; the result is a proxy around
			// server-supplied XML.
			Robustness.Validate(useServerSide, @"The data access client can only create server-side data adapters.");

			JsonBundle bundle = new JsonBundle();
			bundle["connectorId"] = typeId;
			bundle["connectorAlias"] = aliasName;
			bundle["parametersJson"] = JsonSerializer.Serialize(parameters);

			// The returned XML must have a DataSourceLink root. The whole XML is then sent back
			// through LoadAdapterInfo, which costs a second round trip.
			var xml = PostJson<string>("CreateDataSource", bundle);

			var adapterXmlDocument = SafeXmlHelper.LoadXmlDocumentFromExplicitXml(xml);
			var adapterXml = adapterXmlDocument.SelectRequiredElement(@"DataSourceLink");
			var adapterInfo = LoadAdapterInfo(xml);
			return new ProxyAdapter(adapterXml, adapterInfo);
		}

		public IReadOnlyDictionary<string, string> BuildAdapterParameters(DataAdapter dataAdapter, string typeId)
		{
			var bundle = new JsonBundle();
			bundle["connectorId"] = typeId;
			bundle["adapterXml"] = XmlSerializableObject.WriteToXmlString(dataAdapter);

			var serialized = PostJson<string>("BuildAdapterParameters", bundle);
			return JsonSerializer.Deserialize<Dictionary<string, string>>(serialized);
		}

		/// <summary>
		/// Server-side mode returns a proxy handler with an optional local fallback (possibly
		/// null). Otherwise the local factory must be licensed and must support web UIs, or an
		/// argument exception is thrown.
		/// </summary>
		public WebUIHandler<DataAdapter> CreateAdapterWebUIHandler(IDataAdapterExecutionContext executionContext, DataAdapterTypeIdentifier typeId, DataAdapterAliasName aliasName)
		{
			if (useServerSide)
			{
				var fallbackHandler = GetFallbackWebUIHandler(executionContext, typeId.Name);
				return new ProxyAdapterWebUIHandler(this, typeId.Name, aliasName == null ? null : aliasName.Name, fallbackHandler);
			}

			Adapters.DataAdapterFactory factory;
			if (!licensedAdapterRegistry.TryGetFactory(typeId.Name, out factory))
				throw ExceptionHelper.Argument(@"The data adapter '{0}' could not be found or is not licensed for the current user.", typeId);
			if (!factory.SupportsWebUI)
				throw ExceptionHelper.Argument(@"The data adapter '{0}' does not support web UIs.", typeId);
			return factory.CreateWebUIHandler(executionContext);
		}

		public DataAdapterInfo LoadAdapterInfo(string dataSourceLinkXml)
		{
			// Adapter info needs no credentials, so only the data source link is sent.
			var bundle = CreateDefaultBundle(dataSourceLinkXml, null);
			return new DataAdapterInfo(JsonBundle.Deserialize(PostJson<string>("GetAdapterInfo", bundle)));
		}

		public ProxyAdapterCredentialsPromptModel CreateCustomCredentialsPromptModel(DataAdapterAuthenticationMethod authenticationMethod, string dataSourceLinkXml, CredentialsPromptOptions options)
		{
			JsonBundle bundle = CreateDefaultBundle(dataSourceLinkXml, null);
			bundle["connectionName"] = options.Name;
			bundle["allowSkip"] = options.AllowSkip;
			bundle["canUseCachedData"] = options.CanUseCachedData;
			// The server supplies both the prompt markup and its script; both are handed to the
			// proxy prompt model along with the original link and options.
			var prompt = PostJson<DataAdapterCredentialsPromptInfo>("GetCustomCredentialsPrompt", bundle);
			return new ProxyAdapterCredentialsPromptModel(this, authenticationMethod, dataSourceLinkXml, options, prompt.Contents, prompt.Script);
		}

		public DataAdapterCredentialsValidationInfo ValidateCredentialsPrompt(string dataSourceLinkXml, CredentialsPromptOptions options, string formData)
		{
			JsonBundle bundle = CreateDefaultBundle(dataSourceLinkXml, null);
			bundle["connectionName"] = options.Name;
			bundle["allowSkip"] = options.AllowSkip;
			bundle["canUseCachedData"] = options.CanUseCachedData;
			// Same fields as the prompt request plus the submitted form data, so the server can
			// validate it against the same prompt context.
			bundle["formData"] = formData;
			return PostJson<DataAdapterCredentialsValidationInfo>("ValidateCredentialsPrompt", bundle);
		}

		public string GetScript(string connectorId)
		{
			var bundle = new JsonBundle { { "connectorId", connectorId } };
			return PostJson<string>("GetScript", bundle);
		}

		public string GetStyleSheet(string connectorId)
		{
			var bundle = new JsonBundle { { "connectorId", connectorId } };
			return PostJson<string>("GetStyleSheet", bundle);
		}

		public string GetModelingScript(string dataSourceLinkXml)
		{
			var bundle = CreateDefaultBundle(dataSourceLinkXml, null);
			return PostJson<string>("GetModelingScript", bundle);
		}

		public string GetModelingStyleSheet(string dataSourceLinkXml)
		{
			var bundle = CreateDefaultBundle(dataSourceLinkXml, null);
			return PostJson<string>("GetModelingStyleSheet", bundle);
		}

		public object ModelingCallback(string dataSourceLinkXml, AdapterCredentials credentials, IReadOnlyDictionary<string, string> parameters)
		{
			var bundle = CreateDefaultBundle(dataSourceLinkXml, credentials);
			bundle["parametersJson"] = JsonSerializer.Serialize(parameters);
			return JsonSerializer.Deserialize<object>(PostJson<string>("ModelingCallback", bundle));
		}

		public AdapterDataModeling CreateAdapterDataModeling(string dataSourceLinkXml, AdapterCredentials credentials, IReadOnlyDictionary<string, string> parameters)
		{
			var bundle = CreateDefaultBundle(dataSourceLinkXml, credentials);
			bundle["parametersJson"] = JsonSerializer.Serialize(parameters);

			var xml = PostJson<string>("CreateAdapterDataModeling", bundle);
			// The response must have an AdapterDataModeling root; its optional AdapterSchemaInfo
			// child becomes a proxy schema, otherwise the schema stays null.
			var modeling = SafeXmlHelper.LoadXmlDocumentFromExplicitXml(xml).SelectRequiredElement(@"AdapterDataModeling");
			AdapterSchemaInfo adapterSchemaInfo = null;

			var adapterSchemaInfoXml = modeling.SelectSingleNode(@"AdapterSchemaInfo") as XmlElement;
			if (adapterSchemaInfoXml != null)
			{
				adapterSchemaInfo = new ProxyAdapterSchemaInfo(adapterSchemaInfoXml);
			}
			return new AdapterDataModeling(modeling, adapterSchemaInfo);
		}

		public IReadOnlyDictionary<string, string> BuildAdapterDataModelingParameters(string dataSourceLinkXml, AdapterDataModeling modeling)
		{
			var bundle = CreateDefaultBundle(dataSourceLinkXml, null);
			bundle["modelingXml"] = modeling.WriteToXmlString();
			return JsonSerializer.Deserialize<Dictionary<string, string>>(PostJson<string>("BuildAdapterDataModelingParameters", bundle));
		}

		public IReadOnlyList<TableIdentifier> GetTables(string dataSourceLinkXml, AdapterCredentials credentials)
		{
			var bundle = CreateDefaultBundle(dataSourceLinkXml, credentials);
			// The server returns a JSON string holding an array of bundles, each turned into one
			// TableIdentifier.
			return JsonSerializer.Deserialize<JsonBundle[]>(PostJson<string>("GetTables", bundle)).Select(t => new TableIdentifier(t)).ToList();
		}

		public IReadOnlyList<DataTableSchema> GetTableSchemas(string dataSourceLinkXml, IEnumerable<TableIdentifier> tables, AdapterCredentials credentials)
		{
			var bundle = CreateDefaultBundle(dataSourceLinkXml, credentials);
			bundle["tables"] = JsonSerializer.Serialize(tables.Select(t => t.ToJsonBundle()));
			// Each array entry is a complete XML document whose root element becomes one schema,
			// in the order returned.
			var xmls = PostJson<string[]>("GetTableSchemas", bundle);
			var tableSchemas = new List<DataTableSchema>();
			foreach (var xml in xmls)
			{
				var doc = SafeXmlHelper.LoadXmlDocumentFromExplicitXml(xml);
				var el = doc.DocumentElement;
				tableSchemas.Add(new DataTableSchema(el));
			}
			return tableSchemas;
		}

		public IReadOnlyList<PromptDefinition> GetPromptDefinitions(string dataSourceLinkXml, AdapterCredentials credentials, AdapterDataSchema adapterDataSchema)
		{
			var bundle = CreateDefaultBundle(dataSourceLinkXml, credentials);
			bundle["adapterDataSchema"] = XmlSerializableObject.WriteToXmlString(adapterDataSchema);
			// Same shape as GetTableSchemas: one XML document per prompt definition, root element
			// parsed.
			var xmls = PostJson<string[]>("GetPromptDefinitions", bundle);
			var promptDefinitions = new List<PromptDefinition>();
			foreach (var xml in xmls)
			{
				var doc = SafeXmlHelper.LoadXmlDocumentFromExplicitXml(xml);
				var el = doc.DocumentElement;
				promptDefinitions.Add(new PromptDefinition(el));
			}
			return promptDefinitions;
		}

		public DataAdapterConnectionCapabilities LoadConnectionCapabilities(string dataSourceLinkXml, AdapterCredentials credentials)
		{
			var bundle = CreateDefaultBundle(dataSourceLinkXml, credentials);
			// The capabilities come back as a JSON string that is parsed into a bundle before
			// being deserialized.
			var serialization = JsonBundle.Deserialize(PostJson<string>("ConnectionCapabilities", bundle));
			return SerializedAdapterConnectionCapabilities.Deserialize(serialization);
		}

		public object Callback(IReadOnlyDictionary<string, string> parameters, string typeId)
		{
			var bundle = new JsonBundle();
			bundle["parametersJson"] = JsonSerializer.Serialize(parameters);
			bundle["connectorId"] = typeId;
			return JsonSerializer.Deserialize<object>(PostJson<string>("Callback", bundle));
		}

		/// <summary>
		/// Cancellation is best effort: a DataAdapterException from the cancel request is only
		/// logged, so the caller still sees the cancellation.
		/// </summary>
		private static void PostCancel(EndPoint endPoint, int jobId)
		{
			var bundle = new JsonBundle();
			bundle["jobId"] = jobId;
			try
			{
				endPoint.Post("CancelJob", bundle);
			}
			catch (DataAdapterException ex)
			{
				Log.Error("Error during cancel", ex);
			}
		}

		/// <summary>
		/// An octet-stream content type marks the finished result. A missing content type is
		/// reported as the data access node being down.
		/// </summary>
		private static bool IsDoneResponse(HttpWebResponse response)
		{
			var contentType = response.ContentType;
			if (contentType == null)
				throw new DataAdapterException(new DataAccessServiceError(DataAccessServiceError.ErrorCode.ServiceIsDown, Elteno.Dxp.Data.Properties.Resources.DataAccessServiceError_NodeIsDown));
			return contentType.StartsWith(@"application/octet-stream", StringComparison.OrdinalIgnoreCase);
		}

		private static JobStatusResult ReadStatus(HttpWebResponse response)
		{
			var contentType = response.ContentType;
			// Anything not JSON at this point cannot be a status response and is rejected.
			if (!contentType.StartsWith(@"application/json", StringComparison.OrdinalIgnoreCase))
				throw new InvalidOperationException(@"Unexpected Content-Type: " + contentType);

			return new JobStatusResult(JsonBundle.Deserialize(ReadToEnd(response)));
		}

		private static bool IsError(JobStatusResult result)
		{
			return result.Status == null || result.Status == JobStatus.Failed;
		}

		/// <summary>
		/// An absolute uri targets the given server and a relative one may be served by any server.
		/// A URL-escaped adapter token in X-REFRESHED-ADAPTER-TOKEN is unescaped, parsed and
		/// stored. WebException is mapped through ExtractError; any other exception is logged and
		/// wrapped.
		/// </summary>
		private static HttpWebResponse ExecuteServerRequestWithRetry(Uri absoluteOrRelativeUri, ServerInformation server, Action<HttpWebRequest> requestApply, TokenAuthenticationService tokenAuthenticationService)
		{
			try
			{
				Robustness.ValidateArgumentNotNull(@"absoluteOrRelativeUri", absoluteOrRelativeUri);
				Robustness.ValidateArgumentNotNull(@"server", server);
				Robustness.ValidateArgumentNotNull(@"requestApply", requestApply);

				HttpWebResponse response;
				if (absoluteOrRelativeUri.IsAbsoluteUri)
					response = EltenoRequest.ExecuteRequestOnSpecificEltenoServerWithRetry(absoluteOrRelativeUri, Services.EltenoPrincipal.Current, server, requestApply);
				else
					response = EltenoRequest.ExecuteRequestOnAnyEltenoServerWithRetry(absoluteOrRelativeUri, Services.EltenoPrincipal.Current, server, requestApply);

				var refreshedTokenJson = response.Headers.Get(@"X-REFRESHED-ADAPTER-TOKEN");
				if (!string.IsNullOrEmpty(refreshedTokenJson))
				{
					refreshedTokenJson = Uri.UnescapeDataString(refreshedTokenJson);
					var token = AdapterToken.FromJson(refreshedTokenJson);
					tokenAuthenticationService.UpdateStoredToken(token);
				}
				return response;
			}
			catch (WebException ex)
			{
				throw new DataAdapterException(ExtractError(ex));
			}
			catch (Exception ex)
			{
				Log.Error("Unexpected exception when executing request.", ex);
				throw new DataAdapterException(new DataAdapterExceptionError(ex));
			}
		}

		private static string ReadToEnd(HttpWebResponse response)
		{
			string responseText;
			// A response with no readable text is treated as no response at all.
			if (!HttpClient.TryGetResponseText(response, out responseText))
				throw new DataAdapterException(DataAdapterMethodError.CreateUnknownExternalError("No response received from the server."));
			return responseText;
		}

		/// <summary>
		/// The deserializer's argument and invalid-operation failures are rewrapped so callers only
		/// have to handle DataAdapterException.
		/// </summary>
		private static T ParseJson<T>(string json)
		{
			try
			{
				return JsonSerializer.Deserialize<T>(json);
			}
			catch (ArgumentException ex)
			{
				throw new DataAdapterException("Failed to deserialize JSON.", ex);
			}
			catch (InvalidOperationException ex)
			{
				throw new DataAdapterException("Failed to deserialize JSON.", ex);
			}
		}

		/// <summary>
		/// Null credentials leave only the data source link. Otherwise the first Handle callback
		/// sends user and password, and the second sends the credential's JSON in the password
		/// field.
		/// </summary>
		private static JsonBundle CreateDefaultBundle(string dataSourceLinkXml, AdapterCredentials credentials)
		{
			var bundle = new JsonBundle
			{
				{ "dataSourceLinkXml", dataSourceLinkXml },
			};
			if (credentials != null)
				credentials.Handle(x =>
				{
					bundle["user"] = x.Username;
					bundle["password"] = x.Password;
				}, x =>
				{
					bundle["password"] = x.ToJson();
				});

			return bundle;
		}

		/// <summary>
		/// Without a response only the web exception status is reported. A body that cannot be read
		/// (IOException) is logged and treated as empty and not parsable.
		/// </summary>
		private static DataAdapterError ExtractError(WebException webException)
		{
			var response = (HttpWebResponse)webException.Response;
			if (response == null)
				return DataAdapterMethodError.CreateUnknownExternalError(@"Empty error response received. Status: " + webException.Status);

			var content = string.Empty;
			var isParsableError = false;
			try
			{
				content = ReadToEnd(response);
				isParsableError = response.ContentType.StartsWith(@"application/json", StringComparison.OrdinalIgnoreCase);
			}
			catch (IOException ex)
			{
				Log.Error("Exception when attempting to read an error response.", ex);
			}

			// try to parse as standard Failure Result
			JsonBundle bundle;
			string msg;
			// A JSON body with a Message field is a structured failure; Details is optional.
			if (isParsableError && JsonBundle.TryDeserialize(content, out bundle) && bundle.TryGet(@"Message", out msg))
			{
				var detailedMsg = bundle.GetString(@"Details");
				var headerValue = webException.Response.Headers[@"X-DA-ErrorCode"];
				// When the X-DA-ErrorCode header is present it selects a service error code,
				// compared case-insensitively, and unknown codes map to Unexpected.
				if (headerValue != null)
				{
					var displayMessage = msg + Environment.NewLine + detailedMsg;
					switch (headerValue.ToUpperInvariant())
					{
						case @"NO-DATA_ACCESS-SERVICES":
							return new DataAccessServiceError(DataAccessServiceError.ErrorCode.NoServices, displayMessage);
						case @"DATA_ACCESS-SERVICE-DOWN":
							return new DataAccessServiceError(DataAccessServiceError.ErrorCode.ServiceIsDown, displayMessage);
						default:
							return new DataAccessServiceError(DataAccessServiceError.ErrorCode.Unexpected, displayMessage);
					}
				}
				var details = new List<LocalizedKeyValuePair>();
				if (!string.IsNullOrWhiteSpace(detailedMsg))
					details.Add(new LocalizedKeyValuePair(string.Empty, detailedMsg));

				return DataAdapterMethodError.CreateKnownRuntimeError(msg, details);
			}

			// Fallback for non-JSON or unrecognized bodies: exception status, HTTP status and raw
			// content, each on its own lines.
			return DataAdapterMethodError.CreateUnknownExternalError(Localization.FormatInvariant(
				"Error response received.{0}{0}Exception status:{0}{1}{0}{0}HTTP status:{0}{2}{0}{0}Content:{0}{3}.",
				Environment.NewLine, webException.Status, response.StatusCode, content));
		}

		private static string Combine(params string[] parameters)
		{
			return string.Join(@"/", parameters.Select(p => p.Trim('/')));
		}

		[Conditional(@"DEBUG")]
		private static void AddDebugEndPoint(WebRequest request)
		{
		}

		/// <summary>
		/// Holds the url, session id and version from one endpoint descriptor, plus the owning
		/// client for its server and token service.
		/// </summary>
		private sealed class EndPoint
		{
			private readonly string url;
			private readonly string sessionId;
			private readonly string version;
			private readonly DataAccessClient dataAccessClient;

			public EndPoint(JsonBundle bundle, DataAccessClient dataAccessClient)
			{
				url = bundle.GetString(@"url");
				sessionId = bundle.GetString(@"sessionId");
				version = bundle.GetString(@"version");
				this.dataAccessClient = dataAccessClient;
			}

			public string Url
			{
				get { return url; }
			}

			public string Version
			{
				get { return version; }
			}

			public T PostJson<T>(string method, JsonBundle data)
			{
				// Post disposes the response after reading it; parse errors surface as
				// DataAdapterException.
				return ParseJson<T>(Post(method, data));
			}

			public string Post(string method, JsonBundle data)
			{
				using (var response = PostRequestWithRetry(method, data))
				{
					return ReadToEnd(response);
				}
			}

			public HttpWebResponse PostRequestWithRetry(string method, JsonBundle data)
			{
				// The url is Combine(url, service path, method) with the escaped session id as the
				// query. The server is looked up again on every request.
				return ExecuteServerRequestWithRetry(new Uri(Combine(url, DataAccessServicePath, method) + @"?sessionId=" + Uri.EscapeDataString(sessionId), UriKind.Absolute), dataAccessClient.ConnectedServer,
				request =>
				{
					request.ContentType = @"application/json; charset=utf-8";
					request.Method = @"POST";
					// A null bundle, as sent for GetRegisteredConnectors, posts an empty body with
					// ContentLength 0.
					if (data != null)
					{
						using (var s = request.GetRequestStream())
						{
							// StreamWriter's default UTF-8 encoding matches the charset declared
							// in ContentType.
							using (var w = new StreamWriter(s))
								w.Write(JsonSerializer.Serialize(data));
						}
					}
					else
					{
						request.ContentLength = 0;
					}
				}, dataAccessClient.tokenAuthenticationService);
			}
		}

		private WebUIHandler<DataAdapter> GetFallbackWebUIHandler(IDataAdapterExecutionContext executionContext, string typeId)
		{
			Adapters.DataAdapterFactory factory;

			// A local handler is used only when fallback is allowed, the adapter is licensed
			// locally and its driver is installed; in every other case it returns null.
			if (AllowNonServerSideFallback && licensedAdapterRegistry.TryGetFactory(typeId, out factory))
			{
				if (factory.DriverAvailability != DriverAvailability.Installed)
					return null;
				return factory.CreateWebUIHandler(executionContext);
			}

			return null;
		}

		private ImmutableList<DataAdapterFactoryInfo> LoadLicensedAdapters()
		{
			try
			{
				// Server-side mode lists the server's registered connectors and keeps only those
				// that pass AllowServerSide. Other modes skip straight to the local licensed
				// registry.
				if (useServerSide)
				{
					return new ImmutableList<DataAdapterFactoryInfo>(PostJson<string[]>(@"GetRegisteredConnectors", null).Select(JsonBundle.Deserialize).Select(b => new DataAdapterFactoryInfo(b)).Where(a => AllowServerSide(new DataAdapterTypeIdentifier(a.TypeId))));
				}
			}
			catch (DataAdapterException ex)
			{
				Log.Error(@"Unexpected error when loading information about available adapters.", ex);
				// When fallback is allowed, execution leaves the catch and continues to the local
				// licensed registry below; otherwise the licensed list is empty.
				if (AllowNonServerSideFallback)
				{
					Log.Debug(@"Falling back to loading local adapters.");
				}
				else
				{
					return ImmutableList<DataAdapterFactoryInfo>.Empty;
				}
			}
			return new ImmutableList<DataAdapterFactoryInfo>(licensedAdapterRegistry.DataAdapterFactories.Select(a => new DataAdapterFactoryInfo(a)));
		}

		private ImmutableList<DataAdapterFactoryInfo> LoadGlobalAdapters()
		{
			return new ImmutableList<DataAdapterFactoryInfo>(globalAdapterRegistry.DataAdapterFactories.Select(d => new DataAdapterFactoryInfo(d)));
		}

		private T PostJson<T>(string method, JsonBundle data)
		{
			// A new endpoint is fetched for every call, so each operation costs one descriptor
			// request plus the method request.
			return GetEndPoint().PostJson<T>(method, data);
		}

		private DataAccessClient.EndPoint GetEndPoint()
		{
			var server = connectivityService.Server;
			// Checked here and again inside ConnectedServer, so the offline error appears before
			// any request is attempted.
			if (!connectivityService.IsOnline || server == null)
				throw new DataAdapterException(DataAdapterMethodError.CreateInternalError("The server side connector needs a connection to the Elteno server."));
			using (var response = ExecuteServerRequestWithRetry(new Uri(DataAccessEndPointServicePath, UriKind.Relative), ConnectedServer, request => { }, tokenAuthenticationService))
			{
				// The descriptor is fetched without a body or extra request settings, and its JSON
				// is parsed into the endpoint's url, session and version.
				var endPoint = new EndPoint(ParseJson<JsonBundle>(ReadToEnd(response)), this);
				if (endPoint.Version != ProtocolVersion)
					throw new DataAdapterException(DataAdapterMethodError.CreateConnectionVersionError(Localization.FormatInvariant(@"The data access node at '{0}' is at version {1}. The supported version is {2}.", endPoint.Url, endPoint.Version, ProtocolVersion)));
				return endPoint;
			}
		}
	}
}
