/*
 * Trust reason for a mod or author that a user explicitly trusted. It reports user trust only,
 * persists itself with the TypeId attribute "User", and picks tooltip text by whether a trust
 * origin is given.
 */
using System.Xml;

namespace Elteno.Dxp.Framework.ModTrust
{
	internal sealed class UserModTrustReason : ModTrustReason
	{
		public UserModTrustReason( XmlElement element ) : base( element )
		{
		}

		public UserModTrustReason()
		{
		}


		public override bool IsTrustedByAdmin
		{
			get { return false; }
		}


		public override bool IsSelfTrust
		{
			get { return false; }
		}


		public override bool IsUserTrust
		{
			get { return true; }
		}


		protected override void WriteCore( XmlWriter xmlWriter )
		{
			xmlWriter.WriteAttributeString( "TypeId", "User" );
		}


		/// <summary>
		/// With an origin, the offline text is formatted with the origin's user name and server
		/// host; with null, the plain text is used.
		/// </summary>
		public override string GetTooltip(ModsTrustTrustOrigin origin)
		{
			if (origin == null)
				return Properties.Resources.UserModTrustTooltip;

			return string.Format( Properties.Resources.UserModTrustOfflineTooltip, origin.UserName, origin.ServerHost );
		}


		public override string GetAuthoredByTooltip(ModsTrustTrustOrigin origin)
		{
			if (origin == null)
				return Properties.Resources.UserModTrustAuthoredByTooltip;

			// Same choice as GetTooltip, using the authored-by texts.
			return string.Format( Properties.Resources.UserModTrustOfflineAuthoredByTooltip, origin.UserName, origin.ServerHost );
		}
	}
}
