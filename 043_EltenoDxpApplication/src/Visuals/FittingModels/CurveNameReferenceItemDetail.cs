/*
 * A reference item detail whose display name comes from resources. Its tooltip shows the name of
 * the enclosing reference curve, extended with the category's feature description when one exists.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    [Serializable]
    [DoNotUseOutsideAssembly]
    [PersistenceVersion(3, 0)]
    internal class CurveNameReferenceItemDetail : ReferenceDetailItem
    {
        public override string DisplayName
        {
            get { return Resources.ReferenceItemDetailCurveName; }
        }

        [DoNotUseOutsideAssembly]
        internal override string GetTooltipText(int category, ResultValueCollection resultValues)
        {
            // Both the curve and the fitting model are found as ancestors of this node's context.
            // A negative category skips the feature lookup, and an empty or null description also
            // falls back to the bare curve name. Example: a curve named "Fit 1" with description
            // "East" gives "Fit 1 (East)".
            ReferenceCurve referenceCurve = this.Context.GetAncestor<ReferenceCurve>();
            if(category >= 0)
            {
                string description = this.Context.GetAncestor<FittingModel>().GetFeatureDescription(category);
                if(!string.IsNullOrEmpty(description))
                {
                    return Localization.FormatInvariant("{0} ({1})", referenceCurve.DisplayName, description);
                }
            }
            return referenceCurve.DisplayName;
        }

        #region Construction, persistence and serialization

        [DoNotUseOutsideAssembly]
        internal CurveNameReferenceItemDetail() : base("Name")
        {
        }

        internal CurveNameReferenceItemDetail(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        #endregion
    }
}
