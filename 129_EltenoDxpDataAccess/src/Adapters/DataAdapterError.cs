using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using log4net;
using log4net.Core;

namespace Elteno.Dxp.Data.Access.Adapters
{
    [DataAccessApi]
    public abstract class DataAdapterError
    {
        protected DataAdapterError()
        {
            
        }

        /// <summary>
        /// Gets the log message for this error.
        /// </summary>
        public string GetLogMessage()
        {
            return GetDetailedError();
        }

        /// <summary>
        /// Gets the user message (could be a short overview description)
        /// that is always available when the error instance was constructed.
        /// </summary>
        public string GetShortDisplayMessage()
        {
            return GetShortDisplayMessageCore();
        }

        /// <summary>
        /// Gets the Hint for the error. Return null if no Hint is available.
        /// </summary>
        public string GetHint()
        {
            return GetHintCore();
        }

        /// <summary>
        /// Gets the HelpTopicId of the error. 
        /// </summary>
        /// <returns>A help topic id that can be used to find the helparticle in the Elteno Library system.</returns>
        internal string GetHelpTopicId()
        {
            return GetHelpTopicIdCore();
        }

        /// <summary>
        /// Add error details to an error in a localized text format.
        /// </summary>
        public string GetErrorDetails()
        {
            // Details are collected first, then context, so context entries are listed after the
            // error's own details.
            var errorDetails = new List<LocalizedKeyValuePair>();
            AddErrorDetails(errorDetails);
            AddErrorContext(errorDetails);
            var lines = new List<string>();
            foreach (var kvp in errorDetails)
            {
                // A blank line separates entries, but none precedes the first.
                if (lines.Count > 0)
                    lines.Add(string.Empty);
                
                // Entries with a blank key show only the value, with no label line.
                if (!string.IsNullOrWhiteSpace(kvp.Key))
                    lines.Add(kvp.Key + Resources.ColonWithoutSpaceStringForDisplay);

                lines.Add(kvp.Value);
            }
            // Empty details give an empty string, so GetDetailedError then ends with a trailing
            // newline.
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// Gets error message and details.
        /// </summary>
        public string GetDetailedError()
        {
            var message = GetShortDisplayMessage();
            return message + Environment.NewLine + GetErrorDetails();
        }

        internal void Log(ILog log, string message)
        {
            Log(log, GetSuitableLogLevel(), message);
        }

        internal void Log(ILog log, Level level, string message)
        {
            // Level check first avoids building the detailed message when that level is disabled.
            if (log.Logger.IsEnabledFor(level))
                log.Logger.Log(null, level,  message + Environment.NewLine + GetLogMessage(), null);
        }


        internal void AddErrorDetails(IList<LocalizedKeyValuePair> errorDetails)
        {
            AddErrorDetailsCore(errorDetails);
        }

        internal void AddErrorContext(IList<LocalizedKeyValuePair> errorContext)
        {
            AddErrorContextCore(errorContext);
        }

        /// <summary>
        /// Gets the SuitableLogLevel of the error.
        /// </summary>
        [Protected]
        internal virtual Level GetSuitableLogLevel()
        {
            // Default level is Warn; subclasses may raise or lower it.
            return Level.Warn;
        }

        internal virtual bool IsIrrevocable()
        {
            return false;
        }

        protected abstract string GetShortDisplayMessageCore();

        protected virtual string GetHelpTopicIdCore()
        {
            return null;
        }

        protected abstract void AddErrorDetailsCore(IList<LocalizedKeyValuePair> errorDetails);

        protected abstract void AddErrorContextCore(IList<LocalizedKeyValuePair> errorContext);

        internal bool HasImportantDetails()
        {
            return HasImportantDetailsCore();
        }

        protected virtual bool HasImportantDetailsCore()
        {
            return true;
        }

        protected virtual string GetHintCore()
        {
            return null;
        }
    }
}
