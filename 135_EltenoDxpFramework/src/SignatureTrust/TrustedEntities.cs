using System.Collections.Generic;
using System.Xml;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// Trust decisions keyed both by typed hash and by signer with role; the dictionaries are
	/// shared with the caller, not copied.
	/// </summary>
	internal sealed class TrustedEntities
	{
		private readonly Dictionary<TypedHash, TrustState> trustedTypedHashes;
		private readonly Dictionary<SignerWithRole, TrustState> trustedSignersWithRole;

		public TrustedEntities(Dictionary<TypedHash, TrustState> trustedTypedHashes, Dictionary<SignerWithRole, TrustState> trustedSignersWithRole)
		{
			this.trustedTypedHashes = trustedTypedHashes;
			this.trustedSignersWithRole = trustedSignersWithRole;
		}

		public Dictionary<TypedHash, TrustState> TrustedTypedHashes => this.trustedTypedHashes;

		public Dictionary<SignerWithRole, TrustState> TrustedSignersWithRole => this.trustedSignersWithRole;

		/// <summary>
		/// Builds new dictionaries in which every state carries the given origin; this instance is
		/// left unchanged.
		/// </summary>
		public TrustedEntities WithTrustOrigin(TrustOrigin trustOrigin)
		{
			return new TrustedEntities(WithTrustOrigin(this.trustedTypedHashes, trustOrigin), WithTrustOrigin(this.trustedSignersWithRole, trustOrigin));
		}

		private static Dictionary<T, TrustState> WithTrustOrigin<T>(Dictionary<T, TrustState> store, TrustOrigin trustOrigin)
		{
			var result = new Dictionary<T, TrustState>();
			foreach (var trustEntry in store)
			{
				result.Add(trustEntry.Key, trustEntry.Value.WithTrustOrigin(trustOrigin));
			}
			return result;
		}

		public TrustedEntities QueryTrust(TrustQuery trustQuery)
		{
			return new TrustedEntities(QueryTrust(trustQuery.TypedHashes, this.trustedTypedHashes), QueryTrust(trustQuery.SignersWithRole, this.trustedSignersWithRole));
		}

		/// <summary>
		/// Keeps only the requested entities that have an entry; unknown entities are left out
		/// rather than given a default state.
		/// </summary>
		private static Dictionary<T, TrustState> QueryTrust<T>(Set<T> entities, Dictionary<T, TrustState> store)
		{
			var result = new Dictionary<T, TrustState>();
			foreach (T entity in entities)
			{
				if (store.TryGetValue(entity, out TrustState trustState))
				{
					result.Add(entity, trustState);
				}
			}
			return result;
		}

		public void AddEntityTrust(Set<TypedHash> typedHashes, TrustOrigin trustOrigin)
		{
			foreach (TypedHash typedHash in typedHashes)
			{
				this.trustedTypedHashes[typedHash] = TrustState.CreateUserTrusted(trustOrigin);
			}
		}

		/// <summary>
		/// Adding trust overwrites any earlier state for the signer, so adding twice is harmless.
		/// </summary>
		public void AddAuthorTrust(SignerWithRole signerWithRole, TrustOrigin trustOrigin)
		{
			this.trustedSignersWithRole[signerWithRole] = TrustState.CreateUserTrusted(trustOrigin);
		}

		public void RevokeEntityTrust(Set<TypedHash> typedHashes)
		{
			foreach (TypedHash typedHash in typedHashes)
			{
				this.trustedTypedHashes.Remove(typedHash);
			}
		}

		public void RevokeAuthorTrust(SignerWithRole signerWithRole)
		{
			this.trustedSignersWithRole.Remove(signerWithRole);
		}

		/// <summary>
		/// Every queried entity is reset: one absent from the result falls back to the default
		/// state, and a default state removes the entry so the store holds only non-default states.
		/// </summary>
		private static void UpdateWithQueryResult<T>(IDictionary<T, TrustState> store, Set<T> query, Dictionary<T, TrustState> queryResult, bool isAnonymous)
		{
			foreach (T entity in query)
			{
				if (!queryResult.TryGetValue(entity, out TrustState state))
				{
					state = TrustState.CreateDefault();
				}
				// For an anonymous user the fetched state is merged with what is already stored,
				// instead of replacing it.
				if (isAnonymous)
				{
					if (!store.TryGetValue(entity, out TrustState currentState))
					{
						currentState = TrustState.CreateDefault();
					}
					state = state.CombineWithCurrentStateForAnonymousUser(currentState);
				}
				if (!state.IsDefault())
				{
					store[entity] = state;
				}
				else
				{
					store.Remove(entity);
				}
			}
		}

		public void UpdateWithQueryResult(TrustQuery trustQuery, TrustedEntities queryResult, bool isAnonymous)
		{
			UpdateWithQueryResult(this.trustedSignersWithRole, trustQuery.SignersWithRole, queryResult.TrustedSignersWithRole, isAnonymous);
			UpdateWithQueryResult(this.trustedTypedHashes, trustQuery.TypedHashes, queryResult.TrustedTypedHashes, isAnonymous);
		}

		public static TrustedEntities CreateEmpty()
		{
			return new TrustedEntities(new Dictionary<TypedHash, TrustState>(), new Dictionary<SignerWithRole, TrustState>());
		}

		public static TrustedEntities Read(XmlNode trustedEntitiesElement)
		{
			var trustedTypedHashes = new Dictionary<TypedHash, TrustState>();
			// Paths are relative to the passed node, which must be the parent of the
			// TrustedEntities element.
			foreach (XmlElement trustedHashElement in trustedEntitiesElement.SelectElements("TrustedEntities/TrustedHashes/TrustedHash"))
			{
				string hashString = trustedHashElement.ReadAttribute("Hash", string.Empty);
				string type = trustedHashElement.ReadAttribute("Type", string.Empty);
				trustedTypedHashes.Add(new TypedHash(Hash.FromHashString(hashString), new EntityType(type)), TrustState.Read(trustedHashElement));
			}

			var trustedSigners = new Dictionary<SignerWithRole, TrustState>();
			foreach (XmlElement trustedSignerElement in trustedEntitiesElement.SelectElements("TrustedEntities/TrustedUsers/TrustedUser"))
			{
				var role = new AuthorRole(trustedSignerElement.ReadAttribute("Role", string.Empty));
				trustedSigners.Add(new SignerWithRole(UserSignerIdentity.Read(trustedSignerElement), role), TrustState.Read(trustedSignerElement));
			}

			// User and certificate signers share one dictionary.
			foreach (XmlElement trustedSignerElement in trustedEntitiesElement.SelectElements("TrustedEntities/TrustedCertificates/TrustedCertificate"))
			{
				string encodedCertificate = trustedSignerElement.ReadAttribute("Certificate", string.Empty);
				var role = new AuthorRole(trustedSignerElement.ReadAttribute("Role", string.Empty));
				trustedSigners.Add(new SignerWithRole(new CertificateSignerIdentity(encodedCertificate), role), TrustState.Read(trustedSignerElement));
			}

			return new TrustedEntities(trustedTypedHashes, trustedSigners);
		}

		public void Write(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("TrustedEntities");

			xmlWriter.WriteStartElement("TrustedHashes");
			foreach (var entry in this.trustedTypedHashes)
			{
				xmlWriter.WriteStartElement("TrustedHash");
				xmlWriter.WriteAttributeString("Hash", entry.Key.Hash.HashString);
				xmlWriter.WriteAttributeString("Type", entry.Key.EntityType.TypeIdentifier);
				entry.Value.Write(xmlWriter);
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();

			// Signers are split by kind so that users and certificates are written under separate
			// sections, matching the paths Read expects.
			var trustedUsers = new List<KeyValuePair<SignerWithRole, UserSignerIdentity>>();
			var trustedCertificates = new List<KeyValuePair<SignerWithRole, CertificateSignerIdentity>>();
			foreach (var entry in this.trustedSignersWithRole)
			{
				var signerWithRole = entry.Key;
				signerWithRole.Signer.Visit(
					userIdentity => trustedUsers.Add(new KeyValuePair<SignerWithRole, UserSignerIdentity>(signerWithRole, userIdentity)),
					certificateIdentity => trustedCertificates.Add(new KeyValuePair<SignerWithRole, CertificateSignerIdentity>(signerWithRole, certificateIdentity)));
			}

			xmlWriter.WriteStartElement("TrustedUsers");
			foreach (var entry in trustedUsers)
			{
				xmlWriter.WriteStartElement("TrustedUser");
				xmlWriter.WriteAttributeString("Role", entry.Key.AuthorRole.RoleIdentifier);
				entry.Value.Write(xmlWriter);
				this.trustedSignersWithRole[entry.Key].Write(xmlWriter);
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("TrustedCertificates");
			foreach (var entry in trustedCertificates)
			{
				xmlWriter.WriteStartElement("TrustedCertificate");
				xmlWriter.WriteAttributeString("Role", entry.Key.AuthorRole.RoleIdentifier);
				xmlWriter.WriteAttributeString("Certificate", entry.Value.EncodedCertificate);
				this.trustedSignersWithRole[entry.Key].Write(xmlWriter);
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();

			xmlWriter.WriteEndElement();
		}
	}
}
