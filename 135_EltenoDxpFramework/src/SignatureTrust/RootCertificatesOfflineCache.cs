/*
 * Keeps, for client processes only, an offline copy of the server root certificates and where each
 * came from, stored as XML in one fixed file guarded by a named mutex. The cache class supplies
 * the OfflineCache base with parsing, writing, an empty default and a logger, and delegates all
 * XML work to the state class. GetRootCertificates returns the current state's immutable
 * dictionary. Update first builds a mapping from the two server certificate lists through
 * RootCertificateCache.CreateDictionary. It then has the state drop every entry that came from
 * this cache's server origin and add the new ones, so entries from other origins survive.
 */
using Elteno.Dxp.Framework.ApplicationModel;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Xml;
using System.Xml;
using log4net;

namespace Elteno.Dxp.Framework.SignatureTrust
{
    [DoNotUseOutsideAssembly]
    internal sealed class RootCertificatesOfflineCache : OfflineCache<RootCertificatesOfflineCacheState>
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof (RootCertificatesOfflineCache));

        /// <summary>
        /// Both names are constants, so every client instance in every process opens the same cache
        /// file under the same named mutex.
        /// </summary>
        private const string MutexName = "ModsTrustRootCertificateOffLineCacheMutex";
        private const string FileName = "ModTrustRootCertificateOfflineCache.xml";

        private readonly RootCertificateServerOrigin origin;

        public RootCertificatesOfflineCache(RootCertificateServerOrigin origin, OfflineCacheFileBase cacheFile) : base(cacheFile)
        {
            this.origin = origin;
        }

        /// <summary>
        /// Returns null for any client type other than ClientType.Client, so callers must cope with
        /// having no offline cache at all.
        /// </summary>
        public static RootCertificatesOfflineCache Create(ClientType clientType, ConnectivityService connectivityService)
        {
            if (clientType != ClientType.Client)
            {
                return null;
            }

            var cacheFile = new OfflineCacheFile(FileName, MutexName);

            var origin = RootCertificateServerOrigin.Create(connectivityService);

            return new RootCertificatesOfflineCache(origin, cacheFile);
        }

        protected override RootCertificatesOfflineCacheState ReadStateCore(XmlDocument xmlDocument)
        {
            return RootCertificatesOfflineCacheState.Read(xmlDocument);
        }

        protected override void WriteStateCore(RootCertificatesOfflineCacheState state, XmlWriter xmlWriter)
        {
            state.Write(xmlWriter);
        }

        protected override RootCertificatesOfflineCacheState CreateEmpty()
        {
            return RootCertificatesOfflineCacheState.CreateEmpty();
        }

        protected override ILog GetLog()
        {
            return Log;
        }

        /// <summary>
        /// The dictionary is immutable, so callers get a snapshot that later updates cannot change
        /// under them.
        /// </summary>
        public ImmutableDictionary<ServerRootCertificate, RootCertificateOrigin> GetRootCertificates()
        {
            return GetState().GetRootCertificates();
        }

        public void Update(List<ServerRootCertificate> certificateAuthorityRootCertificates,
            List<ServerRootCertificate> allTrustedRootCertificates)
        {
            // The constructor does not check origin, so a cache built with a null origin can still
            // be read but fails here, because entries are replaced per origin.
            if (origin == null)
            {
                throw new InvalidOperationException("Missing origin when updating the offline cache.");
            }

            var rootCertificateMapping = RootCertificateCache.CreateDictionary(certificateAuthorityRootCertificates,
                allTrustedRootCertificates, origin);

            // The lambda changes the state in place; the base class receives only this action, not
            // a new state object.
            Update(state => state.Update(rootCertificateMapping, origin));
        }
    }

    /// <summary>
    /// Holds the certificate-to-origin map of the offline cache and converts it to and from the
    /// TrustedRootCertificates XML element.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class RootCertificatesOfflineCacheState
    {
        /// <summary>
        /// Never changed in place; Update swaps in a new immutable dictionary, so earlier snapshots
        /// stay valid.
        /// </summary>
        private ImmutableDictionary<ServerRootCertificate, RootCertificateOrigin> rootCertificates;

        private RootCertificatesOfflineCacheState(ImmutableDictionary<ServerRootCertificate, RootCertificateOrigin> rootCertificates)
        {
            this.rootCertificates = rootCertificates;
        }

        public static RootCertificatesOfflineCacheState CreateEmpty()
        {
            return new RootCertificatesOfflineCacheState(
                ImmutableDictionary<ServerRootCertificate, RootCertificateOrigin>.Empty);
        }

        public ImmutableDictionary<ServerRootCertificate, RootCertificateOrigin> GetRootCertificates()
        {
            return rootCertificates;
        }

        /// <summary>
        /// Rebuilds the map by origin: for example, with {A from S1, B from S2} and an update from
        /// S1 carrying {C}, the first loop drops A and keeps B, the second adds C, giving {B from
        /// S2, C from S1}.
        /// </summary>
        public void Update(
            ImmutableDictionary<ServerRootCertificate, RootCertificateOrigin> rootCertificatesToUpdate,
            RootCertificateServerOrigin serverOrigin)
        {
            var newRootCertificates = ImmutableDictionary
                .CreateBuilder<ServerRootCertificate, RootCertificateOrigin>();

            foreach (var cert in rootCertificates)
            {
                var rootCertificate = cert.Key;
                var rootCertificateOrigin = cert.Value;
                var origin = rootCertificateOrigin.ServerOrigin;

                if (!serverOrigin.Equals(origin))
                {
                    newRootCertificates[rootCertificate] = rootCertificateOrigin;
                }
            }

            // Runs after the filtering loop, so an incoming entry replaces any kept entry with the
            // same certificate, even one from another origin.
            foreach (var cert in rootCertificatesToUpdate)
            {
                newRootCertificates[cert.Key] = cert.Value;
            }

            rootCertificates = newRootCertificates.ToImmutable();
        }

        public static RootCertificatesOfflineCacheState Read(XmlNode element)
        {
            // ReadStateCore passes the whole document, so this path matches the document element
            // that Write starts, TrustedRootCertificates.
            var trustedRootCertificateElements = element.SelectElements("TrustedRootCertificates/TrustedRootCertificate");

            var newRootCertificates = ImmutableDictionary
                    .CreateBuilder<ServerRootCertificate, RootCertificateOrigin>();
            foreach (XmlElement trustedRootCertificateElement in trustedRootCertificateElements)
            {
                // A missing CertificateBytes attribute reads as an empty string, and a missing
                // IsAdditionalRootCertificate attribute reads as false.
                var base64EncodedCertificate = trustedRootCertificateElement.ReadAttribute("CertificateBytes",
                    string.Empty);
                var isAdditionalRootCertificate = trustedRootCertificateElement.ReadAttribute(
                    "IsAdditionalRootCertificate",
                    false);

                var serverOrigin = RootCertificateServerOrigin.Read(trustedRootCertificateElement);
                var rootCertificateORigin = new RootCertificateOrigin(serverOrigin, isAdditionalRootCertificate);

                // Builder Add throws ArgumentException when two elements carry the same
                // certificate text, because keys compare by that text.
                newRootCertificates.Add(new ServerRootCertificate(base64EncodedCertificate), rootCertificateORigin);
            }

            return new RootCertificatesOfflineCacheState(newRootCertificates.ToImmutable());
        }

        public void Write(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("TrustedRootCertificates");
            foreach (var cert in rootCertificates)
            {
                var rootCertificate = cert.Key;
                var origin = cert.Value;

                xmlWriter.WriteStartElement("TrustedRootCertificate");
                xmlWriter.WriteAttributeString("CertificateBytes", rootCertificate.Base64EncodedCertificate);
                // The flag is written only when true; Read turns its absence back into false.
                xmlWriter.WriteAttributeIfNotDefault("IsAdditionalRootCertificate",
                    origin.IsAdditionalRootCertificate, false);

                var serverOrigin = origin.ServerOrigin;
                // A null origin writes nothing, so each element gets whatever
                // RootCertificateServerOrigin.Read finds on it when read back.
                if (serverOrigin != null)
                {
                    serverOrigin.Write(xmlWriter);
                }
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }
    }
}
