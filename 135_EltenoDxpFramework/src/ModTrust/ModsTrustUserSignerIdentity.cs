/*
 * Identifies a signer by a user id together with a base64 root certificate. Value equality lets it
 * key dictionaries, and it supports JSON export and an XML round trip through a UserSignerIdentity
 * element.
 */
using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Xml;
using System.Xml;

namespace Elteno.Dxp.Framework.ModTrust
{
    sealed class ModsTrustUserSignerIdentity : ModsTrustSignerIdentity
    {
        readonly string base64EncodedRootCertificate;
        readonly string userId;

        public ModsTrustUserSignerIdentity(string userId, string base64EncodedRootCertificate)
        {
            this.userId = userId;
            this.base64EncodedRootCertificate = base64EncodedRootCertificate;
        }

        public string UserId
        {
            get { return userId; }
        }

        internal override bool IsCertificateIdentity
        {
            get { return false; }
        }

        public override JsonBundle ToBundle()
        {
            return new JsonBundle
            {
                ["IsCertificateIdentity"] = false,
                ["EncodedRootCertificate"] = base64EncodedRootCertificate,
                ["UserId"] = userId
            };
        }

        public override void Visit(
            Action<ModsTrustUserSignerIdentity> userIdentityAction,
            Action<ModsTrustCertificateSignerIdentity> certificateIdentityAction)
        {
            // Visitor dispatch: only the user action runs, and the certificate action is not
            // called.
            userIdentityAction(this);
        }

        /// <summary>
        /// Equal only to another user identity whose root certificate and user id both match
        /// ordinally.
        /// </summary>
        public override bool Equals(object obj)
        {
            var objSignerIdentity = obj as ModsTrustUserSignerIdentity;
            if (objSignerIdentity == null)
            {
                return false;
            }

            bool rootCertificatesEquals = base64EncodedRootCertificate.EqualsOrdinal(objSignerIdentity.base64EncodedRootCertificate);
            bool userIdsEquals = userId.EqualsOrdinal(objSignerIdentity.userId);

            return rootCertificatesEquals && userIdsEquals;
        }

        public override int GetHashCode()
        {
            // Mixes both string hashes with the multiplier 397; identities that Equals treats as
            // equal have equal strings and so equal hashes.
            return (397 * base64EncodedRootCertificate.GetHashCode()) ^ userId.GetHashCode();
        }

        public void Write(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("UserSignerIdentity");

            xmlWriter.WriteAttributeString("UserId", userId);
            xmlWriter.WriteAttributeString("RootCertificate", base64EncodedRootCertificate);

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Takes the parent node and looks for its UserSignerIdentity child, which is the shape
        /// Write produces inside a mapping element. Missing attributes become empty strings.
        /// </summary>
        public static ModsTrustUserSignerIdentity Read(XmlNode xmlElement)
        {
            XmlElement userSignerIdentity = xmlElement.SelectRequiredElement("UserSignerIdentity");

            string base64EncodedRootCertificate = userSignerIdentity.ReadAttribute("RootCertificate", string.Empty);
            string userId = userSignerIdentity.ReadAttribute("UserId", string.Empty);

            return new ModsTrustUserSignerIdentity(userId, base64EncodedRootCertificate);
        }
    }
}
