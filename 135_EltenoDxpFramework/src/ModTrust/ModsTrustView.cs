/*
 * Builds the data for a mod trust screen from a sequence of mods. Create verifies each mod's
 * signature once and sorts the mod into one of three groups. Signed mods are grouped under their
 * signer, mods whose verification reported an error go to a separate list, and mods with neither a
 * verified signature nor an error are treated as unsigned. Every mod gets trust info from its
 * signature info, and each author gets author trust info once, when the first mod by that signer
 * is met.
 */
using Elteno.Dxp.Internal.Utilities.Collections;
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.ModTrust
{
    class ModsTrustView
    {
        readonly List<ModsTrustViewAuthor> authors;
        readonly List<ModsTrustViewInvalidSignatureMod> invalidSignatureMods;
        readonly List<ModsTrustViewUnsignedMod> unsignedMods;

        public ModsTrustView(
            List<ModsTrustViewAuthor> authors,
            List<ModsTrustViewInvalidSignatureMod> invalidSignatureMods,
            List<ModsTrustViewUnsignedMod> unsignedMods)
        {
            this.authors = authors;
            this.invalidSignatureMods = invalidSignatureMods;
            this.unsignedMods = unsignedMods;
        }

        public List<ModsTrustViewAuthor> Authors
        {
            get { return authors; }
        }

        public List<ModsTrustViewInvalidSignatureMod> InvalidSignatureMods
        {
            get { return invalidSignatureMods; }
        }

        public List<ModsTrustViewUnsignedMod> UnsignedMods
        {
            get { return unsignedMods; }
        }

        /// <summary>
        /// Signers are grouped by identity equality, so mods signed by equal identities share one
        /// author entry.
        /// </summary>
        public static ModsTrustView Create(
            ModsTrustService trustService,
            IEnumerable<ModsTrustViewModMetaData> mods)
        {
            var authors = new Dictionary<ModsTrustSignerIdentity, ModsTrustViewAuthor>();
            var invalidSignatureMods = new List<ModsTrustViewInvalidSignatureMod>();
            var unsignedMods = new List<ModsTrustViewUnsignedMod>();

            bool isOffline = trustService.IsOffline;

            foreach (var mod in mods)
            {
                ModsTrustSignatureInfo signatureInfo = mod.SignatureInfo;
                // A verified signature takes precedence; the error is only consulted when there is
                // none.
                ModsTrustSignatureVerificationResult signatureVerificationResult = signatureInfo.VerifySignature(trustService);
                ModsTrustVerifiedSignature verifiedSignature = signatureVerificationResult.VerifiedSignature;
                if (verifiedSignature != null)
                {
                    ModsTrustSignerInfo signerInfo = verifiedSignature.SignerInfo;
                    ModsTrustSignerIdentity signerIdentity = signerInfo.SignerIdentity;
                    ModsTrustViewAuthor author;
                    if (!authors.TryGetValue(signerIdentity, out author))
                    {
                        // The author's info comes from the service's stored state for the
                        // identity, built for the service's current online or offline mode.
                        ModsTrustAuthorInfo trustInfo = trustService
                            .GetModAuthorTrustStatus(signerIdentity)
                            .CreateAuthorTrustInfo(isOffline);

                        ModsTrustSignerDisplayInfo signerDisplayInfo = signerInfo.DisplayInfo;
                        // This list is handed to the author and then filled through
                        // author.SignedMods below, including for the first mod.
                        var signedMods = new List<ModsTrustViewSignedMod>();
                        author = new ModsTrustViewAuthor(
                            signerIdentity,
                            signerDisplayInfo,
                            trustInfo,
                            signedMods);
                        authors.Add(signerIdentity, author);
                    }

                    ModsTrustModInfo modTrustInfo = signatureInfo.GetModsTrustModInfo(trustService);

                    var signedMod = new ModsTrustViewSignedMod(mod, modTrustInfo, verifiedSignature);
                    author.SignedMods.Add(signedMod);
                }
                else
                {
                    ModsTrustSignatureVerificationError errorViewContext = signatureVerificationResult.Error;
                    // A result with neither a verified signature nor an error means the mod is
                    // unsigned.
                    if (errorViewContext != null)
                    {
                        ModsTrustModInfo trustInfo = signatureInfo.GetModsTrustModInfo(trustService);
                        var invalidSignatureMod = new ModsTrustViewInvalidSignatureMod(mod, trustInfo, errorViewContext);
                        invalidSignatureMods.Add(invalidSignatureMod);
                    }
                    else
                    {
                        ModsTrustModInfo trustInfo = signatureInfo.GetModsTrustModInfo(trustService);
                        var unsignedMod = new ModsTrustViewUnsignedMod(mod, trustInfo);
                        unsignedMods.Add(unsignedMod);
                    }
                }
            }

            // Authors are taken from the dictionary's values; no sort is applied.
            var authorsList = new List<ModsTrustViewAuthor>();
            foreach (var signer in authors)
            {
                authorsList.Add(signer.Value);
            }

            return new ModsTrustView(authorsList, invalidSignatureMods, unsignedMods);
        }
    }

    /// <summary>
    /// One signer with its display info, its author trust info and the signed mods grouped under
    /// it.
    /// </summary>
    sealed class ModsTrustViewAuthor
    {
        readonly ModsTrustSignerIdentity signerIdentity;
        readonly ModsTrustSignerDisplayInfo signerDisplayInfo;
        readonly ModsTrustAuthorInfo trustInfo;
        readonly List<ModsTrustViewSignedMod> signedMods;

        public ModsTrustViewAuthor(
            ModsTrustSignerIdentity signerIdentity,
            ModsTrustSignerDisplayInfo signerDisplayInfo,
            ModsTrustAuthorInfo trustInfo,
            List<ModsTrustViewSignedMod> signedMods)
        {
            this.signerIdentity = signerIdentity;
            this.signerDisplayInfo = signerDisplayInfo;
            this.trustInfo = trustInfo;
            this.signedMods = signedMods;
        }

        public ModsTrustSignerIdentity SignerIdentity
        {
            get { return signerIdentity; }
        }

        public ModsTrustSignerDisplayInfo SignerDisplayInfo
        {
            get { return signerDisplayInfo; }
        }

        public ModsTrustAuthorInfo TrustInfo
        {
            get { return trustInfo; }
        }

        public List<ModsTrustViewSignedMod> SignedMods
        {
            get { return signedMods; }
        }
    }

    sealed class ModsTrustViewInvalidSignatureMod : ModsTrustViewMod
    {
        readonly ModsTrustSignatureVerificationError error;

        public ModsTrustViewInvalidSignatureMod(
            ModsTrustViewModMetaData mod,
            ModsTrustModInfo trustInfo,
            ModsTrustSignatureVerificationError error) : base(mod, trustInfo)
        {
            this.error = error;
        }

        public ModsTrustSignatureVerificationError Error
        {
            get { return error; }
        }
    }

    /// <summary>
    /// Common part of every mod entry: its metadata and the trust info that Create computed for it.
    /// </summary>
    abstract class ModsTrustViewMod
    {
        readonly ModsTrustViewModMetaData metaData;
        readonly ModsTrustModInfo trustInfo;

        protected ModsTrustViewMod(
            ModsTrustViewModMetaData mod,
            ModsTrustModInfo trustInfo)
        {
            this.metaData = mod;
            this.trustInfo = trustInfo;
        }

        public ModsTrustViewModMetaData MetaData
        {
            get { return metaData; }
        }

        /// <summary>
        /// Read through the metadata's signature info on every access.
        /// </summary>
        public ModsTrustHash TrustHash
        {
            get { return metaData.SignatureInfo.TrustHash; }
        }

        public ModsTrustModInfo TrustInfo
        {
            get { return trustInfo; }
        }
    }

    /// <summary>
    /// Id, display name and signature info of one mod, as passed into Create.
    /// </summary>
    class ModsTrustViewModMetaData
    {
        readonly string id;
        readonly string name;
        readonly ModsTrustSignatureInfo signatureInfo;

        public ModsTrustViewModMetaData(
            string id,
            string name,
            ModsTrustSignatureInfo signatureInfo)
        {
            this.id = id;
            this.name = name;
            this.signatureInfo = signatureInfo;
        }

        public string Id
        {
            get { return id; }
        }

        public string Name
        {
            get { return name; }
        }

        public ModsTrustSignatureInfo SignatureInfo
        {
            get { return signatureInfo; }
        }
    }

    /// <summary>
    /// A signed mod together with the verified signature that placed it under its author.
    /// </summary>
    sealed class ModsTrustViewSignedMod : ModsTrustViewMod
    {
        readonly ModsTrustVerifiedSignature verifiedSignature;

        public ModsTrustViewSignedMod(
            ModsTrustViewModMetaData mod,
            ModsTrustModInfo trustInfo,
            ModsTrustVerifiedSignature verifiedSignature) : base(mod, trustInfo)
        {
            this.verifiedSignature = verifiedSignature;
        }

        public ModsTrustVerifiedSignature VerifiedSignature
        {
            get { return verifiedSignature; }
        }
    }

    /// <summary>
    /// Adds nothing to the base; the type alone marks the mod as unsigned.
    /// </summary>
    sealed class ModsTrustViewUnsignedMod : ModsTrustViewMod
    {
        public ModsTrustViewUnsignedMod(
            ModsTrustViewModMetaData mod,
            ModsTrustModInfo trustInfo) : base(mod, trustInfo)
        {
        }
    }
}
