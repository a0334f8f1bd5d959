using System;

namespace TIBCO.DALDATRO
{
    /// <summary>
    /// Represents a block of DALDATRO code and associated data to be passed to the DALDATRO 'engine'.
    /// </summary>
    public class DALDATROScript
    {
        private string m_scriptText;
        private string m_packages;
        private bool m_canceled;

        /// <summary>
        /// Null and empty inputs are both stored as empty strings, so ScriptText and Packages never
        /// return null.
        /// </summary>
        public DALDATROScript(string scriptText, string packages = "")
        {
            this.m_scriptText = String.IsNullOrEmpty(scriptText) ? "" : scriptText;
            this.m_packages = String.IsNullOrEmpty(packages) ? "" : packages;
        }

        public string ScriptText
        {
            get
            {
                return this.m_scriptText;
            }
        }

        public string Packages
        {
            get
            {
                return this.m_packages;
            }
        }

        public static string EscapeString(string text, string quote = "'")
        {
            // Escape the text with \ characters so that it can be placed in a string literal.
            text = text.Replace("\\", "\\\\");
            text = text.Replace("\n", "\\n");
            text = text.Replace("\t", "\\t");
            text = text.Replace("\b", "\\b");
            text = text.Replace("\r", "\\r");
            text = text.Replace("\a", "\\a");
            text = text.Replace("\f", "\\f");
            text = text.Replace("\v", "\\v");
            // The quote is escaped last for the same reason. For example, a'b becomes 'a\'b' with
            // the default quote.
            text = text.Replace(quote, "\\" + quote);
            return quote + text + quote;
        }

        /// <summary>
        /// Set only from inside the assembly, letting a cancel request be recorded on the script
        /// object.
        /// </summary>
        internal bool Canceled
        {
            get
            {
                return this.m_canceled;
            }
            set
            {
                this.m_canceled = value;
            }
        }
    }
}
