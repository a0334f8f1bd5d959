/*
 * Keeps a local set of consent decisions for one analysis, backed by a storage chosen by the
 * constructor: a REST service, memory or a per-user disk file. The set is filled from storage at
 * construction. Each change goes to storage first, and the local set is updated only when the push
 * succeeds, so a failed write leaves the local view unchanged. Queries read only the local set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.Consent
{
    internal class ConsentManager
    {
        internal ConsentManager(IConsentStorage storage, string analysisIdentifier)
        {
            this.storage = storage;
            this.analysisIdentifier = analysisIdentifier;
            // Loading here means Consents and HasConsent reflect storage as soon as the manager
            // exists.
            FetchConsentsFromStorage();
        }

        internal ConsentManager(Guid libraryId)
            : this(new ConsentRestApi(), libraryId.ToString())
        {
        }

        internal ConsentManager(string pathToAnalysis)
            : this(new ConsentInMemoryStorage(), pathToAnalysis)
        {
        }

        internal ConsentManager(string userIdentity, string pathToAnalysis)
            : this(new ConsentDiskStorage(userIdentity), pathToAnalysis)
        {
        }

        internal IEnumerable<ConsentDecision> Consents => consents;

        internal static bool ClearAndCopyConsents(ConsentManager from, ConsentManager to)
        {
            // The same instance already holds its own consents, so nothing is written.
            if (from == to)
            {
                Log.Debug($"Trying to overwrite consents using the same ConsentManager for analysis '{from.analysisIdentifier}'.");
                return true;
            }

            HashSet<ConsentDecision> fromSet = from.Consents.ToHashSet();
            HashSet<ConsentDecision> toSet = to.Consents.ToHashSet();

            // Equal counts plus the subset test mean the sets are equal, e.g. {A,B} and {B,A};
            // then no storage call is made.
            if (fromSet.Count == toSet.Count && fromSet.IsSubsetOf(toSet))
            {
                // Skip writing in the API if there is no diff
                return true;
            }

            // Replacement is a revoke-all followed by a give. If the give fails after a successful
            // revoke, the target is left with no consents.
            if (!to.RevokeAllConsents())
            {
                Log.Error($"Could not revoke all consents. Giving up on transfer from '{from.analysisIdentifier}' to '{to.analysisIdentifier}'.");
                return false;
            }

            if (!to.GiveConsents(fromSet))
            {
                Log.Error($"Failed to transfer consent decisions from '{from.analysisIdentifier}' to '{to.analysisIdentifier}'.");
                return false;
            }

            return true;
        }

        internal void FetchConsentsFromStorage()
        {
            if (storage.FetchConsents(analysisIdentifier, out IEnumerable<ConsentDecision> result))
            {
                // Adds to the decisions already held instead of replacing them; the set drops
                // duplicates.
                consents.AddRange(result);
            }
        }

        internal bool GiveConsent(ConsentDecision consentDecision)
        {
            // An already-held decision skips the storage call and counts as success.
            if (consents.Contains(consentDecision))
            {
                return true;
            }

            if (!storage.PushConsent(analysisIdentifier, consentDecision))
            {
                Log.Error($"Could not persist consent in analysis '{analysisIdentifier}' with id '{consentDecision}'.");
                return false;
            }

            consents.Add(consentDecision);

            return true;
        }

        internal bool GiveConsents(IEnumerable<ConsentDecision> consentDecisions)
        {
            List<ConsentDecision> newConsents = consentDecisions.ToList();

            // Storage is called only if at least one decision is new, and an empty input also
            // returns true without a call. When storage is called, the full list is pushed, not
            // just the new decisions.
            if (newConsents.All(cd => consents.Contains(cd)))
            {
                return true; // Skip the API call if all given consents already exists on client
            }

            if (!storage.PushConsents(analysisIdentifier, newConsents))
            {
                Log.Error($"Could not persist multiple consent decisions in analysis '{analysisIdentifier}'.");
                return false;
            }

            consents.UnionWith(newConsents);

            return true;
        }

        internal bool HasConsent(ConsentDecision consentDecision)
        {
            return consents.Contains(consentDecision);
        }

        internal bool RevokeAllConsents()
        {
            // Unlike the single revoke, this always calls storage, even when the local set is
            // empty.
            if (!storage.PushRevokeAllConsents(analysisIdentifier))
            {
                Log.Error($"Could not persist revocation of all consents in analysis '{analysisIdentifier}'.");
                return false;
            }

            consents.Clear();
            return true;
        }

        internal bool RevokeConsent(ConsentDecision consentDecision)
        {
            // A decision not held locally is treated as already revoked, without a storage call.
            if (!consents.Contains(consentDecision))
            {
                return true;
            }

            if (!storage.PushRevokeConsent(analysisIdentifier, consentDecision))
            {
                Log.Error($"Could not persist revoke of consent in analysis '{analysisIdentifier}' with id '{consentDecision}'.");
                return false;
            }

            consents.Remove(consentDecision);

            return true;
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(ConsentManager));

        private readonly string analysisIdentifier;
        private readonly IConsentStorage storage;

        private readonly HashSet<ConsentDecision> consents = new HashSet<ConsentDecision>();
    }
}
