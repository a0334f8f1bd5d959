/*
 * Holds the offline root certificate map and converts it to and from XML. Update merges one
 * server's freshly fetched certificates into the map while keeping entries recorded for other
 * servers. Read and Write use the same TrustedRootCertificates/TrustedRootCertificate layout and
 * the same default for the additional flag, so a written state reads back with the same
 * certificates and flags.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Xml;
using log4net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Framework.ModTrust
{
    [FriendVisible(false)]
    internal sealed class ModsTrustRootCertificatesOfflineCacheState
    {
        /// <summary>
        /// Replaced as a whole by Update rather than changed in place; GetRootCertificates hands
        /// out whichever immutable instance is current.
        /// </summary>
        private ImmutableDictionary<ModsTrustServerRootCertificate, ModsTrustRootCertificateOrigin> rootCertificates;

        private ModsTrustRootCertificatesOfflineCacheState(
            ImmutableDictionary<ModsTrustServerRootCertificate, ModsTrustRootCertificateOrigin> rootCertificates)
        {
            this.rootCertificates = rootCertificates;
        }

        public static ModsTrustRootCertificatesOfflineCacheState CreateEmpty()
        {
            return new ModsTrustRootCertificatesOfflineCacheState(
                ImmutableDictionary
                    .Create<ModsTrustServerRootCertificate, ModsTrustRootCertificateOrigin>());
        }

        public ImmutableDictionary<ModsTrustServerRootCertificate, ModsTrustRootCertificateOrigin> GetRootCertificates()
        {
            return rootCertificates;
        }

        /// <summary>
        /// Drops every stored entry whose origin equals serverOrigin, then adds all of
        /// rootCertificatesToUpdate, overwriting equal keys. Example: stored A from host1 and B
        /// from host2, updated for host1 with C, give B from host2 and C from host1, so A, no
        /// longer listed by host1, disappears. serverOrigin must not be null, because Equals is
        /// called on it.
        /// </summary>
        public void Update(
            ImmutableDictionary<ModsTrustServerRootCertificate, ModsTrustRootCertificateOrigin>
                rootCertificatesToUpdate,
            ModsTrustServerOrigin serverOrigin)
        {
            ImmutableDictionary<ModsTrustServerRootCertificate, ModsTrustRootCertificateOrigin>
                .Builder updatedRootCertificatesBuilder =
                ImmutableDictionary
                    .CreateBuilder<ModsTrustServerRootCertificate, ModsTrustRootCertificateOrigin>();

            foreach (KeyValuePair<ModsTrustServerRootCertificate, ModsTrustRootCertificateOrigin> keyValuePair in rootCertificates)
            {
                ModsTrustServerRootCertificate serverRootCertificate = keyValuePair.Key;
                ModsTrustRootCertificateOrigin rootCertificateOrigin = keyValuePair.Value;
                if (!serverOrigin.Equals(rootCertificateOrigin.ServerOrigin))
                {
                    updatedRootCertificatesBuilder[serverRootCertificate] =
                        rootCertificateOrigin;
                }
            }

            foreach (KeyValuePair<ModsTrustServerRootCertificate, ModsTrustRootCertificateOrigin> keyValuePair in
                rootCertificatesToUpdate)
            {
                updatedRootCertificatesBuilder[keyValuePair.Key] = keyValuePair.Value;
            }

            rootCertificates = updatedRootCertificatesBuilder.ToImmutable();
        }

        /// <summary>
        /// Expects the node that contains TrustedRootCertificates; the offline cache passes the
        /// loaded XML document.
        /// </summary>
        public static ModsTrustRootCertificatesOfflineCacheState Read(XmlNode element)
        {
            ImmutableDictionary<ModsTrustServerRootCertificate, ModsTrustRootCertificateOrigin>
                .Builder trustedRootCertificatesBuilder = ImmutableDictionary
                    .CreateBuilder<ModsTrustServerRootCertificate, ModsTrustRootCertificateOrigin>();

            foreach (var rootCertificateElement in element.SelectElements("TrustedRootCertificates/TrustedRootCertificate"))
            {
                var base64EncodedCertificate = rootCertificateElement.ReadAttribute("CertificateBytes", string.Empty);
                var isAdditionalRootCertificate = rootCertificateElement.ReadAttribute("IsAdditionalRootCertificate", false);
                var origin = new ModsTrustRootCertificateOrigin(
                    ModsTrustServerOrigin.Read(rootCertificateElement),
                    isAdditionalRootCertificate);
                // Unlike the indexer in Update, Add raises an error when the same certificate key
                // comes back with a different origin object, so Read throws on a file that repeats
                // a certificate.
                trustedRootCertificatesBuilder.Add(
                    new ModsTrustServerRootCertificate(base64EncodedCertificate),
                    origin);
            }

            return new ModsTrustRootCertificatesOfflineCacheState(
                trustedRootCertificatesBuilder.ToImmutable());
        }

        public void Write(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("TrustedRootCertificates");
            foreach (var keyValuePair in rootCertificates)
            {
                var rootCertificate = keyValuePair.Key;
                var rootCertificateOrigin = keyValuePair.Value;
                xmlWriter.WriteStartElement("TrustedRootCertificate");
                xmlWriter.WriteAttributeString("CertificateBytes", rootCertificate.Base64EncodedCertificate);
                // Written only when true; Read's default of false restores the omitted value.
                xmlWriter.WriteAttributeIfNotDefault("IsAdditionalRootCertificate", rootCertificateOrigin.IsAdditionalRootCertificate, false);
                var origin = rootCertificateOrigin.ServerOrigin;
                // No origin is written for entries whose origin is null.
                origin?.Write(xmlWriter);
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
        }
    }
}
