/*
 * Stores and revokes consent decisions keyed by analysis id; every call reports its outcome as a
 * bool rather than throwing through this contract.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.Consent
{
    internal interface IConsentStorage
    {
        /// <summary>
        /// The out sequence must be assigned before any normal return, so callers receive a value
        /// even when the method returns false.
        /// </summary>
        bool FetchConsents(string analysisId, out IEnumerable<ConsentDecision> consentDecisions);

        bool PushConsent(string analysisId, ConsentDecision consentDecision);

        bool PushConsents(string analysisId, IEnumerable<ConsentDecision> consentDecisions);

        bool PushRevokeAllConsents(string analysisId);

        bool PushRevokeConsent(string analysisId, ConsentDecision consentDecision);
    }
}
