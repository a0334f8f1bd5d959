/*
 * Models why a mod or its author is trusted and turns that into UI info. ModTrustReason is the
 * abstract base for one reason, read from and written to a TrustReason XML element. ModTrustState
 * bundles a list of reasons with a blacklist flag and an optional trust origin. It answers
 * blacklist and trust questions in a fixed precedence: blacklist first, then trust reasons, then
 * untrusted. From that it builds ModsTrustAuthorInfo or ModsTrustModInfo objects whose tooltips
 * join one line per reason, and no shown member changes a state once built: WithTrustOrigin and
 * CombineWithCurrentStateForAnonymousUser return new instances.
 */
using System.Linq;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Xml;
using System.Xml;

namespace Elteno.Dxp.Framework.ModTrust
{
    /// <summary>
    /// Base for one trust reason; its three flags let ModTrustState decide when toggling is locked
    /// and which reasons survive a merge for an anonymous user.
    /// </summary>
    abstract class ModTrustReason
    {
        public abstract bool IsTrustedByAdmin { get; }
        public abstract bool IsSelfTrust { get; }
        public abstract bool IsUserTrust { get; }

        public abstract string GetTooltip(ModsTrustTrustOrigin origin);
        public abstract string GetAuthoredByTooltip(ModsTrustTrustOrigin origin);

        /// <summary>
        /// Writes the reason's content inside the TrustReason element that Write opens. Read
        /// dispatches on a TypeId attribute of that element, so a round trip only succeeds if the
        /// output carries TypeId "User", "Group" or "Self".
        /// </summary>
        protected abstract void WriteCore(XmlWriter xmlWriter);

        protected ModTrustReason()
        {
        }

        /// <summary>
        /// Lets derived classes be built from XML through Read; the base itself takes nothing from
        /// the element.
        /// </summary>
        protected ModTrustReason(XmlElement element)
        {
        }

        public void Write(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("TrustReason");
            WriteCore(xmlWriter);
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Picks the concrete reason by exact, case-sensitive match on TypeId. A missing attribute
        /// reads as the empty string, which matches no case. So it ends in the XmlException just
        /// like an unknown value such as "user".
        /// </summary>
        public static ModTrustReason Read(XmlElement element)
        {
            string typeId = element.ReadAttribute("TypeId", string.Empty);
            if ("User" == typeId)
            {
                return new UserModTrustReason(element);
            }
            if ("Group" == typeId)
            {
                return new GroupModTrustReason(element);
            }
            if ("Self" == typeId)
            {
                return new SelfModTrustReason(element);
            }

            throw new XmlException();
        }
    }

    /// <summary>
    /// Trust status of a mod or an author: its reasons, a blacklist flag and an origin. When the
    /// origin is present it supplies the server host shown in blacklist tooltips, and it is passed
    /// to every reason's tooltip.
    /// </summary>
    sealed class ModTrustState
    {
        readonly System.Collections.Generic.List<ModTrustReason> trustReasons;
        readonly bool isBlacklisted;
        readonly ModsTrustTrustOrigin trustOrigin;

        public ModTrustState(System.Collections.Generic.List<ModTrustReason> trustReasons, bool isBlacklisted, ModsTrustTrustOrigin trustOrigin)
        {
            this.trustReasons = trustReasons;
            this.isBlacklisted = isBlacklisted;
            this.trustOrigin = trustOrigin;
        }

        /// <summary>
        /// Returns a state with a new origin; the new state shares the same reason list object
        /// rather than a copy.
        /// </summary>
        public ModTrustState WithTrustOrigin(ModsTrustTrustOrigin trustOrigin)
        {
            return new ModTrustState(trustReasons, isBlacklisted, trustOrigin);
        }

