/*
 * Supplies the base metadata type with the resource strings for external actions, and builds the
 * view metadata and the server property dictionary from the name, icon and description. Each
 * override just returns one resource string, so all wording for this entity kind is changed in the
 * resources and not here. The description is kept only in this class, and it is the part that
 * makes the output differ from the mod variant.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.ModTrust;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.SignatureTrust
{
    /// <summary>
    /// Store a external action entities meta data information.
    /// </summary>
    internal sealed class ExternalActionEntityMetaData : EntityMetaData
    {
        /// <summary>
        /// Name and icon go to the base class; the description is kept here because both
        /// ViewEntityMetaData and ServerProperties need it.
        /// </summary>
        public ExternalActionEntityMetaData(string name, string? icon, string description)
            : base(name, icon)
        {
            this.description = description;
        }

        /// <summary>
        /// Shown as a review tooltip when the external action has no valid signature and therefore
        /// cannot be trusted.
        /// </summary>
        protected override string ReviewEntityNotValidSignatureCannotBeTrustedTooltip
        {
            get
            {
               return Properties.Resources.ReviewExternalActionNotValidSignatureCannotBeTrusted;
            }
        }

        protected override string ReviewInsecureEntityCannotBeTrustedTooltip
        {
            get
            {
                return Properties.Resources.ReviewInsecureExternalActionCannotBeTrustedTooltip;
            }
        }


        /// <summary>
        /// Returns the same resource as ReviewEntityBlockedByAdministratorTooltip, so editing that
        /// resource changes the header and the tooltip together.
        /// </summary>
        protected override string ReviewEntityBlockedByAdministratorHeader
        {
            get
            {
                return Properties.Resources.ReviewExternalActionBlockedByAdministrator;
            }
        }

        protected override string ReviewEntityBlockedByAdministratorTooltip
        {
            get
            {
                return Properties.Resources.ReviewExternalActionBlockedByAdministrator;
            }
        }

        /// <summary>
        /// Shares its resource with ReviewEntityAuthorBlockedByAdministratorTooltip, so the header
        /// and tooltip for an author blocked by the administrator always read the same.
        /// </summary>
        protected override string ReviewEntityAuthorBlockedByAdministratorHeader
        {
            get
            {
                return Properties.Resources.ReviewExternalActionAuthorBlockedByAdministrator;
            }
        }

        protected override string ReviewEntityAuthorBlockedByAdministratorTooltip
        {
            get
            {
                return Properties.Resources.ReviewExternalActionAuthorBlockedByAdministrator;
            }
        }

        /// <summary>
        /// Header for an insecurely signed action; it is paired with the separate tooltip resource
        /// returned by ReviewInsecureEntityCannotBeTrustedTooltip.
        /// </summary>
        protected override string ReviewInsecureEntityHeader
        {
            get
            {
                return Properties.Resources.ReviewInsecureExternalActionCannotBeTrustedHeader;
            }
        }
 
        /// <summary>
        /// The plain review header; the unsigned and invalid variants that follow are separate
        /// resources.
        /// </summary>
        protected override string ReviewEntityHeader
        {
            get
            {
                return Properties.Resources.ReviewExternalActionHeader;
            }
        }

        protected override string ReviewUnsignedEntityHeader
        {
            get
            {
                return Properties.Resources.ReviewUnsignedExternalActionHeader;
            }
        }

        protected override string ReviewInvalidEntityHeader
        {
            get
            {
                return Properties.Resources.ReviewInvalidExternalActionHeader;
            }
        }

        /// <summary>
        /// The ManageTrustDetails properties give the detailed text for each blocked or
        /// self-authored case, one resource per case.
        /// </summary>
        protected override string ManageTrustDetailsBlockedNotValidSignature
        {
            get
            {
                return Properties.Resources.ManageTrust_Details_ExternalAction_BlockedNotValidSignature;
            }
        }

        protected override string ManageTrustDetailsBlockedInsecureSignature
        {
            get
            {
                return Properties.Resources.ManageTrust_Details_ExternalAction_BlockedInsecureSignature;
            }
        }

        protected override string ManageTrustDetailsBlacklisted
        {
            get
            {
                return Properties.Resources.ManageTrust_Details_ExternalAction_Blacklisted;
            }
        }

        protected override string ManageTrustDetailsAuthoredByYourself
        {
            get
            {
                return Properties.Resources.ManageTrust_Details_ExternalAction_AuthoredByYourself;
            }
        }
        /// <summary>
        /// Builds a new TrustViewEntityMetaData on every read, passing the real description,
        /// whereas the mod variant passes an empty one.
        /// </summary>
        public override TrustViewEntityMetaData ViewEntityMetaData
        {
            get
            {
                string typeShortName = Elteno.Dxp.Framework.Properties.Resources.ManageTrust_Type_ExternalAction;
                return new TrustViewEntityMetaData(Name, Icon, this.description, typeShortName);
            }
        }

        /// <summary>
        /// Returns a fresh dictionary on each access, so a caller that adds or removes keys does
        /// not affect later reads.
        /// </summary>
        public override Dictionary<string, string> ServerProperties
        {
            get
            {
                // Sends only the keys "name" and "description"; the icon is not included.
                var dictionary = new Dictionary<string, string>
                {
                    { "name", this.Name },
                    { "description", this.description }
                };

                return dictionary;
            }
        }

        readonly string description;
    }
}
