/*
 * Holds the outcome of a script run as four strings plus a cancellation flag, all fixed at
 * construction and exposed read-only. The parameterless constructor builds a canceled result with
 * every string empty. The four-argument constructor stores the strings it is given and leaves the
 * flag false. The Has properties treat null and empty alike, so a result built with a null error
 * still counts as error-free.
 */
using System;

namespace TIBCO.DALDATRO
{
    public class DALDATROScriptResult
    {
        private string m_output;
        private string m_warnings;
        private string m_error;
        private string m_traceback;
        private bool m_canceled;

        internal DALDATROScriptResult()
        {
            this.m_output = "";
            this.m_warnings = "";
            this.m_error = "";
            this.m_traceback = "";
            this.m_canceled = true;
        }

        /// <summary>
        /// m_canceled is not assigned here, so it keeps its default of false.
        /// </summary>
        internal DALDATROScriptResult(string output, string warnings, string error, string traceback)
        {
            this.m_output = output;
            this.m_warnings = warnings;
            this.m_error = error;
            this.m_traceback = traceback;
        }

        public bool IsSuccessful
        {
            get
            {
                // Both conditions must hold. For example, a canceled result with an empty error is
                // unsuccessful, and so is an uncanceled one whose error is "x".
                return !m_canceled && String.IsNullOrEmpty(m_error);
            }
        }

        public bool WasCanceled
        {
            get
            {
                return m_canceled;
            }
        }

        public bool HasOutput
        {
            get
            {
                return !String.IsNullOrEmpty(m_output);
            }
        }

        public string Output
        {
            get
            {
                return m_output;
            }
        }

        public bool HasWarnings
        {
            get
            {
                return !String.IsNullOrEmpty(m_warnings);
            }
        }

        public string Warnings
        {
            get
            {
                return m_warnings;
            }
        }

        public bool HasError
        {
            get
            {
                return !String.IsNullOrEmpty(m_error);
            }
        }

        public string Error
        {
            get
            {
                return m_error;
            }
        }

        public bool HasTraceback
        {
            get
            {
                return !String.IsNullOrEmpty(m_traceback);
            }
        }

        public string Traceback
        {
            get
            {
                return m_traceback;
            }
        }
    }
}