        /// <summary>
        /// Gives false with null info when blacklisted or when there are no reasons, else trusted
        /// info. The tooltip is each reason's authored-by text followed by a newline, so reasons A
        /// and B give A, newline, B, newline. The admin status message is chosen if at least one
        /// reason is admin-trusted.
        /// </summary>
        public bool IsAuthorTrusted(out ModsTrustModInfo trustInfo)
        {
            if (isBlacklisted)
            {
                trustInfo = null;
                return false;
            }

            if (trustReasons.Count == 0)
            {
                trustInfo = null;
                return false;
            }

            string tooltip = string.Concat(trustReasons.Select(reason => reason.GetAuthoredByTooltip(trustOrigin) + System.Environment.NewLine));
            string statusMessage = trustReasons.Any(reason => reason.IsTrustedByAdmin) ? Resources.ModTrustTrustedByAdminStatusMessage : Resources.ModTrustTrustedAuthoredStatusMessage;
            trustInfo = ModsTrustModInfo.CreateTrusted(false, tooltip, statusMessage);
            return true;
        }

        /// <summary>
        /// Writes a TrustState element holding the IsBlacklisted attribute with false as its
        /// default, a TrustReasons element that is written even when empty, and the origin only if
        /// it is set. Read uses false as the default for IsBlacklisted, so an omitted attribute
        /// reads back as not blacklisted.
        /// </summary>
        public void Write(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("TrustState");
            xmlWriter.WriteAttributeIfNotDefault("IsBlacklisted", isBlacklisted, false);

            xmlWriter.WriteStartElement("TrustReasons");
            foreach (var trustReason in trustReasons)
            {
                trustReason.Write(xmlWriter);
            }

            xmlWriter.WriteEndElement();

            if (trustOrigin != null)
            {
                trustOrigin.Write(xmlWriter);
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Expects a TrustState child under the given node. Reasons are read in document order from
        /// TrustReasons/TrustReason, and one unknown TypeId aborts the whole read with the
        /// XmlException from ModTrustReason.Read.
        /// </summary>
        public static ModTrustState Read(XmlNode entryElement)
        {
            XmlElement trustState = entryElement.SelectRequiredElement("TrustState");
            bool isBlacklisted = trustState.ReadAttribute("IsBlacklisted", false);

            var trustReasons = new System.Collections.Generic.List<ModTrustReason>();
            foreach (XmlElement trustReasonElement in trustState.SelectElements("TrustReasons/TrustReason"))
            {
                ModTrustReason reason = ModTrustReason.Read(trustReasonElement);
                trustReasons.Add(reason);
            }

            ModsTrustTrustOrigin trustOrigin = ModsTrustTrustOrigin.Read(trustState);
            return new ModTrustState(trustReasons, isBlacklisted, trustOrigin);
        }

        /// <summary>
        /// One user reason, not blacklisted, carrying the given origin.
        /// </summary>
        public static ModTrustState CreateUserTrusted(ModsTrustTrustOrigin origin)
        {
            return new ModTrustState(new System.Collections.Generic.List<ModTrustReason> { new UserModTrustReason() }, false, origin);
        }

        /// <summary>
        /// Self trust is built with no origin.
        /// </summary>
        public static ModTrustState CreateSelfTrusted()
        {
            return new ModTrustState(new System.Collections.Generic.List<ModTrustReason> { new SelfModTrustReason() }, false, null);
        }

        /// <summary>
        /// No reasons and not blacklisted, so IsDefault returns true for it.
        /// </summary>
        public static ModTrustState CreateDefault()
        {
            return new ModTrustState(new System.Collections.Generic.List<ModTrustReason>(), false, null);
        }

        /// <summary>
        /// True when the state says nothing, meaning not blacklisted and no reasons; the origin
        /// plays no part.
        /// </summary>
        public bool IsDefault()
        {
            return !isBlacklisted && trustReasons.Count == 0;
        }

        /// <summary>
        /// Author-level blacklist check. Offline, isOffline is passed as the second constructor
        /// argument, which CreateAuthorTrustInfo fills with canToggleTrust, and no lock message is
        /// set. Online, toggling is refused with a message. The tooltip names the origin's server
        /// host when an origin exists.
        /// </summary>
        public bool IsAuthorBlacklisted(bool isOffline, out ModsTrustAuthorInfo trustInfo)
        {
            if (isBlacklisted)
            {
                string tooltip = (trustOrigin != null) ? string.Format(Resources.ModTrustOfflineBlacklistedTooltip, trustOrigin.ServerHost) : Resources.ModTrustBlacklistedAuthorTooltip;
                string toggleTrustTooltip = isOffline ? null : Resources.ModTrustBlacklistedCannotToggleTrustMessage;
                trustInfo = new ModsTrustAuthorInfo(false, isOffline, tooltip, toggleTrustTooltip);
                return true;
            }

            trustInfo = null;
            return false;
        }

        /// <summary>
        /// Mod-level blacklist check. Offline it builds blocked-offline info that also carries
        /// author, mod name and signature status; online it builds plain blocked info. Callers may
        /// pass a null authorName.
        /// </summary>
        public bool IsModBlacklisted(bool isOffline, string authorName, string modName, SignatureStatus signatureStatus, out ModsTrustModInfo trustInfo)
        {
            if (isBlacklisted)
            {
                string tooltip = (trustOrigin != null) ? string.Format(Resources.ModTrustOfflineBlacklistedTooltip, trustOrigin.ServerHost) : Resources.ModTrustBlacklistedTooltip;
                trustInfo = isOffline ? ModsTrustModInfo.CreateBlockedOffline(tooltip, Resources.ModTrustBlacklistedStatusMessage, authorName, modName, signatureStatus) : ModsTrustModInfo.CreateBlocked(tooltip, Resources.ModTrustBlacklistedStatusMessage);
                return true;
            }

            trustInfo = null;
            return false;
        }

        /// <summary>
        /// Blacklist check that yields mod info with author-blocked wording;
        /// CreateTrustInfoForSignedMod calls it on the author's state.
        /// </summary>
        public bool IsAuthorBlacklisted(bool isOffline, string authorName, string modName, out ModsTrustModInfo trustInfo)
        {
            if (isBlacklisted)
            {
                string tooltip = (trustOrigin != null) ? string.Format(Resources.ModTrustOfflineAuthorBlacklistedTooltip, trustOrigin.ServerHost) : Resources.ModTrustAuthorBlacklistedTooltip;
                trustInfo = ModsTrustModInfo.CreateAuthorBlocked(tooltip, Resources.ModTrustAuthorBlacklistedStatusMessage);
                return true;
            }

            trustInfo = null;
            return false;
        }

        /// <summary>
        /// Builds author info in precedence order. A blacklisted author comes first. With no
        /// reasons the author is untrusted but can be toggled. Otherwise the author is trusted,
        /// with one tooltip line per reason.
        /// </summary>
        public ModsTrustAuthorInfo CreateAuthorTrustInfo(bool isOffline)
        {
            ModsTrustAuthorInfo trustInfo;
            if (IsAuthorBlacklisted(isOffline, out trustInfo))
            {
                return trustInfo;
            }

            if (trustReasons.Count == 0)
            {
                return new ModsTrustAuthorInfo(false, true, Resources.ModTrustUntrustedTooltip, null);
            }

            string tooltip = string.Concat(trustReasons.Select(reason => reason.GetTooltip(trustOrigin) + System.Environment.NewLine));

            bool canToggleTrust = true;
            string cannotToggleTrustTooltip = null;

            // Trust can only be locked online. Self trust is checked before admin trust, so a
            // state holding both kinds of reason shows the self-trust message.
            if (!isOffline)
            {
                if (trustReasons.Any(reason => reason.IsSelfTrust))
                {
                    canToggleTrust = false;
                    cannotToggleTrustTooltip = Resources.ModTrustSelfTrustCannotToggleTrustMessage;
                }
                else if (trustReasons.Any(reason => reason.IsTrustedByAdmin))
                {
                    canToggleTrust = false;
                    cannotToggleTrustTooltip = Resources.ModTrustTrustedByAdminCannotToggleTrustMessage;
                }
            }

            return new ModsTrustAuthorInfo(true, canToggleTrust, tooltip, cannotToggleTrustTooltip);
        }

        /// <summary>
        /// Called on the mod's own state with the author's state. The precedence is author
        /// blacklist, then mod blacklist, then author trust, then the mod's own reasons. For
        /// example, a trusted author with a blacklisted mod gives blocked info, because the mod
        /// check runs before the author trust check.
        /// </summary>
        public ModsTrustModInfo CreateTrustInfoForSignedMod(
            ModTrustState authorTrustState,
            ModsTrustService modsTrustService,
            string authorName,
            string modName)
        {
            bool isOffline = modsTrustService.IsOffline;

            ModsTrustModInfo blockedTrustInfo;
            if (authorTrustState.IsAuthorBlacklisted(isOffline, authorName, modName, out blockedTrustInfo))
            {
                return blockedTrustInfo;
            }

            if (IsModBlacklisted(isOffline, authorName, modName, SignatureStatus.Signed, out blockedTrustInfo))
            {
                return blockedTrustInfo;
            }

            ModsTrustModInfo trustInfo;
            if (authorTrustState.IsAuthorTrusted(out trustInfo))
            {
                return trustInfo;
            }

            return CreateTrustInfoForModWithUnknownOrUntrustedAuthor(modsTrustService, authorName, modName, SignatureStatus.Signed);
        }

        /// <summary>
        /// Decides from this state's own reasons, after the mod blacklist check has passed.
        /// </summary>
        public ModsTrustModInfo CreateTrustInfoForModWithUnknownOrUntrustedAuthor(
            ModsTrustService modsTrustService,
            string authorName,
            string modName,
            SignatureStatus signatureStatus)
        {
            bool isOffline = modsTrustService.IsOffline;

            ModsTrustModInfo modBlockedTrustInfo;
            if (IsModBlacklisted(isOffline, null, modName, signatureStatus, out modBlockedTrustInfo))
            {
                return modBlockedTrustInfo;
            }

            // With no reasons, a service that demands a valid signature and a mod that is not
            // Signed give info explaining why it cannot be trusted, with the mod name in the
            // header. Otherwise the mod gets a plain untrusted entry.
            if (trustReasons.Count == 0)
            {
                // Check if signature is required to trust a mod
                if (modsTrustService.RequireValidSignatureToAllowTrust && 
                    signatureStatus != SignatureStatus.Signed)
                {
                    return ModsTrustModInfo.CreateUntrustedNoValidSignatureWhenSignatureRequired(
                       Resources.ModTrustBlockedNotValidSignature,
                       Resources.ModTrustBlockedNotValidSignatureStatusMessage,
                       string.Format(Resources.ReviewNotValidSignatureCannotBeTrustedHeader, modName),
                       Resources.ReviewNotValidSignatureCannotBeTrusted);
                }

                return ModsTrustModInfo.CreateUntrusted(Resources.ModTrustUntrustedTooltip, Resources.ModTrustNotTrustedStatusMessage, authorName, modName, signatureStatus);
            }

            string tooltip = string.Concat(trustReasons.Select(reason => reason.GetTooltip(trustOrigin) + System.Environment.NewLine));
            // The first flag is true offline, or online when no reason is admin-trusted. Online
            // with one admin-trusted reason it is false.
            return ModsTrustModInfo.CreateTrusted(
                isOffline || trustReasons.All(trustReason => !trustReason.IsTrustedByAdmin),
                tooltip,
                Resources.ModTrustTrustedStatusMessage);
        }

        /// <summary>
        /// Merges states for an anonymous user. Admin-trusted reasons come from this state,
        /// user-trust reasons come from currentTrustState, and every other reason from either state
        /// is dropped. The blacklist flag and origin are taken from this state only.
        /// </summary>
        public ModTrustState CombineWithCurrentStateForAnonymousUser(ModTrustState currentTrustState)
        {
            var combinedTrustReasons = new System.Collections.Generic.List<ModTrustReason>();
            foreach (var trustReason in trustReasons)
            {
                if (trustReason.IsTrustedByAdmin)
                {
                    combinedTrustReasons.Add(trustReason);
                }
            }

            foreach (var trustReason in currentTrustState.trustReasons)
            {
                if (trustReason.IsUserTrust)
                {
                    combinedTrustReasons.Add(trustReason);
                }
            }

            return new ModTrustState(combinedTrustReasons, isBlacklisted, trustOrigin);
        }
    }
}
