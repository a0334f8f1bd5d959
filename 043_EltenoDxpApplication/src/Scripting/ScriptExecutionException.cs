/*
 * An exception for a script that failed to run; its message names the script, and it may wrap the
 * underlying cause.
 */
using System;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Scripting
{
    [Serializable]
    [Internal.EltenoInternal]
    public class ScriptExecutionException : Exception
    {
        /// <summary>
        /// For a script named "Load", the message is "Could not execute script 'Load'.".
        /// </summary>
        public ScriptExecutionException(string scriptName, Exception innerException) : base("Could not execute script '" + scriptName + "'.", innerException)
        {

        }

        public ScriptExecutionException() : base("Could not execute script.")
        {
        }
        public ScriptExecutionException(string scriptName) : this(scriptName, null)
        {
        }
    }
}
