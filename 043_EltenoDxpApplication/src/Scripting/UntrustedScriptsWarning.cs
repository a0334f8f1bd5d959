/*
 * Notification carrying the untrusted script identities and signed entities passed to its
 * constructor, stored as the same array references without copying or null checks. Its title,
 * summary and details are fixed resource strings that do not depend on the arrays' contents, so
 * any per-item listing must come from UntrustedScripts and UntrustedEntities.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Scripting
{
    internal sealed class UntrustedScriptsWarning : INotificationMessage
    {
        public UntrustedScriptsWarning(
            IApprovedScriptTrustIdentity[] untrustedScripts,
            ISignedEntity[] untrustedEntities)
        {
            this.UntrustedScripts = untrustedScripts;
            this.UntrustedEntities = untrustedEntities;
        }

        public string Details
        {
            get { return Resources.UntrustedScriptsNotificationWarningDetails; }
        }

        public string Summary
        {
            get { return Resources.UntrustedScriptsNotificationWarningSummary; }
        }

        public string Title
        {
            get { return Resources.UntrustedScriptsTitle; }
        }

        public IApprovedScriptTrustIdentity[] UntrustedScripts { get; }

        public ISignedEntity[] UntrustedEntities { get; }
    }
}
