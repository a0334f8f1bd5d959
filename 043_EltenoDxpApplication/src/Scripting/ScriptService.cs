/*
 * Keeps one script engine per language and routes script execution to the engine for the script's
 * language. Execute checks, in order, that an engine exists, that the current application thread
 * is not stale, and that the script is approved by the current user or trusted in the library. An
 * untrusted script yields a warning notification instead of running. During a run a performance
 * counter tracks running scripts and data view evaluation on the application thread is suppressed.
 * Engine failures are logged and rethrown as ScriptExecutionException with a user message. A
 * debugging path runs raw code without the trust step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using static Elteno.Dxp.Application.Extension.CustomLicense;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Scripting
{
    /// <summary>
    /// A service for scripts and script languages. Each available
    /// language registers it's execution engine in the service.
    /// </summary>
    internal sealed class ScriptService : ReadOnlyService
    {
        /// <summary>
        /// Filled only by Register, with one engine per ScriptLanguage; language equality decides
        /// what counts as a duplicate.
        /// </summary>
        private readonly Dictionary<ScriptLanguage, IScriptEngine> registeredScriptEngines;
        private readonly ScriptTrustService scriptTrustService;
        private readonly ClientType clientType;
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ScriptService));

        public ScriptService(ScriptTrustService scriptTrustService, ClientType clientType)
        {
            this.scriptTrustService = scriptTrustService;
            this.clientType = clientType;
            this.registeredScriptEngines = new Dictionary<ScriptLanguage, IScriptEngine>();
        }

        public static log4net.ILog Log => Logger;

        /// <summary>
        /// Lazy sequence: the three core assemblies come first, then each assembly referenced by
        /// the application assembly that loads from the global assembly cache. Assembly.Load runs
        /// during enumeration, so a reference that cannot be loaded throws to the enumerating
        /// caller.
        /// </summary>
        public static IEnumerable<Assembly> GetRuntimeAssemblies()
        {
            Assembly applicationAssembly = typeof(Document).Assembly;
            yield return typeof(DocumentNode).Assembly;
            yield return typeof(DataManager).Assembly;
            yield return applicationAssembly;
            foreach (AssemblyName reference in applicationAssembly.GetReferencedAssemblies())
            {
                Assembly assembly = Assembly.Load(reference);
                if (assembly.GlobalAssemblyCache)
                {
                    yield return assembly;
                }
            }
        }

        /// <summary>
        /// True if scripting development is allowed.
        /// </summary>
        public bool MayAuthorPython(LicenseManager licenseManager)
        {
            // Both conditions are needed: the license must enable script authoring, and at least
            // one of the two IronPython engines must be registered.
            return licenseManager.IsEnabled(Functions.AuthorScripts)
                && (this.CanExecute(ScriptLanguage.IronPython202) || this.CanExecute(ScriptLanguage.IronPython27));
        }

        /// <summary>
        /// Determine if the given script can be executed.
        /// A script may either be approved by the current user or trusted in the <see cref="InternalLibraryManager"/>.
        /// </summary>
        public bool IsApprovedOrTrusted(ScriptDefinition script, InternalLibraryManager internalLibraryManager)
        {
            // User approval is checked first and short-circuits; the library trust service is
            // consulted only for scripts the current user has not approved.
            var checkSumMatches = script.IsApprovedByCurrentUser(this.clientType);
            if (checkSumMatches)
            {
                //approved scripts are always allowed to execute.
                return true;
            }

            return this.scriptTrustService.IsTrusted(script.AsScript(), internalLibraryManager);
        }

        public bool IsTrustedInLibrary(ScriptDefinition script, InternalLibraryManager internalLibraryManager)
        {
            return this.scriptTrustService.IsTrusted(script.AsScript(), internalLibraryManager);
        }

        public bool IsApprovedByCurrentUser(ScriptDefinition script)
        {
            return script.IsApprovedByCurrentUser(this.clientType);
        }

        /// <summary>
        /// True if a script engine is registered for the given language.
        /// </summary>
        /// <param name="language">A script language.</param>
        /// <returns>True if possible to execute; false otherwise.</returns>
        public bool CanExecute(ScriptLanguage language)
        {
            return registeredScriptEngines.ContainsKey(language);
        }

        /// <summary>
        /// Executes the specified script
        /// </summary>
        /// <param name="scope">Dynamic objects for script runtime. May be null if no scope is required</param>
        public void Execute(ScriptDefinition script, Dictionary<string, object> scope, InternalLibraryManager internalLibraryManager, NotificationService notificationService)
        {
            // The engine is looked up before any trust check, so an unsupported language throws
            // NotSupported even for an untrusted script.
            if (!registeredScriptEngines.TryGetValue(script.Language, out var engine))
            {
                throw ExceptionHelper.NotSupported("The script language '{0}', is not supported.", script.Language.GetDisplayString());
            }

            AbortIfApplicationThreadIsStale();

            // An untrusted script does not throw: the caller sees a normal return, and the only
            // trace is the warning notification holding a ScriptTrustError.
            if (this.IsApprovedOrTrusted(script, internalLibraryManager) == false)
            {
                notificationService.AddNotification(NotificationType.Warning, new ScriptTrustError(script));
                return;
            }

            try
            {
                // Incremented inside the try so that the finally block pairs it with a decrement,
                // whether the engine succeeds or throws.
                CorePerformanceCounters.Application.IncrementScriptExecutions();

                if (Log.IsInfoEnabled)
                {
                    Log.InfoFormat(Localization.InvariantCulture, "Executing script '{0}' [Language='{1}']", script.Name, script.Language.GetDisplayString());
                }

                using (new DataViewEvaluationOnApplicationThreadSuppression())
                {
                    engine.Execute(script, scope);
                }

                if (Log.IsInfoEnabled)
                {
                    Log.InfoFormat(Localization.InvariantCulture, "Execution of script '{0}' completed.", script.Name);
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error(Localization.FormatInvariant("Could not execute script '" + script.Name + "'."), ex);
                }

                // The original exception is kept as the inner exception, and the user message
                // joins the formatted resource text for the script name and the original message
                // with ": ".
                var exception = new ScriptExecutionException(script.Name, ex);

                throw ExceptionHelper.SetUserMessage(exception, Localization.FormatInvariant(Resources.ScriptExecutionExceptionMessage, script.Name) + ": " + ex.Message, true);
            }
            finally
            {
                CorePerformanceCounters.Application.DecrementScriptExecutions();
            }
        }

        /// <summary>
        /// Registers and takes ownership over the specified scriptEngine (The provided scriptEngine may not be null).
        /// </summary>
        /// <param name="scriptEngine">The scriptEngine to register (The provided scriptEngine may not be null).</param>
        public void Register(IScriptEngine scriptEngine)
        {
            // The base class decides whether registration is still permitted, and this check runs
            // before the engine is asked for its language.
            this.ValidateModificationAllowed();

            ScriptLanguage lang = scriptEngine.GetLanguage();
            // A second engine for the same language throws ArgumentException and leaves the first
            // registration in place.
            if (this.registeredScriptEngines.ContainsKey(lang))
            {
                throw new ArgumentException("Script language " + lang.Language + " ('" + lang.GetDisplayString() + "') has already been registered.");
            }
            this.registeredScriptEngines.Add(lang, scriptEngine);
        }

        internal IntendedClient GetIntendedClient(ScriptLanguage scriptLanguage, ModulesService modulesService)
        {
            // Returns null both when no engine is registered for the language and when the modules
            // service has no module for the engine's assembly.
            if (this.registeredScriptEngines.TryGetValue(scriptLanguage, out var engine) == false)
            {
                return null;
            }

            Assembly assembly = engine.GetType().Assembly;
            ClientModule module = modulesService.GetModule(assembly);
            if (module == null)
            {
                return null;
            }

            return module.IntendedClient;
        }

        internal bool ExecuteForDebugging(string scriptCode, ScriptLanguage scriptLanguage, Dictionary<string, object> scope, Stream outputStream)
        {
            // Uses the same engine lookup and stale-thread check as Execute, but has no approval
            // or trust step and does not log or wrap exceptions; the engine's result is returned
            // after the counter is decremented.
            if (!registeredScriptEngines.TryGetValue(scriptLanguage, out var engine))
            {
                throw ExceptionHelper.NotSupported("The script language '{0}', is not supported.", scriptLanguage.GetDisplayString());
            }

            AbortIfApplicationThreadIsStale();

            try
            {
                CorePerformanceCounters.Application.IncrementScriptExecutions();
                using (new DataViewEvaluationOnApplicationThreadSuppression())
                {
                    return engine.ExecuteForDebugging(scriptCode, scope, outputStream);
                }
            }
            finally
            {
                CorePerformanceCounters.Application.DecrementScriptExecutions();
            }
        }

        private static void AbortIfApplicationThreadIsStale()
        {
            // A null application thread means the caller is not on an application thread, and
            // execution goes ahead.
            var appThread = ApplicationThread.ApplicationThreadOfCurrentThread;
            if (appThread != null && appThread.IsStale)
            {
                if (Log.IsWarnEnabled)
                {
                    Log.WarnFormat(Localization.InvariantCulture, "Execution of script aborted due to ApplicationThread being stale. This can occur when the associated user session has been closed.");
                }

                // Callers see this as a plain InvalidOperation exception, because both execution
                // methods call this check before their try blocks.
                throw ExceptionHelper.InvalidOperation("ApplicationThread is stale. Aborting script execution.");
            }
        }
    }
}
