/*
 * Runs a data function on a remote statistics server and moves its input and output tables as
 * server-side artifacts. GetServerUrl picks the server address, and PromptForCredentials turns it
 * into a connected funcClient, yielding prompt requests whenever stored credentials fail
 * validation. OnInit then registers an ArtifactCleaner that shares the artifacts list, and it
 * checks that the server's engine matches the executor type. Each input is uploaded and each
 * output gets an empty artifact whose id is stored by parameter name. OnExecuting sends the
 * request, and CreateOutputReader later downloads each output lazily, so OnInit has to finish
 * enumerating before any of these run, or funcClient is still null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.SPlus;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Json;
using net = System.Net;
using splus = Tibco.SplusServer.Api.Domain;

namespace Elteno.Dxp.Data.DataFunctions.Executors
{
	/// <summary>
	/// RemoteFunctionClient
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
	internal class RemoteFunctionClient : AbstractFunctionClient
	{
		/// <summary>
		/// Ids of every input and output artifact created so far; ArtifactCleaner holds this same
		/// list instance, so ids added after it was registered are still deleted when the
		/// invocation is disposed.
		/// </summary>
		private readonly List<Guid> artifacts = new List<Guid>();
		/// <summary>
		/// Maps output parameter name to artifact id; Dictionary.Add throws if two outputs share a
		/// name.
		/// </summary>
		private readonly Dictionary<string, Guid> referenceOutput = new Dictionary<string, Guid>();
		private readonly IServiceProvider serviceProvider;
		private readonly TypeIdentifier serviceType;
		/// <summary>
		/// Stays null until GetConnectedClient reaches its last line, which happens only once a
		/// caller has fully enumerated the prompts.
		/// </summary>
		private SPlus.FunctionClient funcClient;

		public RemoteFunctionClient(IServiceProvider serviceProvider, TypeIdentifier serviceType, bool useRestrictedExecutionMode)
			: base(useRestrictedExecutionMode)
		{
			this.serviceProvider = serviceProvider;
			this.serviceType = serviceType;
		}

		public SPlus.FunctionClient Client
		{
			get { return funcClient; }
		}

		protected override string UploadDataProgressMessage
		{
			get { return Resources.SplusUploadingData; }
		}

		/// <summary>
		/// Gets the configured URL of the TSSS.
		/// </summary>
		/// <returns>The URL to be used to connect to the TSSS.</returns>
		public static string GetServerUrl(IServiceProvider serviceProvider, TypeIdentifier serviceType)
		{
			// A custom URL takes precedence over the per-type map; if neither yields a value, null
			// is returned without being normalized.
			var settings = serviceProvider.GetService<DataFunctionSettings>();
			var url = settings.CustomTSSSUrl;
			if (url == null)
			{
				// On a miss, TryGetValue sets url to null, so the null check below still holds.
				settings.IdToUrl.TryGetValue(serviceType, out url);
			}
			if (url != null)
			{
				url = SPlus.FunctionClient.NormalizeUrl(url);
			}
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("Using URL: {0} for {1}.", url ?? "(null)", serviceType.Name);
			}
			return url;
		}

		public override IEnumerable<PromptRequest> PromptForCredentials()
		{
			var serverUrl = GetServerUrl(serviceProvider, serviceType);

			// An unparseable URL is swallowed here, so empty, null and malformed URLs all reach
			// the same user-facing error below.
			Uri serverUri = null;
			if (!string.IsNullOrEmpty(serverUrl))
			{
				try
				{
					serverUri = new Uri(serverUrl);
				}
				catch (UriFormatException)
				{
					// Nothing to do
				}
			}
			if (serverUri == null)
			{
				throw ExceptionHelper.InvalidOperation("There is no URL specified for Elteno Statistics Services.").SetUserMessage(Resources.SplusNoValidServerSet);
			}

			ProgressService.CurrentProgress.CheckCancel();
			// Each prompt is handed to the caller, and it is validated only after the caller
			// resumes the iterator, so the caller must fill the prompt in between.
			foreach (var promptRequest in GetConnectedClient(serviceProvider, serverUrl))
			{
				yield return promptRequest;
				promptRequest.ValidateAndThrowExceptionIfNecessary();
			}

			// funcClient was set by the loop above, so the licence check runs against the
			// connected client.
			if (!SplusLicenseService.GetIsLicensed(serviceProvider.GetService<SplusLicenseService>(), funcClient))
			{
				throw ExceptionHelper.InvalidOperation("There is no URL specified for Elteno Statistics Services.").SetUserMessage(Resources.SplusNoValidServerSet);
			}
		}

		protected override IEnumerable<PromptRequest> OnInit(DataFunctionInvocation invocation)
		{
			// Because this is an iterator, everything after this loop runs only once the caller
			// has enumerated past every credential prompt.
			foreach (var promptRequest in PromptForCredentials())
			{
				yield return promptRequest;
			}

			// The list is usually empty at this point; the Prepare methods add to it later, and
			// the cleaner sees those additions because it shares the same instance.
			invocation.AddDisposable(new ArtifactCleaner(funcClient.ArtifactManager, artifacts));

			var engineType = funcClient.EngineType;
			var isSplusEngine = engineType == splus.Configuration.EngineType.Splus;
			var isREngine = engineType == splus.Configuration.EngineType.R;
			var isDaldatroEngine = engineType == splus.Configuration.EngineType.DALDATRO;
			var isSasEngine = engineType == splus.Configuration.EngineType.SAS;
			var isMatlabEngine = engineType == splus.Configuration.EngineType.MATLAB;

			// Each executor family requires its matching engine type; an executor type not listed
			// here is accepted with any engine.
			if (serviceType.Equals(DataFunctionExecutorTypeIdentifiers.SPlusExecutor) || serviceType.Equals(DataFunctionExecutorTypeIdentifiers.SPlusScriptExecutor))
			{
				if (!isSplusEngine)
				{
					throw ExceptionHelper.InvalidOperation(Resources.SplusNotSplusServer, Resources.SPlusEngineName);
				}
			}
			if (serviceType.Equals(DataFunctionExecutorTypeIdentifiers.RExecutor) || serviceType.Equals(DataFunctionExecutorTypeIdentifiers.RScriptExecutor))
			{
				if (!isREngine)
				{
					throw ExceptionHelper.InvalidOperation(Resources.SplusNotSplusServer, Resources.REngineName);
				}
			}
			if (serviceType.Equals(DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor) && !isDaldatroEngine)
			{
				throw ExceptionHelper.InvalidOperation(Resources.SplusNotSplusServer, Resources.DALDATROEngineName);
			}
			if (serviceType.Equals(DataFunctionExecutorTypeIdentifiers.SasScriptExecutor) && !isSasEngine)
			{
				throw ExceptionHelper.InvalidOperation(Resources.SplusNotSplusServer, Resources.SasEngineName);
			}
			if (serviceType.Equals(DataFunctionExecutorTypeIdentifiers.MatlabScriptExecutor) && !isMatlabEngine)
			{
				throw ExceptionHelper.InvalidOperation(Resources.SplusNotSplusServer, Resources.MatlabEngineName);
			}
		}

		protected override splus.List PrepareInputArtifact(InputParameter argument, DataRowReader value, string argTypeStr)
		{
			// The id is recorded before the upload starts, so the artifact is still scheduled for
			// deletion if the upload or write throws.
			var id = Guid.NewGuid();
			artifacts.Add(id);
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("Input artifact ID: {0}.", id);
			}

			string objectKey;
			// The object key from the upload is what the server receives as the reference; the
			// using block disposes the stream once the SBDF writer has finished.
			using (var stream = funcClient.ArtifactManager.BeginUpload(id, true, TimeSpan.FromHours(2), "elteno", "sbdf", out objectKey))
			{
				var writer = new Export.SbdfDataWriter(false);
				writer.Write(stream, value);
			}

			// The descriptor marks the input as a reference, so the server reads the uploaded
			// artifact through its key instead of receiving the data inline.
			return new splus.List(new splus.SplusObject[]
			{
				CreateScalar("name", argument.Name),
				CreateScalar("type", argTypeStr),
				CreateScalar("isReference", true),
				CreateScalar("value", objectKey)
			});
		}

		protected override splus.List PrepareOutputArtifact(OutputParameter result)
		{
			var id = Guid.NewGuid();
			artifacts.Add(id);

			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("Output artifact ID: '{0}'.", id);
			}

			string objectKey;
			// An empty artifact is created for the server to fill; unlike inputs, the descriptor
			// carries no type entry.
			funcClient.ArtifactManager.CreateEmptyArtifact(id, TimeSpan.FromHours(2), "elteno", "sbdf", out objectKey);

			// Stored so CreateOutputReader can find this artifact by parameter name after
			// execution.
			referenceOutput.Add(result.Name, id);

			return new splus.List(new splus.SplusObject[]
			{
				CreateScalar("name", result.Name),
				CreateScalar("isReference", true),
				CreateScalar("value", objectKey)
			});
		}

		protected override void OnExecuting()
		{
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("Script:\n{0}", ScriptOrFunctionStr);
			}
			var scriptOrFunctionArg = new splus.Argument("scriptOrFunction", new string[] { ScriptOrFunctionStr });
			var debugArg = new splus.Argument("debug", new splus.SplusObject[] { CreateScalar("debug", Debug) });
			var inputs = new splus.Argument("inputs", new splus.SplusObject[] { CreateList(SplusInputParameters) });
			var outputs = new splus.Argument("outputs", new splus.SplusObject[] { CreateList(SplusOutputParameters) });

			// Argument order is analyticType, scriptOrFunction, inputs and outputs, then optional
			// packages, then debug, then evalREX for DALDATRO scripts.
			var arguments = new List<splus.Argument> { new splus.Argument("analyticType", new string[] { AnalyticType }), scriptOrFunctionArg, inputs, outputs };

			if (TrimmedPackageList.Count > 0)
			{
				var packageVector = CreateVector("packages", TrimmedPackageList);
				arguments.Add(new splus.Argument("packages", new splus.SplusObject[] { packageVector }));
			}

			arguments.Add(debugArg);

			// Either the feature toggle or the constructor flag turns restricted mode on; the
			// value is also passed to the error data below, even for scripts that are not
			// DALDATRO.
			var restrictedExecutionMode = FeatureToggles.ForceDaldatroRestrictedExecution || UseRestrictedExecutionMode;

			if (DataFunctionInvocation.DataFunctionDefinition.IsDaldatroScript) // Only set this flag for DALDATRO scripts, to not break the current API handling of IMAGE and other output types.
			{
				var restrictedExecutionArg = new splus.Argument("evalREX", new splus.SplusObject[] { CreateScalar("evalREX", restrictedExecutionMode) });
				arguments.Add(restrictedExecutionArg);
			}

			var request = new splus.SplusDataRequest(arguments);

			ProgressService.CurrentProgress.CheckCancel();
			splus.SplusDataResult splusResult = null;
			// The result is assigned inside the delegate, and the cancel callback lets the server
			// call observe cancellation while waiting.
			ProgressService.CurrentProgress.ExecuteSubtask(Resources.SplusWaitingForServer,
				delegate { splusResult = funcClient.ExecEltenoAnalytic(request, () => ProgressService.CurrentProgress.CheckCancel()); });
			// Covers both a server that returned nothing and a delegate that never assigned the
			// result.
			if (splusResult == null)
			{
				throw ExceptionHelper.InvalidOperation(Resources.SplusServerNoResponse);
			}

			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("TSSS TextOutput:\n{0}", splusResult.TextOutput ?? string.Empty);
			}

			// Debug text output goes to the load report when one exists; otherwise it becomes a
			// notification, HTML-decoded, with newlines turned into CRLF and capped at
			// MaxScriptOutputLength.
			if (Debug && splusResult.HasTextOutput)
			{
				if (DataFunctionInvocation.LoadReport != null)
				{
					DataFunctionInvocation.LoadReport.AddWarning(HttpUtility.HtmlDecode(splusResult.TextOutput));
				}
				else
				{
					DataFunctionInvocation.ImportContext.GetService<NotificationService>()
						.AddWarningNotification(
							string.Format(CultureInfo.CurrentCulture, Resources.DataFunctionDebugOutput,
								DataFunctionInvocation.DataFunctionDefinition.DisplayName),
							null,
							Strings.EnforceMaxLength(HttpUtility.HtmlDecode(splusResult.TextOutput).ReplaceOrdinal("\n", "\r\n"), MaxScriptOutputLength, true, true));
				}

			}

			if (splusResult.HasWarnings)
			{
				JsonBundle warningsJson;
				// If the warnings JSON does not deserialize, the warnings are dropped without
				// notice.
				if (JsonBundle.TryDeserialize(HttpUtility.HtmlDecode(splusResult.Warnings), out warningsJson))
				{
					string[] warnings;
					// A count above one is read as a string array; any other count reads a single
					// string, so with a count of 3 three lines are joined by CRLF, while a count
					// of 1 gives a one-element array.
					if (warningsJson.GetInt("count", 0) > 1)
					{
						warnings = warningsJson.GetStringArray("warnings", true);
					}
					else
					{
						warnings = new[] { warningsJson.GetString("warnings", null) };
					}

					if (warnings != null && warnings.Length > 0)
					{
						var warningStr = string.Join("\r\n", warnings);
						var notificationService = DataFunctionInvocation.ImportContext.GetService<NotificationService>();
						if (DataFunctionInvocation.LoadReport != null)
						{
							DataFunctionInvocation.LoadReport.AddWarning(warningStr);
						}
						else if (notificationService != null)
						{
							notificationService.AddWarningNotification(Resources.SPlusServerWarning, null, warningStr);
						}
					}
				}
			}

			// A missing return value is treated as a failure even when HasError is false.
			if (splusResult.HasError || splusResult.ReturnValue == null)
			{
				// Spaces, tabs and newlines are trimmed from both ends, and the literal "null" is
				// used when the server sent no error text.
				var error = splusResult.Error?.Trim(' ', '\t', '\n') ?? "null";
				var e = ExceptionHelper.InvalidOperation(Resources.SplusServerReturnedError);
				var contextualData = DataFunctionExecutionError.Create(DataFunctionInvocation, HttpUtility.HtmlDecode(error).ReplaceOrdinal("\n", "\r\n"), restrictedExecutionMode, false, true);
				e.SetContextualData(contextualData);
				throw e;
			}
		}

		protected override DataRowReader CreateOutputReader(DataFunctionInvocation invocation, OutputParameter result, ColumnOrigin inputColumnsOrigin)
		{
			// Throws KeyNotFoundException if PrepareOutputArtifact was not called for this output
			// name.
			var resultGuid = referenceOutput[result.Name];
			// The reader is delayed, so the download starts only when data is first needed; column
			// origins are combined with those of the input columns.
			return Import.SbdfDataRowReader.CreateDelayed(StreamCreator, new PartialDataLoadReport(), DataOrigin.DataFunction(invocation.DataFunctionDefinition, result), c => ColumnOrigin.Combine(c, inputColumnsOrigin));

			Stream StreamCreator()
			{
				// The downloaded stream is wrapped so the SBDF reader gets a seekable stream.
				return SeekableStream.MakeSeekable(funcClient.ArtifactManager.BeginDownload(resultGuid), "st1");
			}
		}

		/// <summary>
		/// Gets credentials from an object from the service provider and creates and connects the function client;
		/// or if those are invalid, prompts for them.
		/// </summary>
		/// <param name="serviceProvider">The service provider to find credentials in.</param>
		/// <param name="url">The url for the server.</param>
		/// <returns>The prompt requests needed to get valid credentials.</returns>
		private IEnumerable<PromptRequest> GetConnectedClient(IServiceProvider serviceProvider, string url)
		{
			// Check uri validity and give nice error message instead of generic "Invalid uri: The format of the URI could not be determined."
			try
			{
				var uri = new Uri(url);
			}
			catch (UriFormatException ex)
			{
				RaiseServerNotReachable(ex, url);
			}

			var isCredentialsValid = false;
			net.ICredentials credentials = null;
			// The key always uses the SPlusExecutor identifier whatever serviceType is, so every
			// executor type shares cached credentials for the same URL.
			var key = new DataFunctionExecutorCredentialsKey(DataFunctionExecutorTypeIdentifiers.SPlusExecutor, url);
			var cs = serviceProvider.GetService<CredentialsService>();
			if (cs != null && cs.TryGetCredentials<net.ICredentials>(key, out credentials))
			{
				Logger.Debug("Retrieved credentials from cache.");
			}

			var settings = serviceProvider.GetService<DataFunctionSettings>();
			Robustness.ValidateNotNull(settings);

			try
			{
				// Validates either the cached credentials or null when nothing was cached, using
				// the configured initial request timeout.
				isCredentialsValid = SPlus.FunctionClient.ValidateCredentials(url, settings.InitialRequestTimeout, credentials);
			}
			catch (UriFormatException ex)
			{
				RaiseServerNotReachable(ex, url);
			}

			if (!isCredentialsValid)
			{
				// Each credential attempt in the prompt is checked against the same URL with the
				// same timeout.
				var promptModel = new DataFunctionExecutorCredentialsPromptModel(key, tryCredentials => FunctionClient.ValidateCredentials(url, settings.InitialRequestTimeout, tryCredentials));
				Logger.Debug("Trying to prompt for credentials.");

				var promptRequest = new PromptRequest(promptModel);
				yield return promptRequest;
				promptRequest.ValidateAndThrowExceptionIfNecessary();

				credentials = promptModel.Credentials;
				// Only credentials obtained from a prompt are saved; cached credentials that
				// validated are not written back.
				if (cs != null)
				{
					Logger.Debug("Saving credentials.");
					cs.SetCredentials(key, credentials);
				}
			}

			funcClient = new SPlus.FunctionClient(url, credentials);
		}

		private static void RaiseServerNotReachable(Exception e, string uri)
		{
			// Always throws; the message depends on whether the normalized URL ends in
			// "/SplusServer", and if it does not, that suffix is passed into the message text.
			if (FunctionClient.NormalizeUrl(uri).EndsWith("/SplusServer"))
			{
				throw new InvalidOperationException(Localization.Format(Resources.SplusServerCannotBeReached, uri), e);
			}
			throw new InvalidOperationException(Localization.Format(Resources.SplusServerCannotBeReachedUrl, uri, "/SplusServer"), e);
		}

		private class ArtifactCleaner : IDisposable
		{
			private readonly List<Guid> artifacts;
			private readonly ArtifactManager artifactManager;

			public ArtifactCleaner(ArtifactManager artifactManager, List<Guid> artifacts)
			{
				this.artifactManager = artifactManager;
				this.artifacts = artifacts;
			}

			/// <summary>
			/// Deletes every recorded artifact and then clears the list, so a second Dispose does
			/// nothing; if a deletion throws, the remaining ids are neither deleted nor cleared.
			/// </summary>
			public void Dispose()
			{
				foreach (var id in artifacts)
				{
					artifactManager.DeleteArtifact(id);
				}

				artifacts.Clear();
			}
		}
	}
}
