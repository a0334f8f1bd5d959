/*
 * Holds the cache contents as two linked maps: user certificate to user signer identity, and that
 * identity to its display info. A lookup needs both hops, so a certificate whose identity has no
 * display info yields null. Update fills both maps for found users, but for the rest it drops only
 * the certificate link, leaving any display info behind. Read and Write map the two dictionaries
 * to CertsToIds and IdsToDisplayInfos lists under a CertsToUsers element, with each entry holding
 * its serialized key and value side by side.
 */
using System.Collections.Generic;
using System.Xml;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	internal sealed class UsersForCertsOfflineCacheState
	{
		private readonly Dictionary<UserCertificate, UserSignerIdentity> userCertificateToUserSignerIdentityMapping;
		private readonly Dictionary<UserSignerIdentity, SignerDisplayInfo> userSignerIdentityToSignerDisplayInfoMapping;

		private UsersForCertsOfflineCacheState
		(
			Dictionary<UserCertificate, UserSignerIdentity> userCertificateToUserSignerIdentityMapping,
			Dictionary<UserSignerIdentity, SignerDisplayInfo> userSignerIdentityToSignerDisplayInfoMapping
		)
		{
			this.userCertificateToUserSignerIdentityMapping = userCertificateToUserSignerIdentityMapping;
			this.userSignerIdentityToSignerDisplayInfoMapping = userSignerIdentityToSignerDisplayInfoMapping;
		}

		public static UsersForCertsOfflineCacheState CreateEmpty()
		{
			return new UsersForCertsOfflineCacheState(new Dictionary<UserCertificate, UserSignerIdentity>(), new Dictionary<UserSignerIdentity, SignerDisplayInfo>());
		}

		/// <summary>
		/// Returns null rather than throwing when either step of the lookup misses.
		/// </summary>
		private OfflineCacheUserInfo Get(UserCertificate userCertificate)
		{
			if (!this.userCertificateToUserSignerIdentityMapping.TryGetValue(userCertificate,
				out var signerIdentity))
			{
				return null;
			}

			if (!this.userSignerIdentityToSignerDisplayInfoMapping.TryGetValue(signerIdentity, out var displayInfo))
			{
				return null;
			}

			return new OfflineCacheUserInfo(signerIdentity, displayInfo);
		}

		public Dictionary<UserCertificate, OfflineCacheUserInfo> GetUsersForCerts(
			Set<UserCertificate> userCertificates)
		{
			var dictionary = new Dictionary<UserCertificate, OfflineCacheUserInfo>();

			foreach (var userCertificate in userCertificates)
			{
				var offlineCacheUserInfo = Get(userCertificate);
				// Every requested certificate gets an entry, with a null value when there is no
				// cached user.
				dictionary.Add(userCertificate, offlineCacheUserInfo);
			}

			return dictionary;
		}

		public void Update(Set<UserCertificate> userCertificates,
			Dictionary<UserCertificate, OfflineCacheUserInfo> result)
		{
			foreach (var userCertificate in userCertificates)
			{
				// A certificate that is absent from result, or mapped to null, counts as having no
				// user. For example, with A and B requested and result {A: info, B: null}, A is
				// linked again and B's link is removed.
				if (result.TryGetValue(userCertificate, out var cacheUserInfo)
					&& cacheUserInfo != null)
				{
					var userSignerIdentity = cacheUserInfo.SignerIdentity;

					this.userCertificateToUserSignerIdentityMapping[userCertificate] = userSignerIdentity;
					// Display info is keyed by identity, so newer info for a user replaces the
					// older info for every certificate linked to that identity.
					this.userSignerIdentityToSignerDisplayInfoMapping[userSignerIdentity] = cacheUserInfo.DisplayInfo;
				}
				else
				{
					// Only the certificate link is removed; the identity's display info stays in
					// the second map.
					this.userCertificateToUserSignerIdentityMapping.Remove(userCertificate);
				}
			}
		}

		public static UsersForCertsOfflineCacheState Read(XmlNode xmlElement)
		{
			var userCertificateToUserSignerIdentityMapping =
				new Dictionary<UserCertificate, UserSignerIdentity>();

			// Each CertToId node holds both a UserCertificate child and a UserSignerIdentity
			// child, read from the same node; a repeated certificate makes Dictionary.Add throw.
			foreach (var xmlNode in xmlElement.SelectElements("CertsToUsers/CertsToIds/CertToId"))
			{
				var userCertificate = UserCertificate.Read(xmlNode);
				var signerIdentity = UserSignerIdentity.Read(xmlNode);

				userCertificateToUserSignerIdentityMapping.Add(userCertificate, signerIdentity);
			}

			var userSignerIdentityToSignerDisplayInfoMapping =
				new Dictionary<UserSignerIdentity, SignerDisplayInfo>();

			// Likewise, each IdToDisplayInfo node holds an identity next to its display info, and
			// a repeated identity makes Add throw.
			foreach (var xmlNode in xmlElement.SelectElements("CertsToUsers/IdsToDisplayInfos/IdToDisplayInfo"))
			{
				var signerIdentity = UserSignerIdentity.Read(xmlNode);
				var displayInfo = SignerDisplayInfo.Read(xmlNode);

				userSignerIdentityToSignerDisplayInfoMapping.Add(signerIdentity, displayInfo);
			}

			return new UsersForCertsOfflineCacheState(userCertificateToUserSignerIdentityMapping, userSignerIdentityToSignerDisplayInfoMapping);
		}

		public void Write(XmlWriter xmlWriter)
		{
			// The element nesting here must match the paths Read selects: CertsToUsers, containing
			// CertsToIds/CertToId and IdsToDisplayInfos/IdToDisplayInfo.
			xmlWriter.WriteStartElement("CertsToUsers");

			xmlWriter.WriteStartElement("CertsToIds");

			foreach (var pair in this.userCertificateToUserSignerIdentityMapping)
			{
				var userCertificate = pair.Key;
				var userSignerIdentity = pair.Value;

				xmlWriter.WriteStartElement("CertToId");
				userCertificate.Write(xmlWriter);
				userSignerIdentity.Write(xmlWriter);
				xmlWriter.WriteEndElement();
			}

			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("IdsToDisplayInfos");

			foreach (var pair in this.userSignerIdentityToSignerDisplayInfoMapping)
			{
				var userSignerIdentity = pair.Key;
				var displayInfo = pair.Value;

				xmlWriter.WriteStartElement("IdToDisplayInfo");
				userSignerIdentity.Write(xmlWriter);
				displayInfo.Write(xmlWriter);
				xmlWriter.WriteEndElement();
			}

			xmlWriter.WriteEndElement();

			// Closes CertsToUsers.
			xmlWriter.WriteEndElement();
		}
	}
}
