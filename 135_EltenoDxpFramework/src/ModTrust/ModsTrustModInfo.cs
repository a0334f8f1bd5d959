/*
 * Describes a mod's trust state for display and JSON, built only through named factories that fix
 * which flags go with each case. Trusted results carry no review header or tooltip. Blocked and
 * signature-failure results are untrusted and cannot be toggled, while untrusted and
 * offline-blocked results can be toggled and take their header from CreateReviewModHeaderText.
 * Only CreateBlocked and CreateBlockedOffline mark the mod hash as blocked.
 */
using System;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.ModTrust
{
	internal sealed class ModsTrustModInfo : ModsTrustInfo
	{
		private readonly string statusMessage;
		private readonly string reviewModHeaderText;
		private readonly string reviewModTrustButtonTooltip;
		private readonly bool isModHashBlocked;
		/// <summary>
		/// isModHashBlocked has no property and reaches JSON only through AddToBundle.
		/// </summary>
		private ModsTrustModInfo(bool isTrusted, bool canToggleTrust, string detailedMessage, string statusMessage, string reviewModHeaderText,
			string reviewModTrustButtonTooltip,bool isModHashBlocked)
			: base(isTrusted, canToggleTrust, detailedMessage)
		{
			this.statusMessage = statusMessage;
			this.reviewModHeaderText = reviewModHeaderText;
			this.reviewModTrustButtonTooltip = reviewModTrustButtonTooltip;
			this.isModHashBlocked = isModHashBlocked;
		}

		public static ModsTrustModInfo CreateTrusted(bool canToggleTrust, string detailedMessage, string statusMessage)
		{
			return new ModsTrustModInfo(true, canToggleTrust, detailedMessage, statusMessage, null, null, false);
		}

		public static ModsTrustModInfo CreateBlockedInsecureSignature(string detailedMessage, string statusMessage, string reviewModHeaderText, string reviewModTrustButtonTooltip)
		{
			return new ModsTrustModInfo(false, false, detailedMessage, statusMessage, reviewModHeaderText, reviewModTrustButtonTooltip, false);
		}

		public static ModsTrustModInfo CreateUntrustedNoValidSignatureWhenSignatureRequired(string detailedMessage, string statusMessage, string reviewModHeaderText, string reviewModTrustButtonTooltip)
		{
			return new ModsTrustModInfo(false, false, detailedMessage, statusMessage, reviewModHeaderText, reviewModTrustButtonTooltip, false);
		}

		/// <summary>
		/// Uses the same resource text for both the header and the tooltip.
		/// </summary>
		public static ModsTrustModInfo CreateAuthorBlocked(string detailedMessage, string statusMessage)
		{
			string header = Resources.ReviewAuthorBlockedByAdministrator;
			string toggleTooltip = Resources.ReviewAuthorBlockedByAdministrator;
			return new ModsTrustModInfo(false, false, detailedMessage, statusMessage, header, toggleTooltip, false);
		}

		/// <summary>
		/// Uses the same resource text for both the header and the tooltip, and marks the hash as
		/// blocked.
		/// </summary>
		public static ModsTrustModInfo CreateBlocked(string detailedMessage, string statusMessage)
		{
			string header = Resources.ReviewModBlockedByAdministrator;
			string toggleTooltip = Resources.ReviewModBlockedByAdministrator;
			return new ModsTrustModInfo(false, false, detailedMessage, statusMessage, header, toggleTooltip, true);
		}

		/// <summary>
		/// Unlike CreateBlocked, this lets the user toggle trust and sets no tooltip.
		/// </summary>
		public static ModsTrustModInfo CreateBlockedOffline(string detailedMessage, string statusMessage, string authorName, string modName, SignatureStatus signatureStatus)
		{
			string header = CreateReviewModHeaderText(signatureStatus, authorName, modName);
			return new ModsTrustModInfo(false, true, detailedMessage, statusMessage, header, null, true);
		}

		/// <summary>
		/// Valid passes the mod name and then the author name to the format, while Unsigned and
		/// Invalid use only the mod name. Any other enum value throws, and so does each factory
		/// that calls this.
		/// </summary>
		public static string CreateReviewModHeaderText(SignatureStatus signatureStatus, string authorName, string modName)
		{
			switch (signatureStatus)
			{
				case SignatureStatus.Valid:
					return string.Format(Resources.ReviewModHeader, modName, authorName);
				case SignatureStatus.Unsigned:
					return string.Format(Resources.ReviewUnsignedModHeader, modName);
				case SignatureStatus.Invalid:
					return string.Format(Resources.ReviewInvalidModHeader, modName);
				default:
					throw new InvalidOperationException("Unknown signature status " + signatureStatus);
			}
		}

		public static ModsTrustModInfo CreateUntrusted(string detailedMessage, string statusMessage, string authorName, string modName, SignatureStatus signatureStatus)
		{
			string header = CreateReviewModHeaderText(signatureStatus, authorName, modName);
			return new ModsTrustModInfo(false, true, detailedMessage, statusMessage, header, null, false);
		}

		/// <summary>
		/// Adds the status message and the hash-block flag after the base keys; the header and
		/// tooltip stay out of the bundle.
		/// </summary>
		protected override void AddToBundle(JsonBundle bundle)
		{
			bundle["Message"] = statusMessage;
			bundle["IsModHashBlocked"] = isModHashBlocked;
		}

		public string StatusMessage { get { return statusMessage; } }
		public string ReviewModHeaderText { get { return reviewModHeaderText; } }
		public string ReviewModTrustButtonTooltip { get { return reviewModTrustButtonTooltip; } }
	}
}
