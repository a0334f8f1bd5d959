/*
 * Trust reason for a mod trusted because the current user authored it. It reports self trust only,
 * persists itself with the TypeId attribute "Self", and picks tooltip text by whether a trust
 * origin is given.
 */
using System.Xml;

namespace Elteno.Dxp.Framework.ModTrust
{
	internal sealed class SelfModTrustReason : ModTrustReason
	{
		public SelfModTrustReason( XmlElement element ) : base( element )
		{
		}

		public SelfModTrustReason()
		{
		}


		public override bool IsTrustedByAdmin
		{
			get { return false; }
		}


		public override bool IsSelfTrust
		{
			get { return true; }
		}


		public override bool IsUserTrust
		{
			get { return false; }
		}


		protected override void WriteCore( XmlWriter xmlWriter )
		{
			xmlWriter.WriteAttributeString( "TypeId", "Self" );
		}


		/// <summary>
		/// A null origin selects the plain author text; any other origin selects the offline text,
		/// which is used without formatting in the origin's values.
		/// </summary>
		public override string GetTooltip( ModsTrustTrustOrigin origin )
		{
			if (origin == null)
				return Properties.Resources.SelfModTrustAuthorTooltip;

			return Properties.Resources.SelfModTrustOfflineAuthorTooltip;
		}


		public override string GetAuthoredByTooltip( ModsTrustTrustOrigin origin )
		{
			if (origin == null)
				return Properties.Resources.SelfModTrustAuthoredByTooltip;

			// The offline text names the user and server host recorded in the trust origin.
			return string.Format( Properties.Resources.SelfModTrustOfflineAuthoredByTooltip, origin.UserName, origin.ServerHost );
		}
	}
}
