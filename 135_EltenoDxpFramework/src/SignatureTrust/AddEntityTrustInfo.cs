/*
 * Pairs an entity's metadata with its signature status, both set once in the constructor and
 * exposed only through read-only properties.
 */
namespace Elteno.Dxp.Framework.SignatureTrust
{
	internal sealed class AddEntityTrustInfo
	{
		private readonly EntityMetaData metaData;
		private readonly SignatureStatus signatureStatus;

		public AddEntityTrustInfo(EntityMetaData metaData, SignatureStatus signatureStatus)
		{
			this.metaData = metaData;
			this.signatureStatus = signatureStatus;
		}

		public EntityMetaData MetaData
		{
			get { return metaData; }
		}

		public SignatureStatus SignatureStatus
		{
			get { return signatureStatus; }
		}
	}
}
