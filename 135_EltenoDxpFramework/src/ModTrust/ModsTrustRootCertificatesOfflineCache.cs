/*
 * Keeps a file-backed copy of the server root certificates for thick clients, so the root
 * certificate cache has something to return when the server fails. The override hooks plug the XML
 * state type into the generic offline cache base. Update tags freshly fetched certificates with
 * this client's server origin and merges them into the stored state, replacing only that server's
 * earlier entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Xml;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ModTrust
{
    [FriendVisible(false)]
    internal sealed class ModsTrustRootCertificatesOfflineCache :
        ModsTrustOfflineCache<ModsTrustRootCertificatesOfflineCacheState>
    {
        private const string MutexName = "ModsTrustRootCertificateOffLineCacheMutex";
        private const string FileName = "ModTrustRootCertificateOfflineCache.xml";

        private static readonly ILog Log = LogManager.GetLogger(typeof(ModsTrustRootCertificatesOfflineCache));

        /// <summary>
        /// Stamped on every entry Update writes; when it is null, Update throws instead of writing.
        /// </summary>
        private readonly ModsTrustServerOrigin origin;

        public ModsTrustRootCertificatesOfflineCache(
            ModsTrustServerOrigin origin,
            ModsTrustOfflineCacheFileBase cacheFile)
            : base(cacheFile)
        {
            this.origin = origin;
        }

        /// <summary>
        /// Creates a <see cref="ModsTrustRootCertificatesOfflineCache"/> based on the given
        /// <see cref="ClientType"/> and <see cref="ConnectivityService"/>. May return null
        /// if the cache does not apply to the given configuration.
        /// </summary>
        public static ModsTrustRootCertificatesOfflineCache Create(
            ClientType clientType,
            ConnectivityService connectivityService)
        {
            // Only thick clients get an offline cache; for other clients this returns null, which
            // the root certificate cache treats as having no offline copy.
            if (clientType != ClientType.ThickClient)
            {
                return null;
            }

            var cacheFile = new ModsTrustOfflineCacheFile(FileName, MutexName);
            return new ModsTrustRootCertificatesOfflineCache(ModsTrustServerOrigin.Create(connectivityService), cacheFile);
        }

        protected override ModsTrustRootCertificatesOfflineCacheState ReadStateCore(XmlDocument xmlDocument)
        {
            return ModsTrustRootCertificatesOfflineCacheState.Read(xmlDocument);
        }

        protected override void WriteStateCore(ModsTrustRootCertificatesOfflineCacheState state, XmlWriter xmlWriter)
        {
            state.Write(xmlWriter);
        }

        protected override ModsTrustRootCertificatesOfflineCacheState CreateEmpty()
        {
            return ModsTrustRootCertificatesOfflineCacheState.CreateEmpty();
        }

        protected override ILog GetLog()
        {
            return Log;
        }

        /// <summary>
        /// Returns the current state's whole map, including entries stored for other server
        /// origins.
        /// </summary>
        public ImmutableDictionary<ModsTrustServerRootCertificate, ModsTrustRootCertificateOrigin> GetRootCertificates()
        {
            return GetState().GetRootCertificates();
        }

        public void Update(
            List<ModsTrustServerRootCertificate> certificateAuthorityRootCertificates,
            List<ModsTrustServerRootCertificate> allTrustedRootCertificates)
        {
            // Without an origin the merge cannot tell which stored entries belong to this server,
            // so the method throws before anything is written.
            if (origin == null)
            {
                throw new InvalidOperationException(
                    "Missing origin when updating the offline cache.");
            }

            ImmutableDictionary<ModsTrustServerRootCertificate, ModsTrustRootCertificateOrigin> rootCertificateMapping =
                ModsTrustRootCertificateCache.CreateDictionary(
                    certificateAuthorityRootCertificates,
                    allTrustedRootCertificates,
                    origin);

            // The dictionary is built before the callback, so the callback only merges it into the
            // state handed over by the base class.
            Update(
                state =>
                {
                    state.Update(rootCertificateMapping, origin);
                });
        }
    }
}
