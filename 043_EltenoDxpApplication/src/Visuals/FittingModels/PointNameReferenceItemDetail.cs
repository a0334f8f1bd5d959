using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// Shows reference point name in tooltips for logistic regression fitting models
    /// </summary>
    [Serializable]
    [DoNotUseOutsideAssemblyAttribute]
    [PersistenceVersion(3, 0)]
    internal sealed class PointNameReferenceItemDetail : ReferenceDetailItem
    {
        /// <summary>
        /// "Name" is the identifier passed to the base class, not the display text.
        /// </summary>
        [DoNotUseOutsideAssemblyAttribute]
        internal PointNameReferenceItemDetail() : base("Name")
        {
        }

        /// <summary>
        /// The name is displayed in menus.
        /// </summary>
        public override string DisplayName
        {
            get { return Elteno.Dxp.Application.Properties.Resources.ReferenceItemDetailPointName; }
        }

        [DoNotUseOutsideAssemblyAttribute]
        internal override string GetTooltipText(int category, ResultValueCollection resultValues)
        {
            // Assumes this detail sits under a ReferencePoint, and also under a FittingModel when
            // category is non-negative; a missing ancestor would cause a null dereference.
            ReferencePoint ancestor = base.Context.GetAncestor<ReferencePoint>();

            //empty category means whole panel so no category or category description should be added;
            // also indpendent curves has no FeatureMap so category would be be negative
            if (category >= 0)
            {
                FittingModel modelAncestor = base.Context.GetAncestor<FittingModel>();
                string categoryDescription = modelAncestor.GetFeatureDescription(category);

                // Without a description, falls through to the bare point name. For example, with
                // category 2 and a description "Group A", the tooltip reads "Point (Group A)".
                if (!string.IsNullOrEmpty(categoryDescription))
                {
                    return Localization.FormatInvariant("{0} ({1})", ancestor.DisplayName, categoryDescription);
                }
            }

            return ancestor.DisplayName;
        }

        #region Persistence

        /// <summary>
        /// There is no state of its own to restore, so deserialization is left to the base class.
        /// </summary>
        internal PointNameReferenceItemDetail(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Called by <see cref="ISerializable.GetObjectData"/> when this node is being serialized.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
        #endregion

    }

}
