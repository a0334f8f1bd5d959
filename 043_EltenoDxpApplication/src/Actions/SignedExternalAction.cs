/*
 * Pairs an external-action archive with a trust signature and decides, through a signature trust
 * service, whether the archive may be used. Trust is judged on SignatureInfo, which combines the
 * signature with the archive's content hash and metadata, so changing the archive bytes changes
 * what is checked. The pair can be written to and read from an ASiC-E zip container, where the
 * archive bytes sit under a fixed entry name. It serializes as just the signature and the archive,
 * with no trust result stored.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Persistence.FileFormat;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;
using log4net;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Actions
{
    [Serializable]
    [Immutable]
    [NotPersisted]
    internal sealed class SignedExternalAction : ISerializable, ISignedEntity
    {
        /// <summary>
        /// Entry name for the archive bytes inside the container;
        /// SignedExternalActionArchive.CreateSignature uses the same name in its manifest, so
        /// signing, writing and reading agree on it.
        /// </summary>
        public const string AsiceContainerEntryExternalAction = "external_action.zip";

        private readonly ITrustSignature signature;
        private readonly SignedExternalActionArchive signedExternalActionArchive;

        public SignedExternalAction(ITrustSignature signature, SignedExternalActionArchive signedExternalActionArchive)
        {
            this.signature = signature;
            this.signedExternalActionArchive = signedExternalActionArchive;
        }

        /// <summary>
        /// Constructor used for deserialization.
        /// </summary>
        private SignedExternalAction(SerializationInfo info, StreamingContext context)
        {
            signedExternalActionArchive = (SignedExternalActionArchive)info.GetValue("SignedExternalActionArchive", typeof(SignedExternalActionArchive));
            signature = (ITrustSignature)info.GetValue("Signature", typeof(ITrustSignature));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Signature", signature);
            info.AddValue("SignedExternalActionArchive", signedExternalActionArchive);
        }
        
        /// <summary>
        /// Gatekeeper for callers: returns null instead of the archive when the signature is not
        /// trusted, whereas the SignedExternalActionArchive property hands it out unchecked.
        /// </summary>
        public SignedExternalActionArchive GetTrustedExternalActionArchive(SignatureTrustService trustService)
        {
            if (!IsTrusted(trustService))
            {
                return null;
            }

            return signedExternalActionArchive;
        }

        public SignedExternalActionArchive SignedExternalActionArchive
        {
            get { return signedExternalActionArchive; }
        }

        #region ISignedEntity

        public bool IsTrusted(SignatureTrustService signatureTrustService)
        {
            return SignatureInfo.IsTrusted(signatureTrustService);
        }

        public SignatureInfo SignatureInfo
        {
            // A new SignatureInfo is built on each access from the signature, the archive's lazily
            // computed hash and its trust metadata, tagged as an information-flow entity with the
            // configurator role.
            get { return new SignatureInfo(signature, TrustHash, EntityType.InformationFlow, signedExternalActionArchive.GetTrustMetadata(), AuthorRole.Configurator); }
        }

        public Hash TrustHash
        {
            get { return signedExternalActionArchive.TrustHash; }
        }

        #endregion

        public void WriteAsiceZip(Stream stream)
        {
            // Only the raw archive bytes and the signature go into the container; the deserialized
            // content is rebuilt from those bytes when read.
            var asiceContainer = new AsicContainer(signedExternalActionArchive.ContentBytes, signature);
            asiceContainer.WriteAsiceZip(stream, AsiceContainerEntryExternalAction);
        }
        /// <summary>
        /// Returns null when the container cannot be read (its issues are logged as a warning) or
        /// when no archive can be built from its content. Any exception, including the
        /// ArgumentException thrown when no signature version matches, is logged and rethrown.
        /// </summary>
        internal static SignedExternalAction ReadFromAsice(PersistenceManager pm, Stream stream, string signatureVersion)
        {
            try
            {
                var result = AsicContainer.TryRead(stream, AsiceContainerEntryExternalAction);
                AsicContainer asic = result.AsicContainer;
                if (asic != null)
                {
                    SignedExternalActionArchive archive = SignedExternalActionArchive.Create(pm, asic.ContentBytes, signatureVersion);
                    return archive == null ? null : new SignedExternalAction(asic.Signature, archive);
                }
                Logger.Warn("Failed to read external actions: " + result.Issues.UnLines());
            }
            catch (Exception exception)
            {
                Logger.Error("Failed to read external action", exception);
                throw;
            }
            return null;
        }

        private static readonly ILog Logger = LogManager.GetLogger(typeof(SignedExternalActionArchive));
    }
}
