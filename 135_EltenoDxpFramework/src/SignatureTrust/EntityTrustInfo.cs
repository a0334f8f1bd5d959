/*
 * Holds, immutably, what the trust UI shows for one entity: whether it is trusted, whether the
 * user may change that, the detailed and status messages, optional review header and tooltip
 * texts, and whether its hash is blocked. The constructor is private, so every instance comes from
 * a static factory, and each factory fixes the flag combination for its case. Only CreateTrusted
 * yields IsTrusted true. Only CreateBlocked and CreateBlockedOffline set IsEntityHashBlocked.
 * CreateBlockedOffline and CreateUntrusted always allow toggling, and CreateTrusted leaves that to
 * its caller.
 */
using Elteno.Dxp.Framework.ModTrust;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.SignatureTrust
{
    internal sealed class EntityTrustInfo
    {
        /// <summary>
        /// Takes the parameters in the same order as the fields, and the factories pass them
        /// positionally, so reordering them here silently swaps flags or texts in every factory.
        /// </summary>
        EntityTrustInfo(
            bool isTrusted,
            bool canToggleTrust,
            string detailedMessage,
            string statusMessage,
            string? reviewEntityHeaderText,
            string? reviewEntityTrustButtonTooltip,
            bool isEntityHashBlocked)
        {
            this.isTrusted = isTrusted;
            this.canToggleTrust = canToggleTrust;
            this.detailedMessage = detailedMessage;
            this.statusMessage = statusMessage;
            this.reviewEntityHeaderText = reviewEntityHeaderText;
            this.reviewEntityTrustButtonTooltip = reviewEntityTrustButtonTooltip;
            this.isEntityHashBlocked = isEntityHashBlocked;
        }

        /// <summary>
        /// The only factory that sets IsTrusted to true; both review texts stay null and the hash
        /// is never marked blocked.
        /// </summary>
        public static EntityTrustInfo CreateTrusted(bool canToggleTrust, string detailedMessage, string statusMessage)
        {
            return new EntityTrustInfo(
                true,
                canToggleTrust,
                detailedMessage,
                statusMessage,
                null,
                null,
                false);
        }

        /// <summary>
        /// Not trusted, not toggleable and not hash-blocked; the header is required here while the
        /// tooltip may be null.
        /// </summary>
        public static EntityTrustInfo CreateBlockedInsecureSignature(
            string detailedMessage,
            string statusMessage,
            string reviewEntityHeaderText,
            string? reviewEntityTrustButtonTooltip)
        {
            return new EntityTrustInfo(
                false,
                false,
                detailedMessage,
                statusMessage,
                reviewEntityHeaderText,
                reviewEntityTrustButtonTooltip,
                false);
        }

        /// <summary>
        /// Produces exactly the same flags as CreateBlockedInsecureSignature and
        /// CreateAuthorBlocked, so the resulting objects differ only in their texts, and here the
        /// header may be null while the tooltip is required.
        /// </summary>
        public static EntityTrustInfo CreateUntrustedNoValidSignatureWhenSignatureRequired(
            string detailedMessage,
            string statusMessage,
            string? reviewEntityHeaderText,
            string reviewEntityTrustButtonTooltip)
        {
            return new EntityTrustInfo(
                false,
                false,
                detailedMessage,
                statusMessage,
                reviewEntityHeaderText,
                reviewEntityTrustButtonTooltip,
                false);
        }

        /// <summary>
        /// Same flag combination as the other non-toggleable, non-hash-blocked factories; only the
        /// supplied texts mark this as the author-blocked case.
        /// </summary>
        public static EntityTrustInfo CreateAuthorBlocked(
            string detailedMessage,
            string statusMessage,
            string? reviewEntityHeaderText,
            string reviewEntityTrustButtonTooltip)
        {
            return new EntityTrustInfo(
                false,
                false,
                detailedMessage,
                statusMessage,
                reviewEntityHeaderText,
                reviewEntityTrustButtonTooltip,
                false);
        }

        /// <summary>
        /// Not toggleable, and IsEntityHashBlocked is set, which CreateBlockedInsecureSignature and
        /// CreateAuthorBlocked never set.
        /// </summary>
        public static EntityTrustInfo CreateBlocked(
            string detailedMessage,
            string statusMessage,
            string reviewEntityHeaderText,
            string reviewEntityTrustButtonTooltip)
        {
            return new EntityTrustInfo(
                false,
                false,
                detailedMessage,
                statusMessage,
                reviewEntityHeaderText,
                reviewEntityTrustButtonTooltip,
                true);
        }

        /// <summary>
        /// Unusual combination: the hash is marked blocked, yet CanToggleTrust is true, and the
        /// tooltip is always null.
        /// </summary>
        public static EntityTrustInfo CreateBlockedOffline(
            string detailedMessage,
            string statusMessage,
            string reviewEntityHeaderText)
        {
            return new EntityTrustInfo(
                false,
                true,
                detailedMessage,
                statusMessage,
                reviewEntityHeaderText,
                null,
                true);
        }

        /// <summary>
        /// Unlike the other factories, the review header is not passed in but computed by the
        /// metadata from the signature status and the optional author name; the tooltip is always
        /// null and toggling is allowed.
        /// </summary>
        public static EntityTrustInfo CreateUntrusted(
            string detailedMessage,
            string statusMessage,
            string? authorName,
            EntityMetaData metaData,
            SignatureStatus signatureStatus)
        {
            string reviewEntityHeaderText = metaData.CreateReviewEntityHeaderText(signatureStatus, authorName);
            return new EntityTrustInfo(
                false,
                true,
                detailedMessage,
                statusMessage,
                reviewEntityHeaderText,
                null,
                false);
        }

        public bool IsTrusted
        {
            get
            {
                return this.isTrusted;
            }
        }

        public bool CanToggleTrust
        {
            get
            {
                return this.canToggleTrust;
            }
        }

        public string DetailedMessage
        {
            get
            {
                return this.detailedMessage;
            }
        }

        public string StatusMessage
        {
            get
            {
                return this.statusMessage;
            }
        }

        public bool IsEntityHashBlocked
        {
            get
            {
                return this.isEntityHashBlocked;
            }
        }

        public string? ReviewEntityHeaderText
        {
            get
            {
                return this.reviewEntityHeaderText;
            }
        }

        public string? ReviewEntityTrustButtonTooltip
        {
            get
            {
                return this.reviewEntityTrustButtonTooltip;
            }
        }

        /// <summary>
        /// Each field is assigned once in the private constructor, so an instance never changes
        /// after a factory returns it.
        /// </summary>
        readonly bool isTrusted;
        readonly bool canToggleTrust;
        readonly string detailedMessage;
        readonly string statusMessage;
        readonly string? reviewEntityHeaderText;
        readonly string? reviewEntityTrustButtonTooltip;
        readonly bool isEntityHashBlocked;
    }
}
