/*
 * Persists consent decisions in a JSON cache file, grouped first by user identity and then by
 * analysis id. Fetch reads the whole file; each change reads it, edits this user's decisions in
 * memory, then rereads the file and writes it back, so nothing is cached between calls. Every
 * operation returns true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Json;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Consent
{
    internal class ConsentDiskStorage : IConsentStorage
    {
        public ConsentDiskStorage(string userIdentity)
        {
            // The identity is the top-level key of this user's section in the file, so null or
            // empty is rejected.
            Robustness.ValidateNotNullOrEmpty(userIdentity);
            this.userIdentity = userIdentity;
        }
        
        public ConsentDiskStorage(string userIdentity, OfflineCacheFile cacheFile)
            : this(userIdentity)
        {
            // Replaces the default cache file set by the field initializer.
            this.cacheFile = cacheFile;
        }

        public bool FetchConsents(string analysisId, out IEnumerable<ConsentDecision> consents)
        {
            Dictionary<string, List<ConsentDecision>> diskConsents = ReadUserConsents();

            // An analysis with no stored decisions yields an empty sequence, not a failure.
            if (diskConsents.ContainsKey(analysisId))
            {
                consents = diskConsents[analysisId];
            }
            else
            {
                consents = Enumerable.Empty<ConsentDecision>();
            }

            return true;
        }

        public bool PushConsent(string analysisId, ConsentDecision consentId)
        {
            Dictionary<string, List<ConsentDecision>> diskConsents = ReadUserConsents();
            // Adds the decision only when the analysis has none yet or lacks an equal one, so
            // repeated pushes leave a single entry.
            if (!diskConsents.ContainsKey(analysisId))
            {
                diskConsents[analysisId] = new List<ConsentDecision> { consentId };
            }
            else if (!diskConsents[analysisId].Contains(consentId))
            {
                diskConsents[analysisId].Add(consentId);
            }

            WriteUserConsents(diskConsents);

            return true;
        }

        public bool PushConsents(string analysisId, IEnumerable<ConsentDecision> consentDecisions)
        {
            Dictionary<string, List<ConsentDecision>> diskConsents = ReadUserConsents();

            if (diskConsents.ContainsKey(analysisId))
            {
                foreach (ConsentDecision newConsent in consentDecisions)
                {
                    if (!diskConsents[analysisId].Contains(newConsent))
                    {
                        diskConsents[analysisId].Add(newConsent);
                    }
                }
            }
            else
            {
                // A new analysis takes the input as given, so duplicates inside it are kept.
                diskConsents[analysisId] = consentDecisions.ToList();
            }
            
            WriteUserConsents(diskConsents);

            return true;
        }

        public bool PushRevokeAllConsents(string analysisId)
        {
            Dictionary<string, List<ConsentDecision>> diskConsents = ReadUserConsents();
            if (diskConsents.ContainsKey(analysisId))
            {
                // The key stays with an empty list, which is written as an empty array; on the
                // next read it has no entries and so gets no key.
                diskConsents[analysisId].Clear();
            }

            WriteUserConsents(diskConsents);

            return true;
        }

        public bool PushRevokeConsent(string analysisId, ConsentDecision consentDecision)
        {
            Dictionary<string, List<ConsentDecision>> diskConsents = ReadUserConsents();
            if (diskConsents.ContainsKey(analysisId))
            {
                // Removes every decision equal to the given one, not just the first.
                diskConsents[analysisId].RemoveAll(c => EqualityComparer<ConsentDecision>.Default.Equals(c, consentDecision));
            }

            WriteUserConsents(diskConsents);

            return true;
        }

        private JsonBundle ReadCacheFile()
        {   
            // A missing file reads as an empty bundle, so the first write creates the file from
            // scratch.
            if (cacheFile.FileExists())
            {
                return cacheFile.ReadState(stream =>
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        return JsonBundle.Deserialize(reader);
                    }
                });
            }
            return new JsonBundle();
        }

        private Dictionary<string, List<ConsentDecision>> ReadUserConsents()
        {
            Dictionary<string, List<ConsentDecision>> diskConsents = new Dictionary<string, List<ConsentDecision>>();

            // Only this user's section is read, and other users' sections are ignored. Entries
            // that fail to parse are dropped, and an analysis gets a key only when at least one of
            // its entries parses.
            if (ReadCacheFile().TryGet(userIdentity, out JsonBundle cacheUserSection))
            {
                IEnumerable<string> analysisIds = cacheUserSection.GetKeys();
                foreach (string analysisId in analysisIds)
                {
                    IEnumerable<JsonBundle> analysisConsents = cacheUserSection.GetBundles(analysisId);
                    if (analysisConsents != null)
                    {
                        foreach (JsonBundle analysisConsent in analysisConsents)
                        {
                            if (ConsentDecision.TryFromBundle(analysisConsent, out ConsentDecision consent))
                            {
                                if (!diskConsents.ContainsKey(analysisId))
                                {
                                    diskConsents[analysisId] = new List<ConsentDecision>();
                                }

                                diskConsents[analysisId].Add(consent);
                            }
                        }
                    }
                }
            }

            return diskConsents;
        }

        private void WriteUserConsents(Dictionary<string, List<ConsentDecision>> consents)
        {
            // The file is read again so that other users' sections, and analysis ids absent from
            // the dictionary, stay as stored when the whole file is rewritten.
            JsonBundle cacheFileBundle = ReadCacheFile();
            JsonBundle userConsentBundle = cacheFileBundle.GetBundle(userIdentity) ?? new JsonBundle();

            foreach (string analysisId in consents.Keys)
            {
                // Each listed analysis is replaced by its full list, so removals and clears reach
                // the file.
                userConsentBundle[analysisId] = consents[analysisId].Select(cd => cd.ToBundle());
            }

            cacheFileBundle[userIdentity] = userConsentBundle;

            cacheFile.WriteState(cacheFileBundle, (state, stream) =>
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(state.ToJson());
                }
            });
        }

        private readonly string userIdentity;
        private readonly OfflineCacheFile cacheFile = new OfflineCacheFile("OfflineConsentCache.json", "OfflineConsentCache");
    }
}
