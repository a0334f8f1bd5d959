/*
 * Exposes the engine manager's public surface as a thin template. Each property accessor and
 * public method only calls the matching abstract Core member, so all behaviour, validation and
 * error handling come from the derived class. Only a subclass in the same assembly can create an
 * instance, since the sole constructor is internal. Disposal follows the standard two-step
 * pattern, with an empty virtual hook where subclasses release their resources.
 */
using System;

namespace TIBCO.DALDATRO
{
    /// <summary>
    /// Manages access to the DALDATRO engine.
    /// </summary>
    public abstract partial class DALDATROManager : IDisposable
    {
        #region Internal constructor

        // The default constructor is not allowed for this class.
        internal DALDATROManager() { }

        #endregion

        #region Public properties

        public int MaxConcurrentEngineCount
        {
            get
            {
                return this.GetMaxConcurrentEngineCountCore();
            }

            set
            {
                SetMaxConcurrentEngineCountCore(value);
            }
        }

        public int MaxEngineCount
        {
            get
            {
                return this.GetMaxEngineCountCore();
            }

            set
            {
                SetMaxEngineCountCore(value);
            }
        }

        public string LibraryPath
        {
            get
            {
                return this.GetLibraryPathCore();
            }

            set
            {
                SetLibraryPathCore(value);
            }
        }

        /// <summary>
        /// Read-only, because no Set core hook exists for the home location.
        /// </summary>
        public string DALDATROHome
        {
            get
            {
                return this.GetDALDATROHomeCore();
            }
        }

        #endregion

        #region Public methods

        public DALDATROScriptResult ExecuteScript(DALDATROScript script)
        {
            return this.ExecuteScriptCore(script);
        }

        public void CancelScript(DALDATROScript script)
        {
            this.CancelScriptCore(script);
        }

        /// <summary>
        /// When callers omit packages, the empty string shown here is what reaches
        /// LaunchDebuggerCore.
        /// </summary>
        public System.Diagnostics.Process LaunchDebugger(string scriptFile, string packages = "")
        {
            return this.LaunchDebuggerCore(scriptFile, packages);
        }

        public System.Uri GetHelpUrl(string topic)
        {
            return this.GetHelpUrlCore(topic);
        }

        public string EvaluateSimpleExpression(string expression, bool print = true, string packages = "")
        {
            return this.EvaluateSimpleExpressionCore(expression, print, packages);
        }

        public string[] TabComplete(string text, string packages = "")
        {
            return this.TabCompleteCore(text, packages);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // The subclass cleanup runs first through the virtual overload.
            this.Dispose(true);
            // After cleanup has already run, this stops any finalizer from repeating it.
            GC.SuppressFinalize(this);
        }

        // This is not system-managed, but provided for the convenience of derived classes.
        protected virtual void Dispose(bool disposing) { }

        #endregion
    }
}
