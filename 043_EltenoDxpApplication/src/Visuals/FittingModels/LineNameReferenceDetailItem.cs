using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// A detail item for displaying the line name in the reference line details
    /// </summary>
    [PersistenceVersion(6, 0)]
    [DoNotUseOutsideAssembly]
    [Serializable]
    internal class LineNameReferenceDetailItem : CurveNameReferenceItemDetail
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal LineNameReferenceDetailItem()
        {}

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        /// <param name="info">Serialization data.</param>
        /// <param name="context">Serialization context.</param>
        internal LineNameReferenceDetailItem(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// The display name for the reference line details item
        /// </summary>
        public override string DisplayName
        {
            // The name comes from resources and is the same for every line.
            get
            {
                return Resources.LineNameDetailItemName;
            }
        }

        /// <summary>
        /// Serializes the object.
        /// </summary>
        /// <param name="info">Serialization data.</param>
        /// <param name="context">Serialization context.</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The class adds no fields, but it still calls the base so the inherited state is
            // saved.
            base.GetObjectData(info, context);
            // No local data here - everything is contained by base.
        }
    }
}
