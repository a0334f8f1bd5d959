/*
 * Keeps the trust states recorded for mod hashes and for signer identities in two dictionaries. It
 * can copy them with a trust origin, filter them by a TrustQuery, add and revoke trust, merge a
 * query result, and read and write them as XML. The dictionaries passed to the constructor are
 * held by reference, so the Add, Revoke and Update methods change them in place. WithTrustOrigin
 * and QueryTrust instead return new instances with fresh dictionaries. Signers are either user or
 * certificate identities; Write separates them into their own XML sections and Read merges them
 * back.
 */
using System.Collections.Generic;
using System.Xml;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Framework.ModTrust
{
	internal sealed class TrustedEntities
	{
		private readonly Dictionary<ModsTrustHash, ModTrustState> trustedHashes;
		private readonly Dictionary<ModsTrustSignerIdentity, ModTrustState> trustedSigners;

		/// <summary>
		/// Stores the given dictionaries without copying, so callers that keep them see every later
		/// change.
		/// </summary>
		public TrustedEntities( Dictionary<ModsTrustHash, ModTrustState> trustedHashes, Dictionary<ModsTrustSignerIdentity, ModTrustState> trustedSigners )
		{
			this.trustedHashes = trustedHashes;
			this.trustedSigners = trustedSigners;
		}


		public Dictionary<ModsTrustHash, ModTrustState> TrustedHashes
		{
			get { return this.trustedHashes; }
		}


		public Dictionary<ModsTrustSignerIdentity, ModTrustState> TrustedSigners
		{
			get { return this.trustedSigners; }
		}


		/// <summary>
		/// Returns a copy in which every state carries the given origin; this instance is left
		/// unchanged.
		/// </summary>
		public TrustedEntities WithTrustOrigin( ModsTrustTrustOrigin trustOrigin )
		{
			return new TrustedEntities( WithTrustOrigin( this.trustedHashes, trustOrigin ), WithTrustOrigin( this.trustedSigners, trustOrigin ) );
		}


		private static Dictionary<T, ModTrustState> WithTrustOrigin<T>( Dictionary<T, ModTrustState> store, ModsTrustTrustOrigin trustee )
		{
			var result = new Dictionary<T, ModTrustState>();
			foreach (var trustEntry in store)
			{
				result.Add( trustEntry.Key, trustEntry.Value.WithTrustOrigin( trustee ) );
			}

			return result;
		}


		public TrustedEntities QueryTrust( TrustQuery trustQuery )
		{
			return new TrustedEntities( QueryTrust( trustQuery.Hashes, this.trustedHashes ), QueryTrust( trustQuery.Signers, this.trustedSigners ) );
		}
		

		/// <summary>
		/// Keeps only entities present in the store, so an entity without a recorded state is left
		/// out of the result rather than mapped to a default state.
		/// </summary>
		private static Dictionary<T, ModTrustState> QueryTrust<T>( Set<T> entities, Dictionary<T, ModTrustState> store )
		{
			Dictionary<T, ModTrustState> result = new Dictionary<T, ModTrustState>();
			foreach (T entity in entities)
			{
				ModTrustState trustState;
				if (store.TryGetValue( entity, out trustState ))
				{
					result.Add( entity, trustState );
				}
			}
			return result;
		}


		public void AddModTrust( Set<ModsTrustHash> hashes, ModsTrustTrustOrigin trustOrigin )
		{
			AddTrust( this.trustedHashes, hashes, trustOrigin );

		}
		

		public void AddModAuthorTrust( ModsTrustSignerIdentity author, ModsTrustTrustOrigin trustOrigin )
		{
			AddTrust( this.trustedSigners, author, trustOrigin );
		}


		public void RevokeModTrust( Set<ModsTrustHash> hashes )
		{
			RevokeTrust( this.trustedHashes, hashes );
		}


		public void RevokeModAuthorTrust( ModsTrustSignerIdentity author )
		{
			// Removing an author that has no entry does nothing.
			this.trustedSigners.Remove( author );
		}


		/// <summary>
		/// Indexer assignment replaces any existing state, so adding trust again resets the entry
		/// to user-trusted with the new origin.
		/// </summary>
		private static void AddTrust<T>( Dictionary<T, ModTrustState> store, T entity, ModsTrustTrustOrigin origin )
		{
			store[entity] = ModTrustState.CreateUserTrusted( origin );
		}


		private static void AddTrust<T>( Dictionary<T, ModTrustState> store, Set<T> entities, ModsTrustTrustOrigin origin )
		{
			foreach (T entity in entities)
			{
				AddTrust( store, entity, origin );
			}
		}


		private static void RevokeTrust<T>( Dictionary<T, ModTrustState> store, Set<T> entities )
		{
			foreach (T entity in entities)
			{
				store.Remove( entity );
			}
		}

		/// <summary>
		/// Each queried entity takes its state from the query result, or the default state if the
		/// result lacks it. For anonymous users that state is combined with the currently stored
		/// one. Default states are removed instead of stored. Example: query {A, B}, result holds A
		/// as trusted: A is stored as trusted, B falls to default and any old entry for B is
		/// removed.
		/// </summary>
		private static void UpdateWithQueryResult<T>( IDictionary<T, ModTrustState> store, Set<T> query, Dictionary<T, ModTrustState> queryResult, bool isAnonymous )
		{
			foreach (T entity in query)
			{
				ModTrustState state;
				if (!queryResult.TryGetValue( entity, out state ))
				{
					state = ModTrustState.CreateDefault();
				}
				if (isAnonymous)
				{
					ModTrustState currentState;
					if (!store.TryGetValue( entity, out currentState ))
					{
						currentState = ModTrustState.CreateDefault();
					}
					state = state.CombineWithCurrentStateForAnonymousUser( currentState );
				}
				if (!state.IsDefault())
				{
					store[entity] = state;
				}
				else
				{
					store.Remove( entity );
				}
			}
		}


		public void UpdateWithQueryResult( TrustQuery trustQuery, TrustedEntities queryResult, bool isAnonymous )
		{
			// Signers and hashes are merged independently; entities not named in the query keep
			// their current states.
			UpdateWithQueryResult( this.TrustedSigners, trustQuery.Signers, queryResult.TrustedSigners, isAnonymous );
			UpdateWithQueryResult( this.TrustedHashes, trustQuery.Hashes, queryResult.TrustedHashes, isAnonymous );
		}


		public static TrustedEntities CreateEmpty()
		{
			return new TrustedEntities( new Dictionary<ModsTrustHash, ModTrustState>(), new Dictionary<ModsTrustSignerIdentity, ModTrustState>() );
		}


		/// <summary>
		/// The element paths start at the TrustedEntities element, so the node passed in is its
		/// parent, the level at which Write emits that element. If two elements yield equal keys,
		/// Dictionary.Add throws.
		/// </summary>
		public static TrustedEntities Read( XmlNode trustedEntitiesElement )
		{
			var trustedHashes = new Dictionary<ModsTrustHash, ModTrustState>();
			foreach (XmlElement trustedHashElement in trustedEntitiesElement.SelectElements( "TrustedEntities/TrustedHashes/TrustedHash" ))
			{
				string hashString = trustedHashElement.ReadAttribute( "Hash", string.Empty );
				ModTrustState trustState = ModTrustState.Read( trustedHashElement );
				trustedHashes.Add( ModsTrustHash.FromHashString( hashString ), trustState );
			}

			var trustedSigners = new Dictionary<ModsTrustSignerIdentity, ModTrustState>();
			foreach (XmlElement trustedSignerElement in trustedEntitiesElement.SelectElements( "TrustedEntities/TrustedUsers/TrustedUser" ))
			{
				var trustedUser = ModsTrustUserSignerIdentity.Read( trustedSignerElement );
				ModTrustState trustState = ModTrustState.Read( trustedSignerElement );
				trustedSigners.Add( trustedUser, trustState );
			}

			// Certificate signers go into the same signer dictionary as user signers.
			foreach (XmlElement trustedSignerElement in trustedEntitiesElement.SelectElements( "TrustedEntities/TrustedCertificates/TrustedCertificate" ))
			{
				string encodedCertificate = trustedSignerElement.ReadAttribute( "Certificate", string.Empty );
				ModTrustState trustState = ModTrustState.Read( trustedSignerElement );
				trustedSigners.Add( new ModsTrustCertificateSignerIdentity( encodedCertificate ), trustState );
			}

			return new TrustedEntities( trustedHashes, trustedSigners );
		}


		public void Write( XmlWriter xmlWriter )
		{
			xmlWriter.WriteStartElement( "TrustedEntities" );

			xmlWriter.WriteStartElement( "TrustedHashes" );
			foreach (var keyValuePair in this.trustedHashes)
			{
				var trustedHash = keyValuePair.Key;
				ModTrustState state = keyValuePair.Value;
				xmlWriter.WriteStartElement( "TrustedHash" );
				xmlWriter.WriteAttributeString( "Hash", trustedHash.HashString );
				state.Write( xmlWriter );
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();

			// Signers are split by identity kind through Visit, so users and certificates are
			// written in separate sections.
			var trustedUsers = new Dictionary<ModsTrustUserSignerIdentity, ModTrustState>();
			var trustedCertificates = new Dictionary<ModsTrustCertificateSignerIdentity, ModTrustState>();
			foreach (var keyValuePair in this.trustedSigners)
			{
				var signerIdentity = keyValuePair.Key;
				ModTrustState state = keyValuePair.Value;
				signerIdentity.Visit( userIdentity =>
				{
					trustedUsers.Add( userIdentity, state );
				}, certificateIdentity => 
				{
					trustedCertificates.Add( certificateIdentity, state );
				} );
			}

			xmlWriter.WriteStartElement( "TrustedUsers" );
			foreach (var entry in trustedUsers)
			{
				var trustedSigner = entry.Key;
				ModTrustState state = entry.Value;
				xmlWriter.WriteStartElement( "TrustedUser" );
				trustedSigner.Write( xmlWriter );
				state.Write( xmlWriter );
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement( "TrustedCertificates" );
			foreach (var entry in trustedCertificates)
			{
				var trustedSigner = entry.Key;
				ModTrustState state = entry.Value;
				xmlWriter.WriteStartElement( "TrustedCertificate" );
				// Certificate identities are written as their encoded certificate, the same
				// attribute value that Read passes to the ModsTrustCertificateSignerIdentity
				// constructor.
				xmlWriter.WriteAttributeString( "Certificate", trustedSigner.EncodedCertificate );
				state.Write( xmlWriter );
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();

			xmlWriter.WriteEndElement();
		}
	}
}
