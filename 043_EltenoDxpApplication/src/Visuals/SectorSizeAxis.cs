/*
 * A continuous axis for sector sizes. It is configured for numeric and time span values and owns a
 * read-only legend item. The legend item is created as a read-only property in the normal
 * constructor and restored by name during deserialization. GetObjectData writes it after the base
 * state, so the same property name must be used in all three places. Compatibility resolution
 * turns time span support on after the base class has done its work.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents a sector size axis.
    /// </summary>
    [System.Serializable]
    [PersistenceVersion(2, 10)]
    [ApiVersion("2.0")]
    public sealed class SectorSizeAxis : ContinuousAxisBase
    {
        private readonly LegendSectorSizeItem legendItem;

        internal SectorSizeAxis(string name) :
            base(name, AxisConfiguration.NumericAndTimeSpanMultipleAxis())
        {
            // Created once under the LegendItem property name; the field stays bound to this
            // instance for the life of the axis.
            CreateReadOnlyProperty(PrivatePropertyNames.LegendItem, new LegendSectorSizeItem(true), out legendItem);
        }

        public LegendSectorSizeItem LegendItem
        {
            [ApiVersion("2.0")]
            get
            {
                return legendItem;
            }
        }

        #region Serialization

        private SectorSizeAxis(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Reads the legend item back under the same name that GetObjectData writes.
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, out legendItem);
        }

        [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase", Justification = "Safe to ease restriction.")]
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, legendItem);
        }

        #endregion

        #region property names

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames() { }

            /// <summary>
            /// This string is the key shared by creation, serialization and deserialization of the
            /// legend item.
            /// </summary>
            public static readonly PropertyName LegendItem = CreatePropertyName("LegendItem");
        }

        #endregion

        #region Versioning

        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
        {
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
            // This runs after the base resolution, so whatever configuration was loaded ends with
            // SupportsTimeSpan set to true.
            this.Configuration.SupportsTimeSpan = true; // supported since its initiative
        }

        #endregion
    }
}
