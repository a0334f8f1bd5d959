/*
 * Base configuration for a scale axis that ties the axis to per-category formatting nodes and can
 * copy formatters from an axis on another visual. The formatting-node dictionary is fetched once,
 * when the configuration is built. The axis and its visualization are resolved again on each
 * access. HandleFormatting sends Reset requests to the node's reset and all other requests to
 * SetFormatting. SetFormatting applies the first checked item of the scale's formatting settings
 * through the SetFormatter and GetFormatter delegates. CopyFormatter finds the source visual and
 * axis by id on the active page, then hands off to a scale adapter.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.Configuration.Axes.ScaleAdapters;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes
{
    internal abstract class BaseScaleAxisConfiguration<TScaleAxis>
        : ConfigurableProperty<TScaleAxis, AxisSettings>, IUpdateEventRaiser, IAxisFormatting
        where TScaleAxis : ScaleAxisBase
    {
        private readonly DocumentNodeHandle<TScaleAxis> axisHandle;

        private readonly Dictionary<AxisFormattingKey, FormattingNode> formattingNodes;

        protected BaseScaleAxisConfiguration(TScaleAxis axis)
            : base(axis)
        {
            this.axisHandle = new DocumentNodeHandle<TScaleAxis>(axis);
            // The dictionary is kept for the lifetime of this configuration, and every lookup in
            // GetFormattingNode goes through it.
            this.formattingNodes = this.Visualization.GetFormattingNodes(axis);
        }

        /// <inheritdoc />
        public event EventHandler UpdateEvent;

        /// <inheritdoc />
        public Func<DataFormatterBase> GetFormatter { get; set; }

        /// <inheritdoc />
        public override PropertyInvariantName InvariantName
        {
            get { return PropertyInvariantName.Axis; }
        }

        /// <inheritdoc />
        public override string MultiSelectId { get { return InvariantName.ToString() + Axis.Name; } }

        /// <inheritdoc />
        public Action<DataFormatterBase, FormattingTypes, Elteno.Dxp.Data.DataType> SetFormatter { get; set; }

        /// <summary>
        /// Resolved on each access by walking up from the axis context, the same way as the
        /// Visualization property.
        /// </summary>
        DocumentNode IAxisFormatting.Node { get { return this.Axis.Context.GetAncestor<Visualization>(); } }

        public ScaleAxisBase ScaleAxis => this.Axis;

        /// <summary>
        /// The axis that was configured.
        /// </summary>
        public TScaleAxis Axis { get { return this.axisHandle.Node; } }

        protected Visualization Visualization { get { return this.Axis.Context.GetAncestor<Visualization>(); } }

        public abstract CategoryKey MergeKeyToCategoryKey(string mergeKey);

        /// <summary>
        /// Returns a dictionary containing all axes that are configurable by the current axis property.
        /// </summary>
        public override Dictionary<AxisTrayKey, Axis> GetAxes()
        {
            // Holds exactly one entry, keyed as the card header, so callers see only this
            // configuration's own axis.
            return new Dictionary<AxisTrayKey, Axis> { { AxisTrayKey.CardHeader, this.Axis } };
        }

        /// <summary>
        /// Get the <see cref="FormattingNode"/> instance that is related to the <paramref name="key"/> parameter.
        /// </summary>
        public FormattingNode GetFormattingNode(AxisFormattingKey key)
        {
            // A missing key yields null rather than throwing. The reset and set paths use
            // null-conditional calls on the result, so an unknown formatting key is a silent
            // no-op.
            return this.formattingNodes.TryGetValue(key, out var node)
                ? node : null;
        }

        /// <inheritdoc />
        public void OnUpdateEvent(EventArgs e)
        {
            // With no subscribers nothing happens; the configuration itself is passed as the
            // sender.
            this.UpdateEvent?.Invoke(this, e);
        }

        /// <summary>
        /// A visualization that is not ITransposable reports (false, null), so callers must allow
        /// for a null trigger.
        /// </summary>
        protected static (bool isTransposed, Trigger trigger) GetTransposedData(Visualization visualization)
        {
            if (visualization is ITransposable transposable)
            {
                return (transposable.IsTransposed, transposable.GetOrientationTrigger());
            }

            return (false, null);
        }

        protected void HandleFormatting(
            ConfiguredScale configuredScale,
            CategoryKey key,
            FormattingOperations operation = FormattingOperations.Set)
        {
            switch (operation)
            {
                case FormattingOperations.Reset:
                    this.ResetFormatting(configuredScale, key);
                    break;
                // Set is also the parameter's default, and any value other than Reset falls
                // through to Set.
                case FormattingOperations.Set:
                default:
                    this.SetFormatting(configuredScale, key);
                    break;
            }
        }

        private void ResetFormatting(ConfiguredScale configuredScale, CategoryKey key)
        {
            var node = this.GetFormattingNode(configuredScale.FormattingKey);

            node?.ResetFormatting(key);
        }

        private void SetFormatting(ConfiguredScale configuredScale, CategoryKey key)
        {
            var key1 = configuredScale.FormattingKey;
            var settings = configuredScale.Formatting;

            // With no formatting settings on the scale, nothing is applied or reset.
            if (settings == null)
            {
                return;
            }

            // An explicit IsDefault of true resets instead of applying. A null or false IsDefault
            // goes on to the checked item.
            if (settings.IsDefault.HasValue && settings.IsDefault.Value)
            {
                this.ResetFormatting(configuredScale, key);
                return;
            }

            // Only the first checked item counts. For example, with A unchecked and B and C
            // checked, B's value is applied and C is ignored. With none checked the method returns
            // without changes.
            var format = settings.Items.FirstOrDefault(i => i.IsChecked.HasValue && i.IsChecked.Value);

            if (format == null)
            {
                return;
            }

            var formattingNode = this.GetFormattingNode(key1);
            formattingNode?.ApplyFormattingOption(format.Value, this.SetFormatter, this.GetFormatter, key);
        }

        /// <summary>
        /// Copies the formatters from the supplied axis settings to the axis managed
        /// by this node.
        /// </summary>
        /// <param name="axisSettings">The settings to copy formatter from.</param>
        /// <param name="scaleAdapter">The adapter involved in copying.</param>
        protected void CopyFormatter(AxisSettings axisSettings, BaseScaleAdapter<TScaleAxis> scaleAdapter)
        {
            // Both ids must be present, since the source visual and the source axis are each
            // looked up by id.
            if (!axisSettings.VisualId.Value.HasValue ||
                !axisSettings.AxisId.Value.HasValue)
            {
                return;
            }

            var ourDocument = this.Axis.GetAncestor<Document>();

            var page = ourDocument.ActivePageReference;
            // A null active page leaves visualizations null, which ends the copy.
            var visualizations = page?.Visuals
                .Where(vis => vis.Id == axisSettings.VisualId.Value.Value);
            if (visualizations == null)
            {
                return;
            }

            var visualization = visualizations.FirstOrDefault()?.As<Visualization>();
            if (visualization == null)
            {
                return;
            }

            // The source axis must have the same axis type as this one and carry the requested
            // document node id.
            var otherAxis = visualization.GetAxes().OfType<TScaleAxis>().FirstOrDefault(a =>
                a.DocumentNodeId == axisSettings.AxisId.Value.Value);
            if (otherAxis == null)
            {
                return;
            }

            // Formatters are only copied between axes whose data types are equal.
            if (!this.Axis.DataType.Equals(otherAxis.DataType))
            {
                return;
            }

            scaleAdapter.CopyFormatter(otherAxis, this.Axis, axisSettings);
        }

        protected static SupportedScaleType ToSupportedScaleType(ScaleType scaleType)
        {
            // The scale type's string form serves as the name.
            return new SupportedScaleType(scaleType.ToString(), scaleType);
        }
    }
}
