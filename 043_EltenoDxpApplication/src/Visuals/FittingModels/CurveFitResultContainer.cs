/*
 * Abstract document node for one category of a curve fit. It holds the category number and the
 * trellis panel info, both fixed at construction, while subclasses decide how Result is obtained.
 * Both values are written in GetObjectData and read back in the serialization constructor: the
 * category as a plain integer under "Category", and the panel info as a read-only property under
 * its private property name. The two sides must therefore keep the same keys.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// Contains the result for a single category of a CurveFit.
    /// </summary>
    [Serializable]
    [DoNotUseOutsideAssembly]
    [PersistenceVersion(14, 0)]
    internal abstract class CurveFitResultContainer : DocumentNode, ICurveFitResultContainer
    {
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            protected PropertyNames()
            {
            }

            /// <summary>
            /// Public property name under which subclasses can register their result.
            /// </summary>
            public static readonly PropertyName Result = CreatePropertyName("Result");
        }

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            /// <summary>
            /// Name used only to store and restore the trellis panel info during serialization.
            /// </summary>
            public static readonly PropertyName TrellisPanelInfo = CreatePropertyName("TrellisPanelInfo");
        }

        //
        // Properties names have to be strings to avoid breaking persistence between our internal
        // branches.
        //
        private readonly int category;
        private readonly TrellisPanelInfo trellisPanelInfo;

        [DoNotUseOutsideAssembly]
        public abstract CurveFitResult Result { get; }

        [DoNotUseOutsideAssembly]
        public int Category
        {
            get { return category; }
        }

        [DoNotUseOutsideAssembly]
        public TrellisPanelInfo TrellisPanelInfo
        {
            get { return trellisPanelInfo; }
        }

        [DoNotUseOutsideAssembly]
        protected CurveFitResultContainer(int category, TrellisPanelInfo trellisPanelInfo)
        {
            this.trellisPanelInfo = trellisPanelInfo;
            this.category = category;
        }

        // Serialization constructor
        protected CurveFitResultContainer(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            category = info.GetInt32("Category");
            // Reads the same keys that GetObjectData writes, so renaming either side breaks
            // loading.
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.TrellisPanelInfo, out this.trellisPanelInfo);
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Category", category);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.TrellisPanelInfo, trellisPanelInfo);
        }
    }
}
