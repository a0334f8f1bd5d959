/*
 * Holds consent decisions in one in-memory set that ignores the analysis id, so every id sees and
 * changes the same decisions. Nothing persists, and every call returns true.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.Consent
{
    internal class ConsentInMemoryStorage : IConsentStorage
    {
        private readonly HashSet<ConsentDecision> consents = new HashSet<ConsentDecision>();

        public bool FetchConsents(string analysisId, out IEnumerable<ConsentDecision> consentDecisions)
        {
            // Returns the live set itself, so later pushes and revokes show through an earlier
            // result.
            consentDecisions = consents;
            return true;
        }

        public bool PushConsent(string analysisId, ConsentDecision consentDecision)
        {
            consents.Add(consentDecision);
            return true;
        }

        public bool PushConsents(string analysisId, IEnumerable<ConsentDecision> consentDecisions)
        {
            consents.UnionWith(consentDecisions);
            return true;
        }

        public bool PushRevokeAllConsents(string analysisId)
        {
            consents.Clear();
            return true;
        }

        public bool PushRevokeConsent(string analysisId, ConsentDecision consentDecision)
        {
            consents.Remove(consentDecision);
            return true;
        }
    }
}
