/*
 * Loads the map of root certificates to their origins once per instance and caches it. The first
 * caller marks the fetch as started, reads from the server service outside the lock, and refreshes
 * the offline cache. When there is no server service, or it throws UserTrustException, the offline
 * cache is used instead. If nothing was obtained, the result is an empty map. The result is
 * published under the lock and all waiting callers are woken, so concurrent callers block until
 * the single fetch finishes. After that, every call returns the same map without fetching again.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading;
using Elteno.Dxp.Framework.ApplicationModel;
using static Elteno.Dxp.Framework.ScriptTrust.UserTrustService;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.SignatureTrust;

using CertAndOrigin = ImmutableDictionary<ServerRootCertificate, RootCertificateOrigin>;

internal sealed class RootCertificateCache : IRootCertificateCache
{
    /// <summary>
    /// Both sources may be null; with neither, GetRootCertificates publishes an empty map.
    /// </summary>
    public RootCertificateCache(
        ServerRootCertificatesServiceBase? serverService,
        RootCertificatesOfflineCache? offlineCache)
    {
        this.rootCertificates = null;
        this.fetchStarted = false;

        this.serverService = serverService;
        this.offlineCache = offlineCache;
    }

    public static RootCertificateCache Create(
        ClientType clientType,
        ConnectivityService connectivityService)
    {
        ServerRootCertificatesService? serverService = ServerRootCertificatesService.Create(connectivityService);
        RootCertificatesOfflineCache? offlineCache = RootCertificatesOfflineCache.Create(clientType, connectivityService);
        return new RootCertificateCache(serverService, offlineCache);
    }

    /// <summary>
    /// All trusted certificates are added first as additional, then the certificate authority roots
    /// overwrite them as non-additional. A certificate in both lists therefore ends up with
    /// isAdditionalRootCertificate false. A null origin marks the certificates as coming from the
    /// current server.
    /// </summary>
    public static CertAndOrigin CreateDictionary(
        List<ServerRootCertificate> certificateAuthorityRootCertificates,
        List<ServerRootCertificate> allTrustedRootCertificates,
        RootCertificateServerOrigin? origin)
    {
        CertAndOrigin.Builder builder = ImmutableDictionary.CreateBuilder<ServerRootCertificate, RootCertificateOrigin>();

        foreach (ServerRootCertificate trustedRootCertificate in allTrustedRootCertificates)
        {
            builder[trustedRootCertificate] = new RootCertificateOrigin(origin, isAdditionalRootCertificate: true);
        }

        foreach (ServerRootCertificate caRootCertificate in certificateAuthorityRootCertificates)
        {
            builder[caRootCertificate] = new RootCertificateOrigin(origin, isAdditionalRootCertificate: false);
        }

        return builder.ToImmutable();
    }

    public IDictionary<ServerRootCertificate, RootCertificateOrigin> GetRootCertificates()
    {
        lock (this)
        {
            // The loop re-checks after each wake-up, because Monitor.Wait can return before a
            // result has been published.
            if (this.fetchStarted)
            {
                while (this.rootCertificates is null)
                    Monitor.Wait(this);

                return this.rootCertificates;
            }

            // Setting the flag inside the lock makes sure only the first caller performs the
            // fetch; later callers take the waiting branch.
            this.fetchStarted = true;
        }

        CertAndOrigin? result = null;
        try
        {
            if (this.serverService != null)
            {
                List<ServerRootCertificate> caRootCertificates = this.serverService.GetCertificateAuthorityRootCertificates();
                List<ServerRootCertificate> allRootCertificates = this.serverService.GetAllTrustedRootCertificates();
                // Server results get a null origin, which RootCertificateOrigin treats as
                // distributed by the current server.
                result = CreateDictionary(caRootCertificates, allRootCertificates, origin: null);
                // The offline cache is refreshed only after both server lists were read
                // successfully.
                this.offlineCache?.Update(caRootCertificates, allRootCertificates);
            }
            else if (this.offlineCache != null)
            {
                result = this.offlineCache.GetRootCertificates();
            }
        }
        catch (UserTrustException)
        {
            result = this.offlineCache?.GetRootCertificates();
        }
        finally
        {
            // Publishing the empty map even on failure keeps waiting threads from blocking
            // forever, and later calls get that empty map.
            result ??= CertAndOrigin.Empty;
            lock (this)
            {
                this.rootCertificates = result;
                // PulseAll wakes every thread blocked in Monitor.Wait so each can see the
                // published result.
                Monitor.PulseAll(this);
            }
        }

        return result;
    }

    private ImmutableDictionary<ServerRootCertificate, RootCertificateOrigin>? rootCertificates;
    private bool fetchStarted;
    private readonly ServerRootCertificatesServiceBase? serverService;
    private readonly RootCertificatesOfflineCache? offlineCache;
}
