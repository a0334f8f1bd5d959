/*
 * Connects the generic value-renderer settings UI to a scatter layer's label rendering. Reads and
 * writes of the renderer, the label image size and the transactions are forwarded to the layer.
 * The label column's content and data type are reported only when it has a column, and the image
 * size is relative within 0 to 100. CreateRendererSettingsChangedTrigger combines triggers on the
 * label column and on the layer's renderer, and uses EmbeddedRendererTrigger_ to reach into
 * renderers that carry virtual columns.
 */
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Components
{
    internal class ScatterLayerRendererSettingsAdapter : ValueRendererSettingsAdapter
    {
        private readonly ScatterLayer scatterLayer;
        /// <summary>
        /// Declared once for the type and handed to CreateMutablePropertyTrigger, which builds the
        /// inner trigger from the layer's ValueRendererSettings value.
        /// </summary>
        private static readonly ReferenceTriggerDeclarer<ValueRendererSettings> EmbeddedRendererTrigger =
           new ReferenceTriggerDeclarer<ValueRendererSettings>(EmbeddedRendererTrigger_);
        public ScatterLayerRendererSettingsAdapter(ScatterLayer scatterLayer)
        {
            Robustness.ValidateArgumentNotNull("scatterLayer", scatterLayer);
            this.scatterLayer = scatterLayer;
        }

        public override ValueRendererSettings ValueRenderer
        {
            get
            {
                return this.scatterLayer.LabelRendererSettings;
            }
        }

        public override DataValueProperties LabelColumnProperties
        {
            get
            {
                ExpressionColumn labelColumn = this.scatterLayer.LabelColumn;
                // With no column bound there is nothing to describe, so callers get null instead
                // of properties of an empty column.
                if (!labelColumn.HasColumn)
                {
                    return null;
                }

                return new DataValueProperties(labelColumn.ContentType, labelColumn.DataType);
            }
        }

        public override float LabelImageSize
        {
            get
            {
                return this.scatterLayer.LabelImageSize;
            }

            set
            {
                this.scatterLayer.LabelImageSize = value;
            }
        }

        public override ITransactions Transactions
        {
            get
            {
                if (this.scatterLayer == null)
                {
                    return null;
                }

                return this.scatterLayer.Transactions;
            }
        }

        // Retrieve the minimum possible size
        public override int LabelImageSizeMinimum
        {
            get
            {
                return 0;
            }
        }

        public override int LabelImageSizeMaximum
        {
            get
            {
                return 100;
            }
        }

        /// <summary>
        /// Marks LabelImageSize as a relative value, bounded by the limits of 0 and 100 given
        /// above.
        /// </summary>
        public override bool IsLabelImageSizeRelative { get => true; }

        protected override bool HideLinkRenderer
        {
            get
            {
                return false;
            }
        }

        public override ValueRendererSettings SetValueRenderer(Elteno.Dxp.Framework.DocumentModel.TypeIdentifier rendererTypeIdentifier)
        {
            return this.scatterLayer.SetLabelRenderer(rendererTypeIdentifier);
        }

        /// <summary>
        /// Fires when the label column's data configuration or expression changes, when the layer's
        /// ValueRendererSettings property changes, or when the inner trigger for the current
        /// renderer fires.
        /// </summary>
        public override Trigger CreateRendererSettingsChangedTrigger()
        {
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(
                this.scatterLayer.LabelColumn,
                ExpressionColumn.PropertyNames.DataConfiguration),
                Trigger.CreatePropertyTrigger(
                this.scatterLayer.LabelColumn,
                ExpressionColumn.PropertyNames.Expression),
                Trigger.CreateMutablePropertyTrigger(
                this.scatterLayer,
                ScatterLayer.PropertyNames.ValueRendererSettings,
                EmbeddedRendererTrigger));
        }

        private static Trigger EmbeddedRendererTrigger_(ValueRendererSettings valueRendererSettings)
        {
            // Only virtual renderers have nested state to watch: their ValueRenderer and
            // VirtualColumnProducer properties and the Items of their VirtualColumnCollection
            // subtree. Any other renderer, including null, maps to NeverTrigger, so only the
            // property change itself counts.
            VirtualValueRendererSettings v = valueRendererSettings as VirtualValueRendererSettings;

            if (v != null)
            {
                return Trigger.CreateCompositeTrigger(
                    Trigger.CreatePropertyTrigger(
                        v,
                        VirtualValueRendererSettings.PropertyNames.ValueRenderer,
                        VirtualValueRendererSettings.PropertyNames.VirtualColumnProducer),
                    Trigger.CreateSubTreeTrigger(
                        v,
                        typeof(Elteno.Dxp.Data.VirtualColumns.VirtualColumnCollection),
                        VirtualColumnCollection.PropertyNames.Items));
            }

            return Trigger.NeverTrigger;
        }
    }
}
