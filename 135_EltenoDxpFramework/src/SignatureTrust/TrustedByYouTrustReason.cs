using System.Xml;
using Elteno.Dxp.Framework.Properties;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// Trust the user gave the author themselves (TypeId "User"); it never counts as admin or self
	/// trust.
	/// </summary>
	internal sealed class TrustedByYouTrustReason : TrustReason
	{
		public TrustedByYouTrustReason()
		{
		}

		public TrustedByYouTrustReason(XmlElement element) : base(element)
		{
		}

		public override bool IsTrustedByAdmin => false;

		public override bool IsSelfTrust => false;

		public override bool IsUserTrust => true;

		/// <summary>
		/// A null origin means a decision made online; otherwise the text names the user and server
		/// host the offline entry came from.
		/// </summary>
		public override string GetTooltip(TrustOrigin origin)
		{
			if (origin == null)
				return Resources.UserModTrustTooltip;

			return string.Format(Resources.UserModTrustOfflineTooltip, origin.UserName, origin.ServerHost);
		}

		public override string GetAuthoredByTooltip(TrustOrigin trustOrigin, EntityMetaData metaData)
		{
			if (trustOrigin == null)
				return Resources.UserModTrustAuthoredByTooltip;

			return string.Format(Resources.UserModTrustOfflineAuthoredByTooltip, trustOrigin.UserName, trustOrigin.ServerHost);
		}

		protected override void WriteCore(XmlWriter xmlWriter)
		{
			xmlWriter.WriteAttributeString("TypeId", "User");
		}
	}
}
