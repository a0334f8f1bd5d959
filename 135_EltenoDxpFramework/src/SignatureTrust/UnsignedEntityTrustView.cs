
namespace Elteno.Dxp.Framework.SignatureTrust
{
    /// <summary>
    /// Packages information on an item that has not been signed. Is part of a grouping in a SignatureTrustEditorModel, toghter with all other items that has not been chosen to sign.
    /// </summary>
    internal sealed class UnsignedEntityTrustView : EntityTrustView
    {
        #region constructors
        /// <summary>
        /// This constructor should ONLY be used when signing entities, never when approving. The signed trust object is a must here, so we know who has done the signing. 
        /// </summary>
        public UnsignedEntityTrustView(TypedHash typedHash, TrustViewEntityMetaData metaData, EntityTrustInfo trustInfo)
            : base(typedHash, metaData, trustInfo)
        {
        }
        #endregion //constructors
    }
}
