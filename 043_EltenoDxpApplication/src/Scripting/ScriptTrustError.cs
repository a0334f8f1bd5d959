/*
 * Notification that ScriptService.Execute posts as a warning when a script is neither approved by
 * the current user nor trusted in the library. Title is fixed resource text, while Summary and
 * Details format their resource templates with the script's language name and script name on every
 * read.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Scripting
{
    /// <summary>
    /// Generated when a script with an invalid ScriptTrustIdentifier tries to execute
    /// </summary>
    internal sealed class ScriptTrustError : INotificationMessage
    {
        public ScriptTrustError(ScriptDefinition scriptDefinition)
        {
            // Rejects a null definition at construction, so the formatting properties can read it
            // without checks.
            this.ScriptDefinition = Robustness.ValidateNotNull(scriptDefinition);
        }

        public ScriptDefinition ScriptDefinition { get; }

        public string Title
        {
            get { return Resources.ScriptTrustError_NotificationTitle; }
        }

        public string Summary
        {
            get { return Resources.ScriptTrustError_NotificationSummary.Printf(this.ScriptDefinition.Language.Language, this.ScriptDefinition.Name); }
        }

        public string Details
        {
            get { return Resources.ScriptTrustError_NotificationDetails.Printf(this.ScriptDefinition.Language.Language, this.ScriptDefinition.Name); }
        }
    }
}
