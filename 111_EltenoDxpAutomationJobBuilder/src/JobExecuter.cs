/*
 * Holds what the local and remote job runners share: a message-and-status record passed to
 * feedback callbacks, and lookup of the job builder preferences. The lookup returns null when no
 * preference manager is available or the preferences are not registered, so callers must handle a
 * missing preferences object.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Web.Worker.Automation;

namespace Elteno.Dxp.Automation.JobBuilder
{
    internal abstract class JobExecuter
    {
        internal class ExecutionFeedback
        {
            public ExecutionFeedback(string message, ExecutionStatusCode status)
            {
                Message = message;
                Status = status;
            }

            public string Message { get; private set; }

            public ExecutionStatusCode Status { get; private set; }
        }

        internal static JobBuilderPreferences GetPreferences(AnalysisApplication application)
        {
            // Resolves the manager from the application and defers to the manager overload below.
            return GetPreferences(application.GetService<PreferenceManager>());
        }

        internal static JobBuilderPreferences GetPreferences(PreferenceManager preferenceManager)
        {
            // GetService for PreferenceManage return a null object before the PreferenceManager is fully loaded.
            JobBuilderPreferences preferences = null;
            if (null != preferenceManager && preferenceManager.PreferenceExists<JobBuilderPreferences>())
            {
                preferences = preferenceManager.GetPreference<JobBuilderPreferences>();
            }

            return preferences;
        }
    }
}
