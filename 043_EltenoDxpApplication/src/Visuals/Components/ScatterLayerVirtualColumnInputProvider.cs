/*
 * Supplies the scatter layer's label column as the only input for virtual label columns. Consumers
 * are asked to recheck when that column's Column property changes.
 */
namespace Elteno.Dxp.Application.Visuals.Components
{
    using Elteno.Dxp.Data.VirtualColumns;
    using Elteno.Dxp.Framework.DocumentModel;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using NotNullAttribute = Elteno.Dxp.Internal.JetBrainsAnnotations.NotNullAttribute;

    internal class ScatterLayerVirtualColumnInputProvider : LabelVirtualColumnInputProvider
    {
        private readonly ScatterLayer scatterLayer;

        public ScatterLayerVirtualColumnInputProvider([NotNull] ScatterLayer scatterLayer)
        {
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("scatterLayer", scatterLayer);

            this.scatterLayer = scatterLayer;
        }

        public override Trigger AvailableColumnsTrigger()
        {
            return Trigger.CreatePropertyTrigger(
                this.scatterLayer.LabelColumn,
                ExpressionColumn.PropertyNames.Column);
        }

        public override IEnumerable<Data.IRowValueProvider> GetAvailableColumns(VirtualColumnProducer producer)
        {
            // Both checks are needed because the label column may be null or have no column bound;
            // in either case the lazily run sequence is empty.
            if (this.scatterLayer.LabelColumn != null && this.scatterLayer.LabelColumn.Column != null)
            {
                yield return this.scatterLayer.LabelColumn.VirtualColumnsRowValueProvider;
            }
        }
    }
}
