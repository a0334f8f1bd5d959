/*
 * Holds a mod's signature bytes and its ASiC manifest, and converts them between ASiC-E zip
 * entries, binary serialization and trust results. TryRead and WriteToAsice handle the manifest
 * and signature entries of the container. Both verify methods first require the manifest digest to
 * equal the mod hash's digest; only then are the bytes handed to the service or the cache.
 * GetModsTrustModInfo builds on VerifySignature, so a digest mismatch there shows up as a blocked
 * insecure-signature state.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ModTrust
{
	[Immutable, NotPersisted, Serializable, FriendVisible( true )]
	internal sealed class SignatureBytesTrustSignature : ITrustSignature
	{
		public const string AsiceContainerEntryManifestXml = "META-INF/ASiCManifest.xml";
		public const string AsiceContainerEntrySignature = "META-INF/signature.p7s";
		public const string AsiceContainerEntryModZip = "mod.zip";

		private readonly byte[] signatureBytes;

		private readonly AsicManifest manifest;

		public SignatureBytesTrustSignature( byte[] bytes, AsicManifest manifest )
		{
			// Both parts are checked on construction, so the other members use them without null
			// checks.
			this.manifest = Robustness.ValidateNotNull( manifest );
			this.signatureBytes = Robustness.ValidateNotNull( bytes );
		}


		/// <summary>
		/// Deserialization constructor: reads the Base64 signature string and the manifest back
		/// under the same keys that GetObjectData writes.
		/// </summary>
		private SignatureBytesTrustSignature( SerializationInfo info, StreamingContext context )
		{
			this.signatureBytes = Convert.FromBase64String( info.GetString( "Signature" ) );
			this.manifest = (AsicManifest)info.GetValue("Manifest", typeof(AsicManifest));
		}


		public byte[] SignatureBytes
		{
			get { return this.signatureBytes; }
		}


		public string DigestValue
		{
			get { return this.manifest.DigestValue; }
		}


		public AsicManifest Manifest
		{
			get { return this.manifest; }
		}


		public void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			// The signature is stored as a Base64 string, which the constructor above reverses
			// with Convert.FromBase64String.
			info.AddValue( "Signature", Convert.ToBase64String( this.signatureBytes ) );
			info.AddValue( "Manifest", this.manifest );
		}


		public ModsTrustModInfo GetModsTrustModInfo( ModsTrustService modsTrustService, ModsTrustHash hash, ModsTrustMetaData metaData )
		{
			var signatureVerificationResult = VerifySignature( modsTrustService, hash );
			// A critical error blocks the mod whatever mod or author trust is stored. A digest
			// mismatch reported by VerifySignature is one such error.
			if (signatureVerificationResult?.Error?.SeverityLevel == ModsTrustSignatureVerificationError.Severity.Critical)
			{
				return ModsTrustModInfo.CreateBlockedInsecureSignature( 
					Properties.Resources.ModTrustBlockedInsecureSignatureTooltip,
					Properties.Resources.ModTrustBlockedInsecureSignatureStatusMessage,
					string.Format( Properties.Resources.ReviewInsecureModCannotBeTrustedHeader, metaData.Name ),
					Properties.Resources.ReviewInsecureModCannotBeTrusted );
			}
			
			ModTrustState modTrustState = modsTrustService.GetModTrustStatus( hash );

			ModsTrustVerifiedSignature verifiedSignature = signatureVerificationResult.VerifiedSignature;
			// Without a verified signature the author is unknown, so only the mod's own trust
			// state decides, with status Invalid.
			if (verifiedSignature == null)
			{
				return modTrustState.CreateTrustInfoForModWithUnknownOrUntrustedAuthor( modsTrustService, null, metaData.Name, SignatureStatus.Invalid );
			}

			// Otherwise the author's trust state, looked up by signer identity, is combined with
			// the mod's state, and the signer's display name is shown.
			ModTrustState modAuthorTrustState = modsTrustService.GetModAuthorTrustStatus( verifiedSignature.Identity );
			return modTrustState.CreateTrustInfoForSignedMod( modAuthorTrustState, modsTrustService, verifiedSignature.SignerInfo.DisplayInfo.DisplayName, metaData.Name );
		}


		public ModsTrustCachedVerifiedCertificate VerifyAndCacheSignature( ModsTrustSignatureVerificationCache signatureVerificationCache, ModsTrustHash hash )
		{
			// A signature over a different digest tells nothing about this hash, so nothing is
			// verified or cached and null is returned.
			if (!this.manifest.DigestValue.EqualsOrdinal( hash.DigestValue ))
				return null;

			ModsTrustCachedSignatureVerificationResult verificationResult = signatureVerificationCache.VerifySignature( this.signatureBytes, this.manifest );
			// Null when the cache result holds no verified signature.
			return verificationResult.CachedVerifiedSignature?.CachedVerifiedCertificate;
		}


		public ModsTrustSignatureVerificationResult VerifySignature( ModsTrustService modsTrustService, ModsTrustHash hash )
		{
			if (!this.manifest.DigestValue.EqualsOrdinal( hash.DigestValue ))
				return ModsTrustSignatureVerificationResult.CreateError( Properties.Resources.ModsTrustSignatureError, ModsTrustSignatureVerificationError.Severity.Critical );
			return modsTrustService.VerifySignature(this.signatureBytes, this.manifest);
		}


		public void WriteToAsice( ZipWriter asiceWriter )
		{
			// Writes the manifest and then the signature to the fixed META-INF paths that TryRead
			// looks for. Each entry stream is disposed before the next entry is opened.
			using (var stream = asiceWriter.Stream4Entry( AsiceContainerEntryManifestXml ))
			{
				byte[] manifestBytes = this.manifest.Bytes;
				stream.Write( manifestBytes, 0, manifestBytes.Length );
			}
			using (var stream = asiceWriter.Stream4Entry( AsiceContainerEntrySignature ))
			{
				stream.Write( this.signatureBytes, 0, this.signatureBytes.Length );
			}			
		}


		public static SignatureBytesTrustSignature TryRead( ZipReader zipReader )
		{
			// If the container has no signature entry, null is returned and the manifest entry is
			// not read.
			using (var stream = zipReader.Stream4Entry( AsiceContainerEntrySignature ))
			{
				if (stream != null)
				{
					byte[] bytes;
					using (var memoryStream = new MemoryStream())
					{
						// The whole signature entry is buffered into a byte array.
						bytes = stream.CopyContentTo( memoryStream ).ToArray();
					}
					AsicManifest manifest;
					using (var asiceManifestStream = zipReader.Stream4Entry( AsiceContainerEntryManifestXml ))
					{
						manifest = AsicManifest.Read( asiceManifestStream );
					}
					return new SignatureBytesTrustSignature( bytes, manifest );
				}
			}

			return null;
		}
	}
}
