/*
 * Runs IronPython scripts for the host application through the DLR hosting API. The constructor
 * gathers the host's runtime assemblies plus IronPython.Modules, and every runtime created later
 * loads all of them. Execute builds a runtime and script source once per ScriptDefinition, caches
 * it under a lock, and routes the runtime's output to a log stream. Each run gets a fresh scope
 * filled from the caller's dictionary, runs inside a data-manager script context, and has its
 * scope emptied afterwards. ExecuteForDebugging builds a new runtime on every call, writes output
 * and formatted errors to the caller's stream, and returns whether the code ran. Initialize runs
 * one trivial statement through that debugging path.
 */
using Microsoft.Scripting.Hosting;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Elteno.Dxp.Application.IronPython20
{
    using log4net;

    internal class IronPythonScriptEngine : IScriptEngine
    {
        public IronPythonScriptEngine()
        {
            var assemblies = ScriptService.GetRuntimeAssemblies().ToList();
            // The assembly is loaded by its full strong name, so construction fails if that exact
            // assembly cannot be found.
            assemblies.Add(Assembly.Load("IronPython.Modules, Version=2.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"));
            runtimeAssemblies = assemblies.ToArray();
            compiledScripts = new Dictionary<ScriptDefinition, ScriptSource>();
        }

        public ScriptLanguage GetLanguage()
        {
            return ScriptLanguage.IronPython202;
        }

        public void Initialize()
        {
            using (MemoryStream outputStream = new MemoryStream())
            {
                // The output goes to a memory stream that is disposed at once, and the boolean
                // result is ignored, so a failing statement does not throw here.
                this.ExecuteForDebugging("a = 1+1", new Dictionary<string, object>(), outputStream);
            }
        }

        public void Execute(ScriptDefinition script, Dictionary<string, object> scope)
        {
            ScriptSource cachedScript;
            // countSaved stays -1 unless this call added the entry. The count is taken inside the
            // lock so the log line below can run outside it, and only on a cache miss.
            var countSaved = -1;

            // The lock covers both the lookup and the Add. Two threads missing on the same script
            // therefore cannot both add it, which would make Dictionary.Add throw on the duplicate
            // key.
            lock (compiledScripts)
            {
                if (!compiledScripts.TryGetValue(script, out cachedScript))
                {
                    // Each cached script owns its own runtime, reached later through
                    // cachedScript.Engine.
                    var runtime = new ScriptRuntime(IronPython.Hosting.Python.CreateRuntimeSetup(new Dictionary<string, object>()));
                    var log4NetStream = new ScriptLogStream(script.Name, Log);
                    var output = new StreamWriter(log4NetStream);
                    runtime.IO.SetOutput(log4NetStream, output);
                    runtime.IO.SetErrorOutput(log4NetStream, output);
                    foreach (var item in runtimeAssemblies)
                    {
                        runtime.LoadAssembly(item);
                    }

                    cachedScript = runtime
                        .GetEngineByTypeName(typeof(IronPython.Runtime.PythonContext).AssemblyQualifiedName)    // <= using .Net reflection to search for the right engine since the name of the dynamic linked library can change in the future.
                        .CreateScriptSourceFromString(script.ScriptCode, Microsoft.Scripting.SourceCodeKind.Statements);
                    // Entries are never removed in this class, so the cache grows by one for each
                    // distinct definition that is run.
                    compiledScripts.Add(script, cachedScript);

                    countSaved = compiledScripts.Count;
                }
            }

            if (countSaved > 0)
            {
                Log.Info($"Added python script \"{script.Name}\", version {script.Language.DisplayVersion} to the CompiledScripts cache, script count = {countSaved}.");
            }

            // Scripts share the cached source but never share variables, because each call gets a
            // new scope.
            var scriptScope = cachedScript.Engine.CreateScope();
            foreach (var item in scope)
            {
                scriptScope.SetVariable(item.Key, item.Value);
            }

            try
            {
                // The context is disposed when execution ends, including when it throws.
                using (DataManager.InitializeScriptContext(script.Name))
                {
                    cachedScript.Execute(scriptScope);
                }
            }
            catch (Exception exception)
            {
                var syntaxException = exception as Microsoft.Scripting.SyntaxErrorException;
                if (syntaxException != null)
                {
                    // The syntax error's line is copied into Exception.Data for callers, and
                    // `throw;` rethrows with the original stack.
                    exception.Data["SyntaxErrorLine"] = syntaxException.Line;
                }

                throw;
            }
            finally
            {
                // Emptying the scope drops its references to the host objects passed in. A
                // variable that cannot be removed is only logged.
                foreach (var symbol in scriptScope.GetVariableNames())
                {
                    if (!scriptScope.RemoveVariable(symbol))
                    {
                        Log.DebugFormat(System.Globalization.CultureInfo.InvariantCulture, "Not able to remove variable '{0}' after running script '{1}'", symbol, script.Name);
                    }
                }
            }
        }

        public bool ExecuteForDebugging(string scriptCode, Dictionary<string, object> scope, Stream outputStream)
        {
            // Unlike Execute, nothing is cached here, so every call pays for a new runtime and
            // engine.
            var runtime = new ScriptRuntime(IronPython.Hosting.Python.CreateRuntimeSetup(new Dictionary<string, object>()));

            foreach (var item in runtimeAssemblies)
            {
                runtime.LoadAssembly(item);
            }

            // The writer is never disposed, which leaves the caller's stream open; it is flushed
            // in the finally block.
            var output = new StreamWriter(outputStream);
            runtime.IO.SetOutput(outputStream, output);
            runtime.IO.SetErrorOutput(outputStream, output);

            var engine = runtime
                .GetEngineByTypeName(typeof(IronPython.Runtime.PythonContext).AssemblyQualifiedName);   // <= using .Net reflection to search for the right engine since the name of the dynamic linked library can change in the future.

            var scriptScope = engine.CreateScope();
            foreach (var item in scope)
            {
                scriptScope.SetVariable(item.Key, item.Value);
            }

            try
            {
                // The source is created inside the try block, so a bad script is reported to the
                // output stream and false is returned instead of an exception.
                var source = engine.CreateScriptSourceFromString(scriptCode, Microsoft.Scripting.SourceCodeKind.Statements);

                using (DataManager.InitializeScriptContext(string.Empty))
                {
                    source.Execute(scriptScope);
                }

                return true;
            }
            catch (Exception exception)
            {
                // The output receives the Python-style traceback first, then two line breaks, then
                // the full .NET exception text.
                var exceptionOperations = engine.GetService<ExceptionOperations>();
                output.Write(exceptionOperations.FormatException(exception));
                output.WriteLine();
                output.WriteLine();
                output.Write(exception.ToString());
                return false;
            }
            finally
            {
                foreach (var symbol in scriptScope.GetVariableNames())
                {
                    if (!scriptScope.RemoveVariable(symbol))
                    {
                        Log.DebugFormat(System.Globalization.CultureInfo.InvariantCulture, "Not able to remove variable '{0}' after running script code", symbol);
                    }
                }

                // Make sure that nothing remains in the output buffers before returning.
                runtime.IO.OutputWriter.Flush();
                runtime.IO.OutputStream.Flush();
            }
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(IronPythonScriptEngine));
        /// <summary>
        /// Shared by all threads calling Execute and guarded by locking on the dictionary itself.
        /// </summary>
        private readonly Dictionary<ScriptDefinition, ScriptSource> compiledScripts;

        private readonly Assembly[] runtimeAssemblies;

    }
}
