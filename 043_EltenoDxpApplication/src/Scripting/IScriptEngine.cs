using System.Collections.Generic;
using System.IO;

namespace Elteno.Dxp.Application.Scripting
{
    /// <summary>
    /// Lifecycle is Initialize once, then any number of Execute calls, then cleanup before file
    /// system resources are disposed.
    /// </summary>
    internal interface IScriptEngine
    {
        /// <summary>
        /// Return the current script language
        /// </summary>
        ScriptLanguage GetLanguage();

        /// <summary>
        /// Prepare any system/resources that are required for execution.
        /// This will later be followed by several consecutive calls to 'execute'
        /// and the before any file system resource is disposed a call to 'terminate'
        /// will be performed to clean up any open/loaded resources.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Execute a script with a filled scope.
        /// </summary>
        /// <param name="scope">
        /// shared scope that will be injected to the script
        /// </param>
        void Execute(ScriptDefinition script, Dictionary<string,object> scope);

        /// <summary>
        /// Execute stand-alone script for debugging. 
        /// </summary>
        /// <param name="outputStream">stream to capture script tool output</param>
        /// <returns>true if the script ran succesfully, otherwise false</returns>
        bool ExecuteForDebugging(string script, Dictionary<string,object> scope, Stream outputStream);
    }
}
