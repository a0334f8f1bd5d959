/*
 * Picks and runs the engine for Python data functions. The constructor reads module resources
 * once: an optional default interpreter directory that must contain python.exe, and the wheel
 * package paths. It keeps both in fields for later local runs. ExecuteFunction and
 * GetPromptRequests both go through CreatePythonDataFunctionClient, which returns a local client,
 * a wrapper for untrusted scripts or the remote PythonServiceClient, or throws. That choice
 * depends on GetLocalPythonInterpreterFilename, which combines the user's settings with the
 * default found at construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.SPlus;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions.Executors
{
    /// <summary>
    /// Handles Python based data functions
    /// </summary>
    internal sealed class PythonScriptExecutor : IFunctionExecutor
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(PythonScriptExecutor));
        private const string DefaultPythonInterpreterDirectoryResourceName = "default.python.interpreter.directory";
        /// <summary>
        /// Stays null when there is no ModulesService, the directory resource is empty, or
        /// python.exe is missing. With the default engine selected,
        /// GetLocalPythonInterpreterFilename then yields null and local execution is unavailable.
        /// </summary>
        private readonly string defaultPythonInterpreterFilename;
        /// <summary>
        /// Filled only by the constructor. It holds only entries that existed as a file or
        /// directory at that time.
        /// </summary>
        private readonly IList<string> pythonPackagePaths = new List<string>();
        
        
        public PythonScriptExecutor(IServiceProvider serviceProvider)
        {
            // Without a ModulesService, both the default interpreter and the package list stay
            // empty, but construction still succeeds.
            ModulesService modulesService = serviceProvider.GetService<ModulesService>();
            if (modulesService != null)
            {
                string defaultPythonInterpreterDirectory = modulesService.GetResourcePath(DefaultPythonInterpreterDirectoryResourceName);
                if (!string.IsNullOrEmpty(defaultPythonInterpreterDirectory))
                {
                    // Only a file named exactly python.exe directly inside the configured
                    // directory is accepted.
                    string filePath = Path.Combine(defaultPythonInterpreterDirectory, "python.exe");
                    if (File.Exists(filePath))
                    {
                        defaultPythonInterpreterFilename = filePath;
                        TraceLogger.Trace(log, $"Using default.python.interpreter.directory \"{defaultPythonInterpreterDirectory}\"");
                    }
                    else
                    {
                        log.Warn($"default.python.interpreter.directory set to \"{defaultPythonInterpreterDirectory}\" but no python.exe found in that directory. No default interpreter will be available.");
                    }            
                }
                else
                {
                    TraceLogger.Trace(log, $"default.python.interpreter.directory was not set. No default interpreter will be available.");
                }

                // Only entries that begin with "python.package." and end with ".whl" are kept.
                // Both tests are ordinal, so case must match exactly.
                var pythonPackages = modulesService.GetInvariantResourcePaths(s => s.StartsWithOrdinal("python.package.") && s.EndsWithOrdinal(".whl"));
                foreach (var t in pythonPackages)
                {
                    // Directories are accepted as well as files. A missing entry is logged and
                    // skipped rather than failing construction.
                    if (File.Exists(t) || Directory.Exists(t))
                    {
                        pythonPackagePaths.Add(t);
                        TraceLogger.Trace(log, $"Adding {t} to the PYTHONPATH to use for local invocations.");
                    }
                    else
                    {
                        log.Warn($"{t} specified to be added to PYTHONPATH, but the file does not exist!");
                    }
                }
            }
        }

        public DataFunctionNameHandling NameHandling
        {
            get { return DataFunctionNameHandling.None; }
        }

        public bool IsCustom
        {
            get { return false;  }
        }

        public IEnumerable<PromptRequest> ExecuteFunction(DataFunctionInvocation invocation)
        {
            // Because this method is an iterator, the counter increment and client creation run
            // only when the caller starts enumerating. Exceptions from
            // CreatePythonDataFunctionClient surface on the first MoveNext, not at the call.
            CorePerformanceCounters.Data.IncrementDataFunctionExecutionCount();
            // The import context is passed in as the service provider that the client selection
            // queries.
            IFunctionClientWrapper dataFunctionClient = CreatePythonDataFunctionClient(invocation.ImportContext,
                invocation.DataFunctionDefinition, invocation.AdditionalSettings);
            

            foreach (var pr in dataFunctionClient.RunFunction(invocation))
                yield return pr;
        }

        /// <summary>
        /// Order of choice: local client for a trusted script on a non-web client with an
        /// interpreter, then the remote service when online, otherwise an exception whose user
        /// message explains the reason.
        /// </summary>
        private IFunctionClientWrapper CreatePythonDataFunctionClient(IServiceProvider serviceProvider,
                DataFunctionDefinition dfd, ImmutableDictionary<string, string> settings)
        {
            // Trust is computed once and decides between a runnable client and
            // NotTrustedFunctionClientWrapper on every local path.
            bool isTrusted = dfd.IsApprovedOrTrusted();
            var dataFunctionSettings = serviceProvider.GetService<DataFunctionSettings>();

            // forceLocalExecution is only consulted when local execution was chosen but cannot
            // happen here.
            bool shouldUseLocalEngine = DataFunctionConstants.DetermineUseLocalEngine(true, dfd, settings, out bool forceLocalExecution);

            if (shouldUseLocalEngine)
            {
                // Availability is judged only by a non-empty filename, so a configured custom path
                // counts even if no file exists there.
                bool hasDefaultOrCustomPythonDistro = !string.IsNullOrEmpty(GetLocalPythonInterpreterFilename(serviceProvider));

                if ((ProductConstants.ClientType != ClientType.Web) && hasDefaultOrCustomPythonDistro)
                {
                    // Untrusted scripts get a wrapper instead of running locally.
                    return isTrusted ? new LocalPythonFunctionClient(this) : new NotTrustedFunctionClientWrapper(dfd);
                }
                else if (forceLocalExecution)
                {
                    // An untrusted forced-local script gets the wrapper before any interpreter
                    // error is raised. If local was chosen but not forced, control falls through
                    // to the remote service instead.
                    if (!isTrusted) return new NotTrustedFunctionClientWrapper(dfd);

                    var exception = new DataFunctionExecutorException("Script is set to Force Local execution.");
                    // The first branch covers the web client; the second and third only apply
                    // on a non-web client without an interpreter.
                    if (ProductConstants.ClientType == ClientType.Web)
                    {
                        exception.SetUserMessage(Properties.Resources.DataFunctionExecutionError_ScriptToRunLocallyButThatIsOnlyPossibleForDesktop);
                    }
                    else if (dataFunctionSettings.UseDefaultPythonEngine && !dataFunctionSettings.AllowLocalDefaultPythonIfAvailable)
                    {
                        exception.SetUserMessage(Properties.Resources.DataFunctionExecutionError_ScriptToRunLocallyButLocalExecutionIsDisallowed);
                    }
                    else
                    {
                        exception.SetUserMessage(Properties.Resources.DataFunctionExecutionError_ScriptToRunLocallyButNoInterpreterFound);
                    }
                    throw exception;
                }
            }

            // Remote fallback: a missing connectivity service, offline state or a server lacking
            // the Python capability all lead to the exception below.
            var connectivityService = serviceProvider.GetService<ConnectivityService>();
            if ((connectivityService != null) && connectivityService.IsOnline)
            {
                var server = connectivityService.Server;
                if (PythonServiceClient.IsAvailable(server))
                {
                    // Only the RLE choice for data comes from the data function settings; other
                    // upload options are read inside the client.
                    return new PythonServiceClient(dataFunctionSettings.PythonUseRleSbdf);
                }
            }

            var exception1 = new DataFunctionExecutorException("Remote Python service not available.");

            // This message is used only when a default local interpreter was allowed and tried on
            // a non-web client, so both options have really failed.
            if(shouldUseLocalEngine && dataFunctionSettings.UseDefaultPythonEngine && dataFunctionSettings.AllowLocalDefaultPythonIfAvailable && ProductConstants.ClientType != ClientType.Web)
            {
                exception1.SetUserMessage(Properties.Resources.DataFunctionExecutionError_NeitherLocalNorRemotePythonServiceAvailable);
            }
            else
            {
                exception1.SetUserMessage(Properties.Resources.DataFunctionExecutionError_RemotePythonServiceNotAvailable);
            }

            throw exception1;
        }

        public IEnumerable<PromptRequest> GetPromptRequests(ImportContext importContext, DataFunctionDefinition functionDefinition)
        {
            // No additional settings are passed, so DetermineUseLocalEngine sees null settings.
            // Selection can throw the same exceptions as for execution, lazily on enumeration.
            var dataFunctionClient = CreatePythonDataFunctionClient(importContext, functionDefinition, null);
            foreach (var pr in dataFunctionClient.PromptForCredentials())
                yield return pr;
        }

        public bool IsEnabled(IServiceProvider serviceProvider)
        {
            // Python functions are reported as enabled regardless of the provider.
            return true;
        }

        internal IList<string> PythonWheelPackages
        {
            // Returns the field itself, so callers see the list built by the constructor.
            get { return pythonPackagePaths; }
        }

        internal string GetLocalPythonInterpreterFilename(IServiceProvider serviceProvider)
        {
            // Example: with UseDefaultPythonEngine true and AllowLocalDefaultPythonIfAvailable
            // false, this returns null, and CreatePythonDataFunctionClient treats local execution
            // as unavailable.
            DataFunctionSettings settings = serviceProvider.GetService<DataFunctionSettings>();
            if (settings.UseDefaultPythonEngine)
            {
                return settings.AllowLocalDefaultPythonIfAvailable ? defaultPythonInterpreterFilename : null;
            }

            // With the default engine off, the custom filename is returned unchecked; null or
            // empty means no local interpreter.
            return settings.CustomPythonFilename;
        }
    }
}
