/*
 * Offline cache that maps user certificates to user signer identities, and those identities to
 * display info, so signer details can be resolved without a server. Each lookup goes through both
 * maps in turn. Update applies fresh results for a set of certificates. Read and Write round-trip
 * both maps under a CertsToUsers element. Because the second map is keyed by identity value,
 * certificates that map to equal identities share one display info entry.
 */
using System.Collections.Generic;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Xml;
using System.Xml;

namespace Elteno.Dxp.Framework.ModTrust
{
    sealed class ModsTrustUsersForCertsOfflineCacheState
    {
        /// <summary>
        /// First hop of a lookup; matching depends on the certificate type's equality.
        /// </summary>
        readonly Dictionary<ModsTrustUserCertificate, ModsTrustUserSignerIdentity> userCertificateToUserSignerIdentityMapping;
        /// <summary>
        /// Second hop, holding one entry per distinct identity.
        /// </summary>
        readonly Dictionary<ModsTrustUserSignerIdentity, ModsTrustSignerDisplayInfo> userSignerIdentityToSignerDisplayInfoMapping;

        ModsTrustUsersForCertsOfflineCacheState(
            Dictionary<ModsTrustUserCertificate, ModsTrustUserSignerIdentity> userCertificateToUserSignerIdentityMapping,
            Dictionary<ModsTrustUserSignerIdentity, ModsTrustSignerDisplayInfo> userSignerIdentityToSignerDisplayInfoMapping)
        {
            this.userCertificateToUserSignerIdentityMapping = userCertificateToUserSignerIdentityMapping;
            this.userSignerIdentityToSignerDisplayInfoMapping = userSignerIdentityToSignerDisplayInfoMapping;
        }

        public static ModsTrustUsersForCertsOfflineCacheState CreateEmpty()
        {
            return new ModsTrustUsersForCertsOfflineCacheState(
                new Dictionary<ModsTrustUserCertificate, ModsTrustUserSignerIdentity>(),
                new Dictionary<ModsTrustUserSignerIdentity, ModsTrustSignerDisplayInfo>());
        }

        /// <summary>
        /// Resolves both hops and returns null if the certificate is unknown or its identity has no
        /// display info.
        /// </summary>
        ModsTrustOfflineCacheUserInfo Get(ModsTrustUserCertificate userCertificate)
        {
            ModsTrustUserSignerIdentity userSignerIdentity;
            if (!userCertificateToUserSignerIdentityMapping.TryGetValue(userCertificate, out userSignerIdentity))
            {
                return null;
            }

            ModsTrustSignerDisplayInfo signerDisplayInfo;
            if (!userSignerIdentityToSignerDisplayInfoMapping.TryGetValue(userSignerIdentity, out signerDisplayInfo))
            {
                return null;
            }

            return new ModsTrustOfflineCacheUserInfo(userSignerIdentity, signerDisplayInfo);
        }

        /// <summary>
        /// Returns an entry for every requested certificate, so a miss shows up as a null value
        /// rather than a missing key.
        /// </summary>
        public Dictionary<ModsTrustUserCertificate, ModsTrustOfflineCacheUserInfo> GetUsersForCerts(Set<ModsTrustUserCertificate> userCertificates)
        {
            var results = new Dictionary<ModsTrustUserCertificate, ModsTrustOfflineCacheUserInfo>();
            foreach (var userCertificate in userCertificates)
            {
                ModsTrustOfflineCacheUserInfo userInfo = Get(userCertificate);
                results.Add(userCertificate, userInfo);
            }
            return results;
        }

