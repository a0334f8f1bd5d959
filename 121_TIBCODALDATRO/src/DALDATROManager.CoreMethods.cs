/*
 * Declares the abstract hooks that each concrete manager must supply. Every public property and
 * method of DALDATROManager forwards straight to one of these, so the derived class implements all
 * of the following: engine limits, library path and home lookup, script execution and
 * cancellation, debugger launch, help lookup, expression evaluation and tab completion.
 */
using System;

namespace TIBCO.DALDATRO
{
    public abstract partial class DALDATROManager : IDisposable
    {
        #region 'Partial' abstract methods

        protected abstract int GetMaxConcurrentEngineCountCore();

        protected abstract void SetMaxConcurrentEngineCountCore(int concurrentEngineCount);

        protected abstract int GetMaxEngineCountCore();

        protected abstract void SetMaxEngineCountCore(int concurrentEngineCount);

        protected abstract string GetLibraryPathCore();

        protected abstract void SetLibraryPathCore(string libraryPath);

        protected abstract string GetDALDATROHomeCore();

        protected abstract DALDATROScriptResult ExecuteScriptCore(DALDATROScript script);

        protected abstract void CancelScriptCore(DALDATROScript script);

        protected abstract System.Diagnostics.Process LaunchDebuggerCore(string scriptFile, string packages);

        protected abstract Uri GetHelpUrlCore(string topic);

        /// <summary>
        /// These defaults only apply when the method is called directly, because the public wrapper
        /// always passes all three arguments explicitly.
        /// </summary>
        protected abstract string EvaluateSimpleExpressionCore(string expression, bool print = true, string packages = "");

        protected abstract string[] TabCompleteCore(string text, string packages = "");

        #endregion
    }
}
