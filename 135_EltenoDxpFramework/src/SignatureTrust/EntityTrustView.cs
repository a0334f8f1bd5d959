/*
 * Abstract base that bundles an entity's typed hash, its display metadata and its EntityTrustInfo,
 * all fixed at construction and exposed read-only to subclasses that add case-specific detail.
 */
namespace Elteno.Dxp.Framework.SignatureTrust
{
    /// <summary>
    /// Provides information about mod trust status in different states.
    /// </summary>
    internal abstract class EntityTrustView
    {
        protected EntityTrustView(TypedHash typedHash, TrustViewEntityMetaData metaData, EntityTrustInfo trustInfo)
        {
            this.typedHash = typedHash;
            this.metaData = metaData;
            this.trustInfo = trustInfo;
        }

        public TrustViewEntityMetaData MetaData
        {
            get
            {
                return this.metaData;
            }
        }

        public TypedHash TypedHash
        {
            get
            {
                return this.typedHash;
            }
        }

        public EntityTrustInfo TrustInfo
        {
            get
            {
                return this.trustInfo;
            }
        }

        readonly TypedHash typedHash;
        readonly TrustViewEntityMetaData metaData;
        readonly EntityTrustInfo trustInfo;
    }
}
