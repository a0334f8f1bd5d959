using System;
using System.Collections.Generic;

using Elteno.Dxp.Framework.Properties;

namespace Elteno.Dxp.Framework.SignatureTrust
{
    /// <summary>
    /// Base for the names, icons and trust messages of one kind of entity. Subclasses supply
    /// localized format strings, and this class fills them in and builds EntityTrustInfo for each
    /// trust outcome.
    /// </summary>
    internal abstract class EntityMetaData
    {
        private readonly string name;
        private readonly string icon;

        internal EntityMetaData(string name, string icon)
        {
            this.name = name;
            this.icon = icon;
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public string Icon
        {
            get
            {
                return icon;
            }
        }

        /// <summary>
        /// This string will contain a suggestion that a signature is invalid instead of claiming it. Output may be provided to Elteno admins.
        /// </summary>
        protected abstract string ReviewEntityNotValidSignatureCannotBeTrustedTooltip { get; }
        /// <summary>
        /// This string will contain a suggestion that a signature is using SHA1. Output may be provided to Elteno admins.
        /// </summary>
        protected abstract string ReviewInsecureEntityHeader { get; }
        /// <summary>
        /// This string will contain a suggestion that a signature is using SHA1. Output may be provided to Elteno admins.
        /// </summary>
        protected abstract string ReviewInsecureEntityCannotBeTrustedTooltip { get; }

        /// <summary>
        /// This indicates an author/signer is blocked. Output may be provided to Elteno admins.
        /// </summary>
        protected abstract string ReviewEntityAuthorBlockedByAdministratorHeader { get; }

        /// <summary>
        /// This indicates an author/signer is blocked. Output may be provided to Elteno admins.
        /// </summary>
        protected abstract string ReviewEntityAuthorBlockedByAdministratorTooltip { get; }

        /// <summary>
        /// This indicates that an entity is blocked. Output may be provided to Elteno admins.
        /// </summary>
        protected abstract string ReviewEntityBlockedByAdministratorHeader { get; }

        /// <summary>
        /// This indicates that an entity is blocked. Output may be provided to Elteno admins.
        /// </summary>
        protected abstract string ReviewEntityBlockedByAdministratorTooltip { get; }

        /// <summary>
        /// Will be suffixed with a tooltip, in the situation where the currently logged in user is trusting the entity from the signer, perhaps temporarily.
        /// </summary>
        protected abstract string ReviewEntityHeader { get; }

        /// <summary>
        /// Will be suffixed with "To trust the entity and author, you must sign it with a valid certificate."
        /// </summary>
        protected abstract string ReviewUnsignedEntityHeader { get; }

        /// <summary>
        /// Will be suffixed with "To trust, the entity must be unchanged from when it was signed."
        /// </summary>
        protected abstract string ReviewInvalidEntityHeader { get; }

        /// <summary>
        /// The entity must be signed in order to be trusted.
        /// </summary>
        protected abstract string ManageTrustDetailsBlockedNotValidSignature { get; }

        /// <summary>
        /// This string will contain a suggestion that a signature is using SHA1. Output may be provided to Elteno admins.
        /// </summary>
        protected abstract string ManageTrustDetailsBlockedInsecureSignature { get; }

        /// <summary>
        /// This indicates a block is in place by an admin. It is sent to Elteno admins but not shared with users to avoid leaking policy details.
        /// </summary>
        protected abstract string ManageTrustDetailsBlacklisted { get; }

        /// <summary>
        /// Indicates the further detail.
        /// </summary>
        protected abstract string ManageTrustDetailsAuthoredByYourself { get; }

        public abstract Dictionary<string, string> ServerProperties { get; }
        public abstract TrustViewEntityMetaData ViewEntityMetaData { get; }
        /// <summary>
        /// Formats the header with the entity name as {0}; only the Signed case also passes the
        /// author as {1}, so only ReviewEntityHeader may use {1}.
        /// </summary>
        public string CreateReviewEntityHeaderText(SignatureStatus signatureStatus, string authorName)
        {
            switch (signatureStatus)
            {
                case SignatureStatus.Unsigned:
                    return string.Format(ReviewUnsignedEntityHeader, name);

                case SignatureStatus.Invalid:
                    return string.Format(ReviewInvalidEntityHeader, name);

                case SignatureStatus.Signed:
                    return string.Format(ReviewEntityHeader, name, authorName);

                default:
                    // Any new SignatureStatus value must be added here or building the header text
                    // throws.
                    throw new InvalidOperationException("Unknown signature status " + signatureStatus);
            }
        }

        /// <summary>
        /// An editor was present, but the signature is not valid (could have been tampered with after  the signature was done)
        /// or not signed but a signature is required.
        /// </summary>
        /// <returns>Trust info details for the given case.</returns>
        public EntityTrustInfo CreateUntrustedNoValidSignatureWhenSignatureRequired()
        {
            // Unlike the other review headers, this one uses a shared resource format and not a
            // subclass-supplied one.
            return EntityTrustInfo.CreateUntrustedNoValidSignatureWhenSignatureRequired(ManageTrustDetailsBlockedNotValidSignature,
                Resources.ManageTrust_Message_Generic_BlockedNotValidSignature, 
                string.Format(Elteno.Dxp.Framework.Properties.Resources.ReviewNotValidSignatureCannotBeTrustedHeader, Name), 
                ReviewEntityNotValidSignatureCannotBeTrustedTooltip);
        }

        /// <summary>
        /// The editor was present and there was a valid signature, however it was not signed safely enough.
        /// </summary>
        /// <returns>Trust input details for the given case.</returns>
        public EntityTrustInfo CreateBlockedInsecureSignature()
        {
            return EntityTrustInfo.CreateBlockedInsecureSignature(ManageTrustDetailsBlockedInsecureSignature, Elteno.Dxp.Framework.Properties.Resources.ManageTrust_Message_Generic_BlockedInsecureSignature,
                   string.Format(ReviewInsecureEntityHeader, Name), ReviewInsecureEntityCannotBeTrustedTooltip);
        }

        /// <summary>
        /// The editor was present and the signature was valid, but the author/signer is blocked.
        /// </summary>
        /// <param name="detailedMessage">The admin blocked detail message.</param>
        /// <returns>Trust input details for the given case.</returns>
        public EntityTrustInfo CreateAuthorBlocked(string detailedMessage)
        {
            // For an author block, the admin detail comes from the caller, not from this class's
            // blacklist text.
            var logText = ReviewEntityAuthorBlockedByAdministratorHeader;
            var detailedTooltipText = ReviewEntityAuthorBlockedByAdministratorTooltip;
            return EntityTrustInfo.CreateAuthorBlocked(detailedMessage, Elteno.Dxp.Framework.Properties.Resources.ManageTrust_Message_Generic_AuthorBlacklisted,
                logText, detailedTooltipText);
        }

        /// <summary>
        /// This method handles the case when the entity was blocked for some reason other than the author being blocked.
        /// </summary>
        /// <param name="isOffline">If this client is offline.</param>
        /// <param name="trustOrigin">Trust origin.</param>
        /// <param name="authorName">Author name.</param>
        /// <param name="signatureStatus">Signature status.</param>
        /// <returns>Trust input details for the given case.</returns>
        public EntityTrustInfo CreateBlocked(bool isOffline, TrustOrigin trustOrigin, string authorName, SignatureStatus signatureStatus)
        {
            // With a trust origin, the detail names the server host; otherwise the subclass's
            // generic blacklist text is used.
            var detailedMessage = trustOrigin != null
                ? string.Format(Elteno.Dxp.Framework.Properties.Resources.ManageTrust_AuthorMessage_Generic_OfflineBlacklisted, trustOrigin.ServerHost) : ManageTrustDetailsBlacklisted;

            // Online blocks use the administrator-block header and tooltip. Offline blocks reuse
            // the review header for the signature status, which can throw for an unknown status.
            if (isOffline == false)
            {
                return CreateBlockedOnline(detailedMessage);
            }

            return CreateBlockedOffline(detailedMessage, authorName, signatureStatus);
        }

        private EntityTrustInfo CreateBlockedOffline(string detailedMessage, string authorName, SignatureStatus signatureStatus)
        {
            var reasonHeaderText = CreateReviewEntityHeaderText(signatureStatus, authorName);
            return EntityTrustInfo.CreateBlockedOffline(detailedMessage, Elteno.Dxp.Framework.Properties.Resources.ManageTrust_Message_Generic_Blacklisted, reasonHeaderText);
        }

        private EntityTrustInfo CreateBlockedOnline(string detailedMessage)
        {

            var logText = ReviewEntityBlockedByAdministratorHeader;

            var detailedTooltipText = ReviewEntityBlockedByAdministratorTooltip;

            return EntityTrustInfo.CreateBlocked(detailedMessage, Elteno.Dxp.Framework.Properties.Resources.ManageTrust_Message_Generic_Blacklisted, logText, detailedTooltipText);
        }

        /// <summary>
        /// Gets the "authored by yourself" tooltip.
        /// </summary>
        /// <returns>Authored by yourself tooltip.</returns>
        public string GetAuthoredByYourselfTooltip()
        {
            return ManageTrustDetailsAuthoredByYourself;
        }
    }
}
