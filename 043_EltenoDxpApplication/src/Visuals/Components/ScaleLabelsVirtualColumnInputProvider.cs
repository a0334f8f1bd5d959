/*
 * Offers the scale-label level settings as the single input for virtual label columns, but only
 * while those settings have a data column. Consumers are told to recheck when the expression of
 * the axis that owns the settings changes.
 */
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Framework.DocumentModel;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using NotNullAttribute = Elteno.Dxp.Internal.JetBrainsAnnotations.NotNullAttribute;

namespace Elteno.Dxp.Application.Visuals.Components
{
    internal class ScaleLabelsVirtualColumnInputProvider : LabelVirtualColumnInputProvider
    {
        private readonly ScaleLabelsLevelSettings scaleLabelsLevelSettings;

        public ScaleLabelsVirtualColumnInputProvider([NotNull] ScaleLabelsLevelSettings scaleLabelsLevelSettings)
        {
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("scaleLabelsLevelSettings", scaleLabelsLevelSettings);

            this.scaleLabelsLevelSettings = scaleLabelsLevelSettings;
        }

        public override Trigger AvailableColumnsTrigger()
        {
            return Trigger.CreatePropertyTrigger(
                this.scaleLabelsLevelSettings.Context.GetAncestor<Axis>(),
                Axis.PropertyNames.Expression);
        }

        public override IEnumerable<Elteno.Dxp.Data.IRowValueProvider> GetAvailableColumns(VirtualColumnProducer producer)
        {
            // This runs lazily on enumeration, so an empty sequence comes back whenever DataColumn
            // is null at that moment.
            if (this.scaleLabelsLevelSettings.DataColumn != null)
            {
                yield return this.scaleLabelsLevelSettings;
            }
        }
    }
}
