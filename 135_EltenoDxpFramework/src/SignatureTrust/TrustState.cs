/*
 * Holds the trust known for one author or entity: a list of reasons, a blacklist flag and an
 * optional origin. It turns these into display info for authors and for signed or unsigned
 * entities. Every check looks at the blacklist first, so blacklisting wins over any reason, and a
 * state with no reasons counts as untrusted. Fields are readonly, so changes come as new states
 * from WithTrustOrigin or CombineWithCurrentStateForAnonymousUser. Write and Read round-trip the
 * state through a TrustState XML element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	internal sealed class TrustState
	{
		public TrustState(List<TrustReason> trustReasons, bool isBlacklisted, TrustOrigin trustOrigin)
		{
			// The list is stored as passed, not copied, so states built from one list share it.
			this.trustReasons = trustReasons;
			this.isBlacklisted = isBlacklisted;
			this.trustOrigin = trustOrigin;
		}
		/// <summary>
		/// The new state reuses this state's reason list and blacklist flag and swaps only the
		/// origin.
		/// </summary>
		public TrustState WithTrustOrigin(TrustOrigin trustOrigin)
		{
			return new TrustState(trustReasons, isBlacklisted, trustOrigin);
		}

		/// <summary>
		/// A blacklisted state or one with no reasons gives false with null info. Otherwise it
		/// gives true, and the info is built from every reason.
		/// </summary>
		public bool IsAuthorTrusted(out EntityTrustInfo trustInfo, EntityMetaData metaData)
		{
			if(isBlacklisted)
			{
				trustInfo = null;
				return false;
			}

			if(trustReasons.Count == 0)
			{
				trustInfo = null;
				return false;
			}

			// Example: with a group reason and a user reason, the tooltip has two lines, each
			// ending in a newline. One of them is admin trust, so the message is the
			// TrustedByAdmin text. Trust made here is created with false as its first argument.
			var tooltip = string.Concat(trustReasons.Select(reason => reason.GetAuthoredByTooltip(trustOrigin, metaData) + Environment.NewLine));
			var message = trustReasons.Any(reason => reason.IsTrustedByAdmin)
				? Resources.ManageTrust_Message_Generic_TrustedByAdmin
				:Resources.ManageTrust_Message_Generic_TrustedAuthor;
			trustInfo = EntityTrustInfo.CreateTrusted(false, tooltip, message);
			return true;
		}

		public void Write(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("TrustState");
			// The attribute is written only when true; Read's default of false restores the
			// omitted case.
			xmlWriter.WriteAttributeIfNotDefault("IsBlacklisted", isBlacklisted, false);
			xmlWriter.WriteStartElement("TrustReasons");
			foreach (TrustReason trustReason in trustReasons)
				trustReason.Write(xmlWriter);
			xmlWriter.WriteEndElement();
			// A null origin writes nothing, and Read leaves it to TrustOrigin.Read to decide what
			// an absent origin becomes.
			if(trustOrigin != null)
			  trustOrigin.Write(xmlWriter);
			xmlWriter.WriteEndElement();
		}

		public static TrustState Read(XmlNode entryElement)
		{
			XmlElement xmlElement = entryElement.SelectRequiredElement("TrustState");

			bool isBlacklisted = xmlElement.ReadAttribute("IsBlacklisted", false);
			List<TrustReason> trustReasons = new List<TrustReason>();
			TrustOrigin trustOrigin;

			// Reasons are read in document order, and one unrecognised TypeId makes the whole read
			// fail through TrustReason.Read.
			foreach(XmlElement xmlTrustReasonElement in xmlElement.SelectElements("TrustReasons/TrustReason"))
			{
				TrustReason trustReason = TrustReason.Read(xmlTrustReasonElement);
				trustReasons.Add(trustReason);
			}

			trustOrigin = TrustOrigin.Read(xmlElement);

			return new TrustState(trustReasons, isBlacklisted, trustOrigin);
		}

		public static TrustState CreateUserTrusted(TrustOrigin origin)
		{
			return new TrustState(new List<TrustReason>() { new TrustedByYouTrustReason() }, false, origin);
		}

		public static TrustState CreateSelfTrusted()
		{
			return new TrustState(new List<TrustReason> {new TrustInYourselfTrustReason()}, false, null);
		}

		public static TrustState CreateDefault()
		{
			return new TrustState(new List<TrustReason>(), false, null);
		}

		/// <summary>
		/// The origin is not considered, so a non-blacklisted state with no reasons counts as
		/// default whatever its origin.
		/// </summary>
		public bool IsDefault()
		{
			return !isBlacklisted && trustReasons.Count == 0;
		}

		public bool IsAuthorBlacklisted(bool isOffline, out AuthorTrustInfo trustInfo)
		{
			if (isBlacklisted)
			{
				// When an origin is set, the offline-blacklisted text is formatted with its
				// ServerHost; otherwise the generic blacklisted text is used.
				var message = (trustOrigin != null) ? string.Format(Resources.ManageTrust_AuthorMessage_Generic_OfflineBlacklisted, trustOrigin.ServerHost) : Resources.ManageTrust_AuthorMessage_Generic_BlacklistedAuthor;

				// Online, a tooltip says why the author cannot be toggled; offline, there is no
				// tooltip.
				var tooltip = isOffline ? null : Resources.ManageTrust_CannotToggleAuthor_Generic_Blacklisted;
				trustInfo = new AuthorTrustInfo(false, isOffline, message, tooltip);
				return true;
			}

			trustInfo = null;
			return false;
		}

		public bool IsModBlacklisted(bool isOffline, string authorName, EntityMetaData metaData, SignatureStatus signatureStatus, out EntityTrustInfo trustInfo)
		{
			if (isBlacklisted)
			{
				trustInfo = metaData.CreateBlocked(isOffline, trustOrigin, authorName, signatureStatus);
				return true;
			}

			trustInfo = null;
			return false;
		}

		/// <summary>
		/// Unlike the overload above, this one gives entity-level info.
		/// CreateTrustInfoForSignedEntity calls it on the author's state.
		/// </summary>
		public bool IsAuthorBlacklisted(EntityMetaData metaData, out EntityTrustInfo trustInfo)
		{
			if (isBlacklisted)
			{
				var message = (trustOrigin != null)
					? string.Format(Resources.ManageTrust_Details_Generic_OfflineAuthorBlacklisted, trustOrigin.ServerHost)
					: Resources.ManageTrust_Details_Generic_AuthorBlacklisted;
				trustInfo = metaData.CreateAuthorBlocked(message);
				return true;
			}

			trustInfo = null;
			return false;
		}

		/// <summary>
		/// Checks run in order: blacklisted, then no reasons (untrusted), then trusted with one
		/// tooltip line per reason.
		/// </summary>
		public AuthorTrustInfo CreateAuthorTrustInfo(bool isOffline)
		{
			AuthorTrustInfo blacklistTrustInfo;
			if (IsAuthorBlacklisted(isOffline, out blacklistTrustInfo))
				return blacklistTrustInfo;

			if (trustReasons.Count == 0)
				return new AuthorTrustInfo(false, true, Resources.ManageTrust_AuthorMessage_Generic_Untrusted, null);

			var tooltip = string.Concat(trustReasons.Select(reason => reason.GetTooltip(trustOrigin) + Environment.NewLine));

			bool isTrustToggable = true;
			string toggleTooltip = null;
			if (!isOffline)
			{
				// Self trust is checked before admin trust. Example: online with reasons [group,
				// self], the toggle tooltip is the SelfTrust text. Offline, trust stays toggleable
				// with no tooltip.
				if (trustReasons.Any(reason => reason.IsSelfTrust))
				{
					isTrustToggable = false;
					toggleTooltip = Resources.ManageTrust_CannotToggleAuthor_Generic_SelfTrust;
				}
				else if (trustReasons.Any(reason => reason.IsTrustedByAdmin))
				{
					isTrustToggable = false;
					toggleTooltip = Resources.ManageTrust_CannotToggleAuthor_Generic_TrustedByAdmin;
				}
			}


			return new AuthorTrustInfo(true, isTrustToggable, tooltip, toggleTooltip);
		}

		/// <summary>
		/// Called on the entity's state, with the author's state passed in. Order: author
		/// blacklisted, entity blacklisted, author trusted, then the entity's own reasons. Example:
		/// a trusted author with a blacklisted entity gives the blocked info.
		/// </summary>
		public EntityTrustInfo CreateTrustInfoForSignedEntity(TrustState authorTrustState, SignatureTrustService signatureTrustService, string authorName, EntityMetaData metaData)
		{
			EntityTrustInfo blockedTrustInfo;

			if (authorTrustState.IsAuthorBlacklisted(metaData, out blockedTrustInfo))
				return blockedTrustInfo;

			bool isOffline = signatureTrustService.IsOffline;

			if (IsModBlacklisted(isOffline, authorName, metaData, SignatureStatus.Signed, out blockedTrustInfo))
				return blockedTrustInfo;

			EntityTrustInfo trustedTrustInfo;
			if (authorTrustState.IsAuthorTrusted(out trustedTrustInfo, metaData))
				return trustedTrustInfo;

			return CreateTrustInfoForEntityWithUnknownOrUntrustedAuthor(signatureTrustService, authorName, metaData, SignatureStatus.Signed);
		}

		public EntityTrustInfo CreateTrustInfoForEntityWithUnknownOrUntrustedAuthor(SignatureTrustService signatureTrustService, string authorName, EntityMetaData metaData, SignatureStatus signatureStatus)
		{
			bool isOffline = signatureTrustService.IsOffline;

			EntityTrustInfo blockedTrustInfo;
			// Null is passed here, not authorName, to the blocked-info call.
			if (IsModBlacklisted(isOffline, null, metaData, signatureStatus, out blockedTrustInfo))
				return blockedTrustInfo;

			if (trustReasons.Count == 0)
			{
				// With no reasons, a signature that is not Signed blocks granting trust when
				// the service requires valid signatures.
				if (signatureTrustService.RequireValidSignatureToAllowTrust && signatureStatus != SignatureStatus.Signed)
					return metaData.CreateUntrustedNoValidSignatureWhenSignatureRequired();

				return EntityTrustInfo.CreateUntrusted(Resources.ManageTrust_AuthorMessage_Generic_Untrusted, Resources.ManageTrust_Message_Generic_NotTrusted, authorName, metaData, signatureStatus);
			}

			var message = string.Concat(trustReasons.Select(reason => reason.GetTooltip(trustOrigin) + Environment.NewLine));
			// Example: online with one admin reason the result is not toggleable. Offline it is
			// always toggleable.
			bool isToggable = isOffline || trustReasons.All(trustReason => !trustReason.IsTrustedByAdmin);
			return EntityTrustInfo.CreateTrusted(isToggable, message, Resources.ManageTrust_Message_Generic_Trusted);
		}

		/// <summary>
		/// Keeps admin reasons from this state and user reasons from currentTrustState, and takes
		/// the blacklist flag and origin from this state. Example: this [group, user] and current
		/// [user, self] give [group, current's user], dropping both self reasons.
		/// </summary>
		public TrustState CombineWithCurrentStateForAnonymousUser(TrustState currentTrustState)
		{
			List<TrustReason> combinedReasons = new List<TrustReason>();
			foreach (var trustReason in trustReasons)
			{
				if(trustReason.IsTrustedByAdmin)
					combinedReasons.Add(trustReason);
			}

			foreach (var trustReason in currentTrustState.trustReasons)
			{
				if(trustReason.IsUserTrust)
					combinedReasons.Add(trustReason);
			}

			return new TrustState(combinedReasons, isBlacklisted, trustOrigin);
		}

		private readonly List<TrustReason> trustReasons;
		private readonly bool isBlacklisted;
		private readonly TrustOrigin trustOrigin;
	}

}
