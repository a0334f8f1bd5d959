/*
 * Chooses and drives the client that runs S-PLUS family data functions. CreateDataFunctionClient
 * picks, in order, the local DALDATRO engine, a client that refuses untrusted scripts, the
 * DALDATRO service, the R service, or the remote statistics client. ExecuteFunction and
 * GetPromptRequests stream that client's credential prompts to the caller. IsEnabled answers
 * availability per executor type from the same service checks, and a global disable flag blocks
 * execution.
 */
using System;
using System.Collections.Generic;
using System.Net;

using log4net;

using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.SPlus;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions.Executors
{
    /// <summary>
    /// Defines the actual interface to executors supporting S-PLUS
    /// data functions.
    /// </summary>
    /// <seealso cref="Elteno.Dxp.Data.DataFunctions.Executors.IFunctionExecutor" />
    [DoNotUseOutsideAssembly]
    internal sealed class SPlusFunctionExecutor : IFunctionExecutor
    {
        private static readonly ILog log =
            LogManager.GetLogger(typeof(SPlusFunctionExecutor));

        /// <summary>
        /// Executor type this instance serves; only IsEnabled reads it, while clients are chosen
        /// from each definition's own service type.
        /// </summary>
        private readonly TypeIdentifier serviceType;

        public SPlusFunctionExecutor(TypeIdentifier serviceType)
        {
            Robustness.ValidateArgumentNotNull(nameof(serviceType), serviceType);
            this.serviceType = serviceType;
        }

        public DataFunctionNameHandling NameHandling
        {
            get { return DataFunctionNameHandling.None; }
        }

        public bool IsCustom
        {
            get { return false; }
        }

        /// <summary>
        /// Answers every credential prompt from the remote client, with Cancel when prompting is
        /// not allowed, then returns its Client, which may be null. Web, prompt-cancel,
        /// invalid-operation and XML errors are traced and give null; other exceptions propagate.
        /// </summary>
        public static FunctionClient TryGetConnectedClient(IServiceProvider serviceProvider, TypeIdentifier serviceType)
        {
            PromptService prompt = serviceProvider.GetService<PromptService>();
            try
            {
                var client = new RemoteFunctionClient(serviceProvider, serviceType, true);
                foreach (var request in client.PromptForCredentials())
                {
                    if (prompt.IsPromptingAllowed)
                        request.PromptResult = prompt.Prompt(request.PromptModel);
                    else
                        request.PromptResult = PromptResult.Cancel;
                }
                // In some rare situations GetDiagnostics() needs to be called to setup access to the server.
                // In addition GetDiagnostics() is often useful for troubleshooting purposes.
                if (client.Client != null)
                {
                    client.Client.GetDiagnostics();
                }
                return client.Client;
            }
            catch (Exception ex) when (ex is WebException ||
                                       ex is PromptCanceledException ||
                                       ex is InvalidOperationException ||
                                       ex is System.Xml.XmlException)
            {
                TraceLogger.Trace(log, "Failed to get connected client: " + ex.Message);
            }

            return null;
        }

        public static string GetServerUrl(IServiceProvider serviceProvider, TypeIdentifier serviceType)
        {
            return RemoteFunctionClient.GetServerUrl(serviceProvider, serviceType);
        }

        /// <summary>
        /// As an iterator, the disable check, the counter increment and client creation run at the
        /// first MoveNext, not at the call; each prompt the client yields is passed up, and the
        /// client's run resumes only when the caller asks for the next item.
        /// </summary>
        public System.Collections.Generic.IEnumerable<PromptRequest> ExecuteFunction(DataFunctionInvocation invocation)
        {
			if (DataFunctionExecutorService.GlobalDataFunctionDisable)
			{
				throw new DataFunctionExecutorException("Not allowed to run data functions.");
			}

            CorePerformanceCounters.Data.IncrementDataFunctionExecutionCount();
			IFunctionClientWrapper client = CreateDataFunctionClient(invocation.ImportContext, invocation.DataFunctionDefinition, invocation.AdditionalSettings);
			foreach (PromptRequest request in client.RunFunction(invocation))
			{
				yield return request;
			}
		}

		/// <summary>
		/// Yields nothing when data functions are globally disabled; no additional settings are
		/// passed, so the client choice rests on the definition and preferences alone.
		/// </summary>
		public IEnumerable<PromptRequest> GetPromptRequests(ImportContext importContext, DataFunctionDefinition functionDefinition)
		{
			if (DataFunctionExecutorService.GlobalDataFunctionDisable)
				yield break;
			var client = CreateDataFunctionClient(importContext, functionDefinition, null);
			foreach (var request in client.PromptForCredentials())
				yield return request;
		}

		/// <summary>
		/// DALDATRO types are enabled by an installed local engine or an online server with the
		/// DALDATRO capability, R types by an online server with R; when those checks fail, and for
		/// every other type, a non-empty configured server URL decides.
		/// </summary>
		public bool IsEnabled(IServiceProvider serviceProvider)
		{
			if (serviceType.Equals(DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor))
			{
				try
				{
					// A missing DALDATRO.API.dll throws FileNotFoundException here, which disables the
					// DALDATRO editor even if a DALDATRO service is reachable.
					if (IsLocalDaldatroEngineInstalled(serviceProvider))
						return true;
				}
				catch (System.IO.FileNotFoundException)
				{
					// DALDATRO.API.dll not found; the editor is not enabled.
					return false;
				}
				var connectivity = serviceProvider.GetService<ConnectivityService>();
				if (connectivity?.IsOnline == true && DaldatroServiceClient.IsAvailable(connectivity.Server))
					return true;
			}
			else if (serviceType.Equals(DataFunctionExecutorTypeIdentifiers.RScriptExecutor) ||
			         serviceType.Equals(DataFunctionExecutorTypeIdentifiers.RExecutor))
			{
				var connectivity = serviceProvider.GetService<ConnectivityService>();
				if (connectivity?.IsOnline == true && RServiceClient.IsAvailable(connectivity.Server))
					return true;
			}

			var serverUrl = GetServerUrl(serviceProvider, serviceType);
			return !string.IsNullOrEmpty(serverUrl);
		}

		/// <summary>
		/// Example: an approved R script with the server online and offering R gives useLocalEngine
		/// false, evalREX false and useR true, so an RServiceClient is returned; the same script
		/// non-approved with R unavailable gets the NotTrusted wrapper instead.
		/// </summary>
		static IFunctionClientWrapper CreateDataFunctionClient(IServiceProvider serviceProvider,
			DataFunctionDefinition functionDefinition,
			System.Collections.Generic.IDictionary<string, string> additionalSettings)
		{
			var usingLocalEngine = IsUsingLocalDaldatroEngine(serviceProvider);
			var useLocalEngine = false;
			if (functionDefinition.IsDaldatroScript)
			{
				bool known;
				// The local engine is chosen only for DALDATRO scripts, and only when the
				// preference and definition settings ask for it and the engine is installed.
				useLocalEngine = DataFunctionConstants.DetermineUseLocalEngine(usingLocalEngine, functionDefinition,
					additionalSettings, out known) && IsLocalDaldatroEngineInstalled(serviceProvider);
			}

			var approved = functionDefinition.IsApprovedOrTrusted();
			// evalREX is true for definitions that are neither approved nor trusted, and it is
			// passed on to the local, DALDATRO and remote clients.
			var evalREX = !approved;
			log.DebugFormat("Creating {0} function client for {1} function '{2}'.", functionDefinition.ServiceType,
				approved ? "approved" : "non-approved", functionDefinition.DisplayName);
			if (useLocalEngine)
			{
				log.DebugFormat("Created a local client. evalREX={0}", evalREX);
				return new LocalDALDATROFunctionClient(evalREX);
			}

			var useR = false;
			if (functionDefinition.IsRScript)
			{
				var connectivity = serviceProvider.GetService<ConnectivityService>();
				if (connectivity?.IsOnline == true && RServiceClient.IsAvailable(connectivity.Server))
					useR = true;
			}

			// Non-approved scripts run only on DALDATRO or on the R service; every other kind gets a
			// client that does not execute the script.
			if (evalREX && !useR && !functionDefinition.IsDaldatroScript)
			{
				log.DebugFormat("Script will not be executed. Only DALDATRO is supported for non-approved scripts.");
				return new NotTrustedFunctionClientWrapper(functionDefinition);
			}

			// A DALDATRO script with no reachable DALDATRO service falls through to the statistics server
			// client.
			if (functionDefinition.IsDaldatroScript)
			{
				var connectivity = serviceProvider.GetService<ConnectivityService>();
				if (connectivity?.IsOnline == true && DaldatroServiceClient.IsAvailable(connectivity.Server))
				{
					log.DebugFormat("Created a DALDATRO service client. evalREX={0}", evalREX);
					return new DaldatroServiceClient(evalREX, serviceProvider.GetService<DataFunctionSettings>().DaldatroUseRleSbdf);
				}
			}
			else if (useR)
			{
				log.Debug("Created a R service client.");
				return new RServiceClient(serviceProvider.GetService<DataFunctionSettings>().RUseRleSbdf);
			}

			// Reached by approved scripts of other kinds and by DALDATRO scripts whose service is
			// offline or lacks the capability.
			log.DebugFormat("Created a TSSS({0}) client. evalREX={1}", functionDefinition.ServiceType, evalREX);
			return new RemoteFunctionClient(serviceProvider, functionDefinition.ServiceType, evalREX);
		}

		/// <summary>
		/// A registered DALDATROManager service counts as an installed local engine.
		/// </summary>
		private static bool IsLocalDaldatroEngineInstalled(IServiceProvider serviceProvider)
		{
			//Use of DALDATRO.API.dll
			return serviceProvider.GetService(typeof(TIBCO.DALDATRO.DALDATROManager)) != null;
		}

		/// <summary>
		/// Reads the local-engine preference, which is only one input to DetermineUseLocalEngine.
		/// </summary>
		private static bool IsUsingLocalDaldatroEngine(IServiceProvider serviceProvider)
		{
			return serviceProvider.GetService<DataFunctionSettings>().UseLocalEnginePrefset;
		}
    }
}
