using System.Xml;
using Elteno.Dxp.Framework.Properties;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// Trust recorded because the user is the author (TypeId "Self"); it never counts as admin or
	/// user trust.
	/// </summary>
	internal sealed class TrustInYourselfTrustReason : TrustReason
	{
		public TrustInYourselfTrustReason()
		{
		}

		public TrustInYourselfTrustReason(XmlElement element) : base(element)
		{
		}

		public override bool IsTrustedByAdmin => false;

		public override bool IsSelfTrust => true;

		public override bool IsUserTrust => false;

		/// <summary>
		/// A null origin means a decision made online; otherwise the offline text is used.
		/// </summary>
		public override string GetTooltip(TrustOrigin origin)
		{
			if (origin == null)
				return Resources.SelfModTrustAuthorTooltip;

			return Resources.SelfModTrustOfflineAuthorTooltip;
		}

		/// <summary>
		/// Online, the entity kind's own "authored by yourself" text; offline, the text names the
		/// user and server host the entry came from.
		/// </summary>
		public override string GetAuthoredByTooltip(TrustOrigin trustOrigin, EntityMetaData metaData)
		{
			if (trustOrigin == null)
				return metaData.GetAuthoredByYourselfTooltip();

			return string.Format(Resources.SelfModTrustOfflineAuthoredByTooltip, trustOrigin.UserName, trustOrigin.ServerHost);
		}

		protected override void WriteCore(XmlWriter xmlWriter)
		{
			xmlWriter.WriteAttributeString("TypeId", "Self");
		}
	}
}
