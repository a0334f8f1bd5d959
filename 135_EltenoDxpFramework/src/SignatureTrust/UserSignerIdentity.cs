/*
 * Identifies a signer that is a server user rather than a certificate, using a user id together
 * with the id of the server cluster. The cluster id can be given directly or taken from the OU of
 * a base64 root certificate. Equality, hashing, JSON output and XML output all use just these two
 * values, so identities with the same cluster and user id work as the same dictionary key. Visit
 * always takes the user branch.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;
using Elteno.Dxp.Json;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Framework.SignatureTrust
{
    internal sealed class UserSignerIdentity : SignerIdentity
    {
        private readonly Guid clusterId;
        private readonly string userId;

        public UserSignerIdentity(string userId, Guid clusterId)
        {
            this.userId = userId;
            this.clusterId = clusterId;
        }

        /// <summary>
        /// Decodes the root certificate only to find the cluster; the user id is stored as given.
        /// </summary>
        public static UserSignerIdentity Create(string userId, string base64EncodedRootCertificate)
        {
            var clusterId = GetClusterId(base64EncodedRootCertificate);
            return new UserSignerIdentity(userId, clusterId);
        }


        public string UserId => this.userId;

        internal override bool IsCertificateIdentity => false;

        public override JsonBundle ToBundle()
        {
            return new JsonBundle()
            {
                [nameof(IsCertificateIdentity)] = false,
                ["ClusterId"] = this.clusterId,
                [nameof(UserId)] = this.userId
            };
        }

        public override void Visit(Action<UserSignerIdentity> userIdentityAction, Action<CertificateSignerIdentity> certificateIdentityAction)
        {
            userIdentityAction(this);
        }


		/// <summary>
		/// Cluster ids must be equal and user ids must match ordinally, so ids that differ only in
		/// case stay distinct.
		/// </summary>
		public override bool Equals(object obj)
		{
			var userSignerIdentity = obj as UserSignerIdentity;
			if (userSignerIdentity == null) return false;

			return this.clusterId.Equals(userSignerIdentity.clusterId) && this.userId.EqualsOrdinal(userSignerIdentity.userId);
		}

		public override int GetHashCode()
		{
			// Computes 397 times the cluster hash plus the ordinal user id hash, covering the same
			// fields that Equals checks.
			return 397 * this.clusterId.GetHashCode() + this.userId.GetHashCodeOrdinal();
		}

		/// <summary>
		/// Only UserId and ClusterId are written; Read also accepts a RootCertificate attribute in
		/// place of ClusterId.
		/// </summary>
		public void Write(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("UserSignerIdentity");
			xmlWriter.WriteAttributeString("UserId", this.userId);
			xmlWriter.WriteAttributeString("ClusterId", this.clusterId.ToString());
			xmlWriter.WriteEndElement();
		}

		public static UserSignerIdentity Read(XmlNode xmlElement)
		{
			var xmlElement2 = xmlElement.SelectRequiredElement("UserSignerIdentity");
			var readAttribute = xmlElement2.ReadAttribute("UserId", string.Empty);

			var base64EncodedRootCertificate = xmlElement2.ReadAttribute("RootCertificate", string.Empty);

			// A non-empty RootCertificate attribute takes precedence. Otherwise ClusterId must
			// hold a GUID, and Guid.Parse throws if it is empty or malformed.
			if (!string.IsNullOrEmpty(base64EncodedRootCertificate))
			{
				return Create(readAttribute, base64EncodedRootCertificate);
			}

			var clusterId = xmlElement2.ReadAttribute("ClusterId", string.Empty);
			return new UserSignerIdentity(readAttribute, Guid.Parse(clusterId));
		}

		private static Guid GetClusterId(string base64EncodedRootCertificate)
		{
			// The decoded certificate is disposed once its subject name has been read.
			using (var certificate = new X509Certificate2(Convert.FromBase64String(base64EncodedRootCertificate)))
			{
				return GetClusterId(certificate.SubjectName);
			}
		}

		/// <summary>
		/// Throws if the helper finds no OU in the subject; an OU that is not a GUID makes
		/// Guid.Parse throw instead.
		/// </summary>
		public static Guid GetClusterId(X500DistinguishedName subjectName)
		{
			if (!SystemSecurityHelper.TryGetRelativeDistinguishedName(subjectName, new System.Security.Cryptography.Oid("OU"), out var clusterIdString))
			{
				throw new InvalidOperationException("A root certificate issued by the server should have an OU with the cluster id of the server.");
			}

			return Guid.Parse(clusterIdString);
		}
	}
}
