/*
 * Supplies the base metadata type with mod-specific resource strings, and builds view metadata and
 * server properties from the mod's id, name, version and type. The id and version are used only by
 * ServerProperties. The type is used only to choose a display name, and that choice throws for any
 * type other than visualization and action mods.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.ModTrust;

namespace Elteno.Dxp.Framework.SignatureTrust
{
    internal sealed class ModEntityMetaData : EntityMetaData
    {
        /// <summary>
        /// Name and icon go to the base; the id, version and type are kept here for
        /// ServerProperties and TypeDisplayName.
        /// </summary>
        public ModEntityMetaData(string id, string? icon, string name, Version version, ModType type)
            : base(name, icon)
        {
            this.id = id;
            this.version = version;
            this.type = type;
        }

        protected override string ReviewEntityNotValidSignatureCannotBeTrustedTooltip
        {
            get
            {
                return Properties.Resources.ReviewModNotValidSignatureCannotBeTrusted;
            }
        }

        protected override string ReviewInsecureEntityCannotBeTrustedTooltip
        {
            get
            {
                return Properties.Resources.ReviewInsecureModCannotBeTrustedTooltip;
            }
        }

        /// <summary>
        /// Returns the same resource as the tooltip below, so the administrator-blocked header and
        /// tooltip cannot differ without splitting the resource.
        /// </summary>
        protected override string ReviewEntityBlockedByAdministratorHeader
        {
            get
            {
                return Properties.Resources.ReviewModBlockedByAdministrator;
            }
        }

        protected override string ReviewEntityBlockedByAdministratorTooltip
        {
            get
            {
                return Properties.Resources.ReviewModBlockedByAdministrator;
            }
        }

        /// <summary>
        /// Header and tooltip for a blocked author share one resource, just as in the external
        /// action variant.
        /// </summary>
        protected override string ReviewEntityAuthorBlockedByAdministratorHeader
        {
            get
            {
                return Properties.Resources.ReviewModAuthorBlockedByAdministrator;
            }
        }

        protected override string ReviewEntityAuthorBlockedByAdministratorTooltip
        {
            get
            {
                return Properties.Resources.ReviewModAuthorBlockedByAdministrator;
            }
        }

        /// <summary>
        /// Header for an insecurely signed mod; its tooltip comes from the separate resource
        /// returned by ReviewInsecureEntityCannotBeTrustedTooltip.
        /// </summary>
        protected override string ReviewInsecureEntityHeader
        {
            get
            {
                return Properties.Resources.ReviewInsecureModCannotBeTrustedHeader;
            }
        }

        protected override string ReviewEntityHeader
        {
            get
            {
                return Properties.Resources.ReviewModHeader;
            }
        }

        /// <summary>
        /// The unsigned and invalid headers are separate resources from the plain ReviewModHeader,
        /// so each signature state can read differently.
        /// </summary>
        protected override string ReviewUnsignedEntityHeader
        {
            get
            {
                return Properties.Resources.ReviewUnsignedModHeader;
            }
        }

        protected override string ReviewInvalidEntityHeader
        {
            get
            {
                return Properties.Resources.ReviewInvalidModHeader;
            }
        }

        /// <summary>
        /// Detailed text shown when the mod is blocked for lacking a valid signature; the sibling
        /// properties cover insecure signatures, blacklisting and self-authored mods.
        /// </summary>
        protected override string ManageTrustDetailsBlockedNotValidSignature
        {
            get
            {
                return Properties.Resources.ManageTrust_Details_Mod_BlockedNotValidSignature;
            }
        }

        protected override string ManageTrustDetailsBlockedInsecureSignature
        {
            get
            {
                return Properties.Resources.ManageTrust_Details_Mod_BlockedInsecureSignature;
            }
        }

        protected override string ManageTrustDetailsBlacklisted
        {
            get
            {
                return Properties.Resources.ManageTrust_Details_Mod_Blacklisted;
            }
        }

        protected override string ManageTrustDetailsAuthoredByYourself
        {
            get
            {
                return Properties.Resources.ManageTrust_Details_Mod_AuthoredByYourself;
            }
        }

        /// <summary>
        /// Maps the mod type to its display string; a new ModType value needs a case here, or every
        /// read of ViewEntityMetaData for such a mod throws.
        /// </summary>
        private string TypeDisplayName
        {
            get
            {
                switch (this.type)
                {
                    case ModType.Visualization:
                        return Properties.Resources.ManageTrust_Type_VisualizationMod;
                    case ModType.Action:
                        return Properties.Resources.ManageTrust_Type_ActionMod;
                    default:
                        // The exception names the type field and carries the offending value, so a
                        // log shows which ModType had no display string.
                        throw new ArgumentOutOfRangeException(nameof(this.type), this.type, string.Format("No display string exists for mod type {0}", this.type));
                }
            }
        }

        /// <summary>
        /// Passes an empty description, because mod metadata keeps none, and uses TypeDisplayName
        /// as the short type name.
        /// </summary>
        public override TrustViewEntityMetaData ViewEntityMetaData
        {
            get
            {
                return new TrustViewEntityMetaData(this.Name, this.Icon, string.Empty, this.TypeDisplayName);
            }
        }

        /// <summary>
        /// Builds a new dictionary on each read with the keys "id", "name" and "version";
        /// Version.ToString keeps only the components that were set, so new Version(1, 2) is sent
        /// as "1.2" and new Version(1, 2, 3) as "1.2.3".
        /// </summary>
        public override Dictionary<string, string> ServerProperties
        {
            get
            { 
                var dictionary = new Dictionary<string, string>
            {
                { "id", this.id },
                { "name", this.Name },
                { "version", this.version.ToString() }
            };

                return dictionary;
            }
        }


        readonly string id;
        readonly Version version;
        readonly ModType type;
    }
}
