/*
 * Runs IronPython code for the host application in two ways. Execute builds a runtime and script
 * source once per ScriptDefinition and caches it, sending output to a log stream. It then runs the
 * cached source in a fresh scope seeded from the caller's dictionary. ExecuteForDebugging builds a
 * new runtime on every call, writes output and formatted errors to the caller's stream, and
 * returns success as a bool. Both paths load the same assemblies, extend the module search path,
 * run inside a DataManager script context and clear the scope afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Data;
using IronPython.Hosting;
using IronPython.Runtime;

namespace Elteno.Dxp.Application.IronPython27
{
    internal class IronPythonScriptEngine : IScriptEngine
    {
        private const string IronPythonFullName = "IronPython.Modules, Version=2.7.12.0, Culture=neutral, PublicKeyToken=7f709c5b713576e1";
        private static readonly ILog Log = LogManager.GetLogger(typeof(IronPythonScriptEngine));
        /// <summary>
        /// Maps each script definition to its prepared source, so ScriptDefinition equality decides
        /// when a cached source is reused; access is guarded by locking this dictionary.
        /// </summary>
        private readonly Dictionary<ScriptDefinition, ScriptSource> compiledScripts;
        /// <summary>
        /// Built once in the constructor and loaded into every runtime either path creates.
        /// </summary>
        private readonly Assembly[] runtimeAssemblies;
        
        public IronPythonScriptEngine()
        {
            var runtimeList = ScriptService.GetRuntimeAssemblies().ToList();
            // IronPython.Modules is loaded by its full name and added after the host's assemblies.
            runtimeList.Add(Assembly.Load(IronPythonFullName));
            runtimeAssemblies = runtimeList.ToArray();
            compiledScripts = new Dictionary<ScriptDefinition, ScriptSource>();
        }

        public ScriptLanguage GetLanguage()
        {
            return ScriptLanguage.IronPython27;
        }

        public void Initialize()
        {
            using (var stream = new MemoryStream())
            {
                // Sends a trivial statement through the whole debugging path; its output goes into
                // a memory stream that is then discarded.
                ExecuteForDebugging("a = 1+1", new Dictionary<string, object>(), stream);
            }
        }

        public void Execute(ScriptDefinition script, Dictionary<string, object> scope)
        {
            ScriptSource source;
            // Stays -1 unless this call added the cache entry, so the log line after the lock is
            // written once per new script.
            int numScripts = -1;

            // Runtime creation happens inside the lock, so concurrent calls for the same
            // definition build only one source.
            lock (compiledScripts)
            {
                if (!compiledScripts.TryGetValue(script, out source))
                {
                    ScriptRuntimeSetup setup = Python.CreateRuntimeSetup(new Dictionary<string, object>());
                    ScriptRuntime runtime = new ScriptRuntime(setup);
                    // Each cached script gets its own runtime, and its output is labelled with the
                    // script name.
                    var logStream = new ScriptLogStream(script.Name, Log);
                    // This StreamWriter is analogous to "TestOutputStream" in the IronPython Console Hosting sample... But having AutoFlush true is not good for performance...
                    var writer = new StreamWriter(logStream);
                    runtime.IO.SetOutput(logStream, writer);
                    runtime.IO.SetErrorOutput(logStream, writer);

                    foreach (var assembly in runtimeAssemblies)
                    {
                        runtime.LoadAssembly(assembly);
                    }

                    ScriptEngine engine = runtime.GetEngineByTypeName(typeof(PythonContext).AssemblyQualifiedName);

                    AddLibToSearchPath(engine);

                    // Statements mode parses the code as a sequence of statements; parsing is
                    // deferred until Execute, so syntax errors appear in the catch below.
                    source = engine.CreateScriptSourceFromString(script.ScriptCode, SourceCodeKind.Statements);
                    compiledScripts.Add(script, source);
                    numScripts = compiledScripts.Count;
                }
            }
            
            if (numScripts > 0)
            {
                Log.Info($"Added python script \"{script.Name}\", version {script.Language.DisplayVersion} to the CompiledScripts cache, script count = {numScripts}.");
            }

            // A new scope on each call keeps variables from one run out of the next run that
            // shares the cached source.
            ScriptScope env = source.Engine.CreateScope();
            foreach (var item in scope)
            {
                env.SetVariable(item.Key, item.Value);
            }

            try
            {
                using (DataManager.InitializeScriptContext(script.Name))
                {
                    source.Execute(env);
                }
            }
            catch (Exception ex)
            {
                // The error line is stored in the exception's Data, and the bare throw keeps the
                // original stack trace.
                if (ex is SyntaxErrorException syntaxError)
                {
                    ex.Data["SyntaxErrorLine"] = syntaxError.Line;
                }
                throw;
            }
            finally
            {
                // Removes every variable, including ones the script created, even when execution
                // failed, so the scope keeps no references to host objects.
                var names = env.GetVariableNames();
                foreach (var name in names)
                {
                    if (!env.RemoveVariable(name))
                    {
                        Log.DebugFormat(CultureInfo.InvariantCulture, "Not able to remove variable '{0}' after running script '{1}'", name, script.Name);
                    }
                }                
            }
        }

        /// <summary>
        /// Reports failure as false instead of throwing; details of the failure go to outputStream.
        /// </summary>
        public bool ExecuteForDebugging(string scriptCode, Dictionary<string, object> scope, Stream outputStream)
        {
            var runtime = new ScriptRuntime(Python.CreateRuntimeSetup(new Dictionary<string, object>()));
            foreach (var assembly in runtimeAssemblies)
            {
                runtime.LoadAssembly(assembly);
            }
            var writer = new StreamWriter(outputStream);
            runtime.IO.SetOutput(outputStream, writer);
            runtime.IO.SetErrorOutput(outputStream, writer);

            ScriptEngine engine = runtime.GetEngineByTypeName(typeof(PythonContext).AssemblyQualifiedName);

            AddLibToSearchPath(engine);

            ScriptScope env = engine.CreateScope();
            foreach (var item in scope)
            {
                env.SetVariable(item.Key, item.Value);
            }

            try
            {
                var source = engine.CreateScriptSourceFromString(scriptCode, SourceCodeKind.Statements);
                using (DataManager.InitializeScriptContext(string.Empty))
                {
                    source.Execute(env);
                }

                return true;
            }
            catch (Exception exception)
            {
                // Writes the Python-style error text first, then two blank lines, then the full
                // .NET exception.
                var eo = engine.GetService<ExceptionOperations>();
                writer.Write(eo.FormatException(exception));
                writer.WriteLine();
                writer.WriteLine();
                writer.Write(exception);
                return false;
            }
            finally
            {
                var names = env.GetVariableNames();
                foreach(var name in names)
                {
                    if(!env.RemoveVariable(name))
                    {
                        Log.DebugFormat(CultureInfo.InvariantCulture, "Not able to remove variable '{0}' after running script code", name);
                    }
                }
                // Flushing makes buffered text reach the caller's stream before the method
                // returns; the writer is not disposed, so the stream stays open.
                runtime.IO.OutputWriter.Flush();
                runtime.IO.OutputStream.Flush();
            }
        }

        static private void AddLibToSearchPath(ScriptEngine engine)
        {
            // The new entries are appended after the engine's default paths: Lib.zip first, then
            // its directory.
            var paths = engine.GetSearchPaths().ToList();
            var assemblyLocation = engine.GetType().Assembly.Location;
            var startupPath = Path.GetDirectoryName(assemblyLocation);

            // GetDirectoryName returns null for a root or null location; the search path is then
            // left unchanged.
            if (startupPath == null)
            {
                Log.ErrorFormat("Failed to add Lib.zip to the script engine search path. The directory of assembly location '{0}' is null", assemblyLocation);
                return;
            }
            var libPath = Path.Combine(startupPath, "Lib.zip");
            paths.Add(libPath);
            paths.Add(startupPath);
            engine.SetSearchPaths(paths);
        }
    }
}