        /// <summary>
        /// Applies results for the given certificates only; certificates outside the set keep their
        /// current mappings.
        /// </summary>
        public void Update(Set<ModsTrustUserCertificate> userCertificates, Dictionary<ModsTrustUserCertificate, ModsTrustOfflineCacheUserInfo> result)
        {
            foreach (var userCertificate in userCertificates)
            {
                ModsTrustOfflineCacheUserInfo userInfo;
                // A certificate missing from the result, or mapped to null, loses its certificate
                // mapping. Its identity's display info stays and is still written by Write.
                if (!result.TryGetValue(userCertificate, out userInfo) || (userInfo == null))
                {
                    userCertificateToUserSignerIdentityMapping.Remove(userCertificate);
                }
                else
                {
                    ModsTrustUserSignerIdentity userSignerIdentity = userInfo.SignerIdentity;
                    // Overwrites both maps, so a certificate that moves to another identity, or
                    // gets new display info, replaces the old values.
                    userCertificateToUserSignerIdentityMapping[userCertificate] = userSignerIdentity;
                    userSignerIdentityToSignerDisplayInfoMapping[userSignerIdentity] = userInfo.DisplayInfo;
                }
            }
        }

        /// <summary>
        /// Takes the node that holds CertsToUsers. Each mapping element carries its key and its
        /// value as child elements, read by the two Read calls. Dictionary.Add throws on a
        /// duplicate key in the file.
        /// </summary>
        public static ModsTrustUsersForCertsOfflineCacheState Read(XmlNode xmlElement)
        {
            var certToUserMappings = new Dictionary<ModsTrustUserCertificate, ModsTrustUserSignerIdentity>();
            foreach (XmlElement certToUserMapping in xmlElement.SelectElements("CertsToUsers/CertsToIds/CertToId"))
            {
                ModsTrustUserCertificate userCertificate = ModsTrustUserCertificate.Read(certToUserMapping);
                ModsTrustUserSignerIdentity userSignerIdentity = ModsTrustUserSignerIdentity.Read(certToUserMapping);
                certToUserMappings.Add(userCertificate, userSignerIdentity);
            }

            var userToDisplayInfoMappings = new Dictionary<ModsTrustUserSignerIdentity, ModsTrustSignerDisplayInfo>();
            foreach (XmlElement idToDisplayInfoMapping in xmlElement.SelectElements("CertsToUsers/IdsToDisplayInfos/IdToDisplayInfo"))
            {
                ModsTrustUserSignerIdentity userSignerIdentity = ModsTrustUserSignerIdentity.Read(idToDisplayInfoMapping);
                ModsTrustSignerDisplayInfo signerDisplayInfo = ModsTrustSignerDisplayInfo.Read(idToDisplayInfoMapping);
                userToDisplayInfoMappings.Add(userSignerIdentity, signerDisplayInfo);
            }

            return new ModsTrustUsersForCertsOfflineCacheState(certToUserMappings, userToDisplayInfoMappings);
        }

        /// <summary>
        /// Writes the layout that Read expects: CertsToUsers containing CertsToIds/CertToId and
        /// IdsToDisplayInfos/IdToDisplayInfo, with each entry holding its key and then its value.
        /// </summary>
        public void Write(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("CertsToUsers");
            xmlWriter.WriteStartElement("CertsToIds");

            foreach (var certToUserId in userCertificateToUserSignerIdentityMapping)
            {
                ModsTrustUserCertificate userCertificate = certToUserId.Key;
                ModsTrustUserSignerIdentity userSignerIdentity = certToUserId.Value;

                xmlWriter.WriteStartElement("CertToId");

                userCertificate.Write(xmlWriter);
                userSignerIdentity.Write(xmlWriter);

                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("IdsToDisplayInfos");

            foreach (var idToDisplayInfo in userSignerIdentityToSignerDisplayInfoMapping)
            {
                ModsTrustUserSignerIdentity userSignerIdentity = idToDisplayInfo.Key;
                ModsTrustSignerDisplayInfo signerDisplayInfo = idToDisplayInfo.Value;

                xmlWriter.WriteStartElement("IdToDisplayInfo");

                userSignerIdentity.Write(xmlWriter);
                signerDisplayInfo.Write(xmlWriter);

                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
        }
    }
}
