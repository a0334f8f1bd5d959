/*
 * Loads the root certificates used for mod trust once per instance and shares the result between
 * threads. The first GetRootCertificates call fetches both lists from the server service and
 * stores them in the offline cache. It reads the offline cache instead when there is no server
 * service or the server throws UserTrustException. Concurrent callers block on the instance
 * monitor until that result is published. CreateDictionary turns the two lists into a
 * certificate-to-origin map and is also used by the offline cache to tag entries with their
 * server.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading;
using Elteno.Dxp.Framework.ApplicationModel;
using static Elteno.Dxp.Framework.ScriptTrust.UserTrustService;

namespace Elteno.Dxp.Framework.ModTrust
{
    internal sealed class ModsTrustRootCertificateCache
    {
        /// <summary>
        /// Null until the first fetch publishes a map; it is assigned only once, so afterwards it
        /// never changes and is never null again.
        /// </summary>
        private ImmutableDictionary<ModsTrustServerRootCertificate, ModsTrustRootCertificateOrigin> rootCertificates;
        /// <summary>
        /// Set under the lock by the first caller, so exactly one thread performs the fetch.
        /// </summary>
        private bool fetchStarted;
        /// <summary>
        /// Either service may be null; GetRootCertificates checks both before use.
        /// </summary>
        private readonly ModsTrustServerRootCertificatesServiceBase serverService;
        private readonly ModsTrustRootCertificatesOfflineCache offlineCache;

        public ModsTrustRootCertificateCache(ModsTrustServerRootCertificatesServiceBase serverService, ModsTrustRootCertificatesOfflineCache offlineCache)
        {
            rootCertificates = null;
            fetchStarted = false;
            this.serverService = serverService;
            this.offlineCache = offlineCache;
        }

        /// <summary>
        /// Creates <see cref="ModsTrustRootCertificateCache"/> with the appropriate underlaying
        /// MODs root certificates service given the <paramref name="clientType"/> and
        /// <paramref name="connectivityService"/>.
        /// </summary>
        public static ModsTrustRootCertificateCache Create(Internal.Utilities.ClientType clientType, ConnectivityService connectivityService)
        {
            var serverService = ModsTrustServerRootCertificatesService.Create(connectivityService);
            var offlineCache = ModsTrustRootCertificatesOfflineCache.Create(clientType, connectivityService);
            return new ModsTrustRootCertificateCache(serverService, offlineCache);
        }

        /// <summary>
        /// Certificates in both lists end up flagged as not additional, because the certificate
        /// authority list is written second and the indexer overwrites. Example: all-trusted {A, B}
        /// and authority {A} give A not additional and B additional. A certificate repeated within
        /// a list does not throw; the last write wins.
        /// </summary>
        public static ImmutableDictionary<ModsTrustServerRootCertificate, ModsTrustRootCertificateOrigin> CreateDictionary(
            List<ModsTrustServerRootCertificate> certificateAuthorityRootCertificates,
            List<ModsTrustServerRootCertificate> allTrustedRootCertificates,
            ModsTrustServerOrigin origin)
        {
            ImmutableDictionary<ModsTrustServerRootCertificate, ModsTrustRootCertificateOrigin>
                .Builder rootCertificateBuilder =
                ImmutableDictionary
                    .CreateBuilder<ModsTrustServerRootCertificate, ModsTrustRootCertificateOrigin>();

            foreach (ModsTrustServerRootCertificate rootCertificate in allTrustedRootCertificates)
            {
                rootCertificateBuilder[rootCertificate] =
                    new ModsTrustRootCertificateOrigin(origin, isAdditionalRootCertificate: true);
            }

            foreach (ModsTrustServerRootCertificate rootCertificate in certificateAuthorityRootCertificates)
            {
                rootCertificateBuilder[rootCertificate] =
                    new ModsTrustRootCertificateOrigin(origin, isAdditionalRootCertificate: false);
            }

            return rootCertificateBuilder.ToImmutable();
        }

        /// <summary>
        /// Returns a map of MODs root certificates to their origins. Callers must be able to
        /// handle concurrent invocations as well as decreased performance, since the first
        /// invokation will block until the cached value has been created. Calls may throw
        /// exceptions. Clients are expected to invoke <see cref="GetRootCertificates"/> from
        /// a background thread to allow low-latency updates of the UI based on the obtained values.
        /// </summary>
        public IDictionary<ModsTrustServerRootCertificate, ModsTrustRootCertificateOrigin> GetRootCertificates()
        {
            // Locks on the instance itself; Monitor.Wait below needs this same lock held and
            // releases it while waiting.
            lock (this)
            {
                if (fetchStarted)
                {
                    // Loops because a wake-up from Wait alone does not prove the map has been
                    // published.
                    while (rootCertificates == null)
                    {
                        Monitor.Wait(this);
                    }

                    return rootCertificates;
                }

                fetchStarted = true;
            }

            // Only the first caller reaches this point, and it fetches outside the lock; every
            // other caller waits in the loop above.
            ImmutableDictionary<ModsTrustServerRootCertificate, ModsTrustRootCertificateOrigin> rootCertificateMap = null;
            try
            {
                if (serverService != null)
                {
                    var serverCertificateAuthorityRootCertificates =
                        serverService.GetCertificateAuthorityRootCertificates();

                    var serverAllTrustedRootCertificates = serverService.GetAllTrustedRootCertificates();

                    // A null origin marks these entries as fetched directly from the server, so
                    // GetName returns the plain store name for them.
                    rootCertificateMap = CreateDictionary(
                        serverCertificateAuthorityRootCertificates, 
                        serverAllTrustedRootCertificates, 
                        origin: null);

                    // Refreshes the stored copy so later fallbacks see the latest lists; skipped
                    // when there is no offline cache.
                    offlineCache?.Update(
                        serverCertificateAuthorityRootCertificates,
                        serverAllTrustedRootCertificates);
                }
                else if (offlineCache != null)
                {
                    rootCertificateMap = offlineCache.GetRootCertificates();
                }
            }
            catch (UserTrustException)
            {
                // Only this exception type falls back to the offline copy; other exceptions
                // propagate to this caller, though the finally block still publishes a map.
                rootCertificateMap = offlineCache?.GetRootCertificates();
            }
            finally
            {
                // Waiters loop until rootCertificates is non-null, so publishing null would block
                // them forever. After any failure this instance therefore returns an empty map to
                // every later call.
                if (rootCertificateMap == null)
                {
                    rootCertificateMap = ImmutableDictionary<ModsTrustServerRootCertificate, ModsTrustRootCertificateOrigin>.Empty;
                }

                lock (this)
                {
                    rootCertificates = rootCertificateMap;
                    // Wakes all waiting callers so they return the published map.
                    Monitor.PulseAll(this);
                }
            }

            return rootCertificateMap;
        }
    }
}
