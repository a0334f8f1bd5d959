/*
 * Records trust that an administrator granted for a group, keeping only the group's display name.
 * The name comes from the constructor or from the element's "GroupName" attribute, and WriteCore
 * writes it back beside TypeId "Group". Both tooltips format the same resource string with that
 * name and ignore the origin and metadata they receive.
 */
using System.Xml;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// Trust an administrator gave the author for a group the user belongs to (TypeId "Group");
	/// the group's display name is kept with it.
	/// </summary>
	internal sealed class TrustedForGroupByAdminTrustReason : TrustReason
	{
		private readonly string groupDisplayName;

		public TrustedForGroupByAdminTrustReason(string groupDisplayName)
		{
			this.groupDisplayName = groupDisplayName;
		}

		public TrustedForGroupByAdminTrustReason(XmlElement element) : base(element)
		{
			this.groupDisplayName = element.ReadAttribute("GroupName", string.Empty);
		}

		public override bool IsTrustedByAdmin => true;

		public override bool IsSelfTrust => false;

		public override bool IsUserTrust => false;

		public override string GetTooltip(TrustOrigin origin)
		{
			return string.Format(Resources.TrustReason_TrustedForGroupByAdmin, this.groupDisplayName);
		}

		public override string GetAuthoredByTooltip(TrustOrigin trustOrigin, EntityMetaData metaData)
		{
			return string.Format(Resources.TrustReason_TrustedForGroupByAdmin, this.groupDisplayName);
		}

		protected override void WriteCore(XmlWriter xmlWriter)
		{
			xmlWriter.WriteAttributeString("TypeId", "Group");
			// A null name is written as an empty attribute, so an instance read back from this XML
			// holds "" instead of null.
			xmlWriter.WriteAttributeString("GroupName", this.groupDisplayName ?? string.Empty);
		}
	}
}
