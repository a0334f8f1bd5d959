/*
 * Turns a failed data function run into a notification with a title, summary and details, and
 * keeps the definition, raw error text and restricted-mode flag for later inspection. Create picks
 * the wording by checking, in a fixed order, whether the definition is an inlined script, an
 * expression function, a script, or trusted (or has trust issues ignored), and finally falls back
 * to the untrusted case. Whether the error came from restricted execution is worked out from the
 * error text alone. CreateDataFunctionNotTrustedException wraps one of these messages into an
 * exception before anything runs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.DataFunctions.Executors
{
    /// <summary>
    /// This type is used to create an exception when a data function script execution fails.
    /// In particular it keeps track of the function definition used when creating the failing job.
    /// Some failures are caused from when priviledged scripts are run in the R server.
    /// </summary>
    [Serializable]
    class DataFunctionExecutionError : INotificationMessage
    {
        /// <summary>
        /// Used only by CreateDataFunctionNotTrustedException, for the info-level log line.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(DataFunctionExecutionError));

        // Default constructor required for deserialization.
        private DataFunctionExecutionError()
        {
        }

        /// <summary>
        /// Builds a message for a result with the wrong shape: isColumns picks the column-count or
        /// row-count resource text, formatted with the invocation's display name and the count,
        /// e.g. isColumns true and count 3 gives the column text naming 3.
        /// </summary>
        public static DataFunctionExecutionError UnexpectedDimensionality(DataFunctionInvocation invocation, string errorMessage, int count, bool isColumns)
        {
            // Title and message are the same text; ExecutedInDaldatroRexMode is always false here and
            // no summary is set.
            var instance = new DataFunctionExecutionError
            {
                DataFunctionDefinition = invocation.DataFunctionDefinition,
                ErrorMessage = errorMessage,
                ExecutedInDaldatroRexMode = false,
                Title = errorMessage,
                Details = Localization.Format(isColumns
                    ? Resources.DataFunctionExecutionError_UnexpectedColumnCount
                    : Resources.DataFunctionExecutionError_UnexpectedRowCount,
                    invocation.DisplayName,
                    count)
            };
            return instance;
        }

        /// <summary>
        /// Constructs a new DataFunctionExecutionError with information about the failure.
        /// </summary>
        public static DataFunctionExecutionError Create(DataFunctionInvocation invocation, string errorMessage, bool rexModeUsed, bool ignoreTrustIssues = false, bool executedByTsss = false)
        {
            var dataFunctionDefinition = invocation.DataFunctionDefinition;
            // ErrorMessage is set in the initializer before any branch reads
            // IsRestrictedExecutionError, and null becomes an empty string so the upper-casing in
            // that check always has a string to work on.
            var instance = new DataFunctionExecutionError
            {
                DataFunctionDefinition = dataFunctionDefinition,
                ErrorMessage = errorMessage ?? string.Empty,
                ExecutedInDaldatroRexMode = rexModeUsed,
            };

            // The branch order matters: a definition that is both inlined and a script only gets
            // the inlined wording, and trust is never checked for inlined scripts.
            if (dataFunctionDefinition.IsInlinedDaldatroScript)
            {
                string script = dataFunctionDefinition.Settings["script"];
                if (instance.IsRestrictedExecutionError)
                {
                    instance.Title = Resources.DataFunctionExecutionError_NotificationTitle_UntrustedScript;
                    instance.Summary = Resources.DataFunctionExecutionError_NotificationSummary_InlinedDaldatroScriptFailed.Printf(script);
                    // The restricted-mode explanation comes first, then a line break, then the raw
                    // server error text.
                    instance.Details = Resources.DataFunctionExecutionError_NotificationDetails_InlinedDaldatroScriptViolatesRexMode + Environment.NewLine + errorMessage;
                }
                else
                {
                    instance.Title = Resources.DALDATROEngineError;
                    instance.Summary = Resources.DataFunctionExecutionError_NotificationSummary_InlinedDaldatroScriptFailed.Printf(script);
                    instance.Details = errorMessage;
                }
            }
            else if (dataFunctionDefinition.IsExpressionFunction)
            {
                if (instance.IsRestrictedExecutionError)
                {
                    // A trusted function that still hit a restricted call is reported as an engine
                    // error, not a trust error, so IsTrustRelatedError stays false.
                    if (dataFunctionDefinition.IsApprovedOrTrusted())
                    {
                        instance.Title = Resources.DALDATROEngineError;
                        instance.Summary = Resources.DataFunctionExecutionError_NotificationSummary_ExpressionFunctionFailed.Printf(invocation.DisplayName);
                        instance.Details = Resources.DataFunctionExecutionError_NotificationDetails_ExpressionFunctionIsTrustedButExecutedInRexMode.Printf(invocation.DisplayName) + Environment.NewLine + errorMessage;
                    }
                    else
                    {
                        instance.Title = Resources.DataFunctionExecutionError_NotificationTitle_UntrustedScript;
                        instance.Summary = Resources.DataFunctionExecutionError_NotificationSummary_ExpressionFunctionFailed_NotTrusted.Printf(invocation.DisplayName);
                        instance.Details = Resources.DataFunctionExecutionError_NotificationDetails_ExpressionFunctionIsNotTrustedAndViolatesRexMode.Printf(invocation.DisplayName) + Environment.NewLine + errorMessage;
                        // Only the untrusted branches set this flag, which lets callers tell trust
                        // failures apart from ordinary engine failures.
                        instance.IsTrustRelatedError = true;
                    }
                }
                else
                {
                    instance.Title = Resources.DALDATROEngineError;
                    instance.Summary = Resources.DataFunctionExecutionError_NotificationSummary_ExpressionFunctionFailed.Printf(invocation.DisplayName);
                    instance.Details = errorMessage;
                }
            }
            else if (dataFunctionDefinition.IsDaldatroScript)
            {
                if (instance.IsRestrictedExecutionError)
                {
                    if (dataFunctionDefinition.IsApprovedOrTrusted())
                    {
                        instance.Title = Resources.DALDATROEngineError;
                        instance.Summary = Resources.DataFunctionExecutionError_NotificationSummary_DataFunctionFailed.Printf(invocation.DisplayName);
                        instance.Details = Resources.DataFunctionExecutionError_NotificationDetails_DataFunctionIsTrustedButExecutedInRexMode.Printf(invocation.DisplayName) + Environment.NewLine + errorMessage;
                    }
                    else
                    {
                        instance.Title = Resources.DataFunctionExecutionError_NotificationTitle_UntrustedDataFunction;
                        instance.Summary = Resources.DataFunctionExecutionError_NotificationSummary_DataFunctionFailed_NotTrusted.Printf(invocation.DisplayName);
                        instance.Details = Resources.DataFunctionExecutionError_NotificationDetails_DataFunctionIsNotTrustedAndViolatesRexMode.Printf(invocation.DisplayName) + Environment.NewLine + errorMessage;
                        instance.IsTrustRelatedError = true;
                    }
                }
                else
                {
                    instance.Title = Resources.DALDATROEngineError;
                    instance.Summary = Resources.DataFunctionExecutionError_NotificationSummary_DataFunctionFailed.Printf(invocation.DisplayName);
                    instance.Details = errorMessage;
                }
            }
            else if (dataFunctionDefinition.IsApprovedOrTrusted() || ignoreTrustIssues)
            {
                // executedByTsss picks the generic server error title; otherwise the title names
                // the definition's service type.
                instance.Title = executedByTsss ? Resources.SplusServerReturnedError : Resources.DataFunctionExecutionError_NotificationTitle_CustomExecutionEngineFailed.Printf(dataFunctionDefinition.ServiceType.DisplayName);
                instance.Summary = Resources.DataFunctionExecutionError_NotificationSummary_DataFunctionFailed.Printf(invocation.DisplayName);
                instance.Details = errorMessage;
            }
            else
            {
                // Fallback when the definition is not trusted and trust issues are not ignored.
                instance.Title = Resources.DataFunctionExecutionError_NotificationTitle_UntrustedDataFunction;
                instance.Summary = Resources.DataFunctionExecutionError_NotificationSummary_DataFunctionFailed_NotTrusted.Printf(invocation.DisplayName);
                instance.Details = Resources.DataFunctionExecutionError_NotificationDetails_DataFunctionIsNotTrusted.Printf(invocation.DisplayName) + Environment.NewLine + errorMessage;
                instance.IsTrustRelatedError = true;
            }

            return instance;
        }

        /// <summary>
        /// Create a DataFunctionExecutorException describing a data function that was
        /// prevented from being executed because it has not been trusted.
        /// </summary>
        public static DataFunctionExecutorException CreateDataFunctionNotTrustedException(DataFunctionInvocation invocation)
        {
            // Logged with the invariant culture but formatted for the user with
            // Localization.Format, so the log text and the exception text may differ in culture.
            string message = "The data function '{0}' is prevented from being executed because it has not been trusted.";
            if (Log.IsInfoEnabled)
                Log.InfoFormat(Localization.InvariantCulture, message, invocation.DisplayName);
            var doeException = new DataFunctionExecutorException(
                Localization.Format(message, invocation.DisplayName));
            // The empty error text means IsRestrictedExecutionError is false, so script and
            // expression definitions get their plain failure wording, and other definitions are
            // split by trust alone.
            var info = Create(invocation, string.Empty, false);
            doeException.SetContextualData(info);
            return doeException;
        }

        public string ExpressionFunctionName { get; private set; }

        /// <summary>
        /// Gets the definition of the function that was being used when the error occured.
        /// </summary>
        public DataFunctionDefinition DataFunctionDefinition { get; private set; }

        /// <summary>
        /// Was the function executed in Restricted Execution mode?
        /// </summary>
        public bool ExecutedInDaldatroRexMode { get; private set; }

        /// <summary>
        /// Text diagnostic information from the attempted function execution.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Matches without regard to case by upper-casing first and then comparing ordinally; for
        /// example "Error: restricted call to system()" gives true.
        /// </summary>
        public bool IsRestrictedExecutionError
        {
            get { return ErrorMessage.ToUpperInvariant().ContainsOrdinal("RESTRICTED CALL"); }
        }
        public bool IsTrustRelatedError { get; private set; }

        public void SetExpressionFunction(string expressionFunctionName)
        {
            // Only the first non-null name is kept; later calls are ignored once a name is set,
            // though a null argument leaves it open to be set again.
            if (ExpressionFunctionName == null)
            {
                ExpressionFunctionName = expressionFunctionName;
            }
        }

        #region INotificationMessage Members

        public string Title { get; private set; }

        public string Summary { get; private set; }

        public string Details { get; private set; }

        #endregion INotificationMessage Members
    }
}
