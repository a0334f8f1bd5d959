using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
    /// <summary>
    /// Defines a typed collection of different <see cref="ValueRendererSettings"/>. Used in cell label generators.
    /// </summary>
    [PersistenceVersion(8, 0)]
    [Serializable]
    [ApiVersion("3.3.0")]
    public sealed class VirtualValueRendererSettings : ValueRendererSettings
    {
        private readonly UndoableProperty<ValueRendererSettings> rendererSettings;
        private readonly UndoableProperty<VirtualColumnProducer> virtualColumnProducer;

        internal VirtualValueRendererSettings()
        {
            // New settings start with the default renderer and no column producer.
            CreateProperty(PropertyNames.ValueRenderer, out rendererSettings, new DefaultValueRendererFactory().CreateRendererSettings());
            CreateProperty(PropertyNames.VirtualColumnProducer, out virtualColumnProducer, (VirtualColumnProducer)null);
        }

        private VirtualValueRendererSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.ValueRenderer, out rendererSettings);
            DeserializeProperty(info, context, PropertyNames.VirtualColumnProducer, out virtualColumnProducer);
        }

        /// <summary>
        /// Gets the settings for the base <see cref="ValueRendererSettings"/>.
        /// </summary>
        public ValueRendererSettings ValueRenderer
        {
            [ApiVersion("3.3.0")]
            get { return rendererSettings.Value; }
            internal set { rendererSettings.Value = value; }
        }

        /// <summary>
        /// Gets the settings for the base <see cref="VirtualColumnProducer"/>.
        /// </summary>
        public VirtualColumnProducer VirtualColumnProducer
        {
            [ApiVersion("3.3.0")]
            get { return virtualColumnProducer.Value; }
            internal set { virtualColumnProducer.Value = value; }
        }

        /// <summary>
        /// Forwards to the inner renderer; with no inner renderer it is false.
        /// </summary>
        internal override bool GeneratesImages => ValueRenderer != null && ValueRenderer.GeneratesImages;

        /// <summary>
        /// Sets the type of the VirtualColumnProducer.
        /// </summary>
        /// <param name="typeId">The type to be used by the VirtualColumnProducer.</param>
        /// <returns>The new settings set.</returns>
        [ApiVersion("3.3.0")]
        public VirtualColumnProducer SetVirtualColumnProducer(TypeIdentifier typeId)
        {
            Robustness.ValidateArgumentNotNull("typeId", typeId);

            // An unregistered type identifier fails the argument check on the next line instead of
            // producing a null producer.
            var factory = Context.GetService<VirtualColumnRegistry>().FindFactory(typeId);
            Robustness.ValidateArgumentSatisfiesCondition(factory != null, "typeId", "No registered VirtualColumnProducerFactory with type identifier '{0}'.", typeId);
            virtualColumnProducer.Value = factory.Create();

            return virtualColumnProducer.Value;
        }

        /// <summary>
        /// sets the type of the ValueRenderer.
        /// </summary>
        /// <param name="typeId">The type to be used by the ValueRenderer.</param>
        /// <returns>The settings set.</returns>
        [ApiVersion("3.3.0")]
        public ValueRendererSettings SetValueRenderer(TypeIdentifier typeId)
        {
            Robustness.ValidateArgumentNotNull("typeId", typeId);
            var factory = Context.GetService<ValueRendererRegistry>().FindFactory(typeId);
            Robustness.ValidateArgumentSatisfiesCondition(factory != null, "typeId", "No registered ValueRendererFactory with type identifier '{0}'.", typeId);
            // Replacing the inner settings changes the ValueRenderer property, which fires the
            // render trigger below.
            rendererSettings.Value = factory.CreateRendererSettings();
            return rendererSettings.Value;
        }

        internal Trigger GetWorkerModelTrigger()
        {
            return GetRenderTriggerCore();
        }

        internal void SetRendererSettings(ValueRendererSettings valueRendererSettings)
        {
            rendererSettings.Value = valueRendererSettings;
        }

        protected override Trigger GetRenderTriggerCore()
        {
            // Fires when either inner object is replaced outright.
            var ownTriggers = Trigger.CreatePropertyTrigger(this, PropertyNames.ValueRenderer, PropertyNames.VirtualColumnProducer);

            // We don't want to merge events on sub nodes, hence the mutable property triggers.
            var rendererTrigger = Trigger.CreateMutablePropertyTrigger<ValueRendererSettings>(this, PropertyNames.ValueRenderer, ValueRendererSettings.PropertyNames.Changes);
            var columnTrigger = Trigger.CreateMutablePropertyTrigger<VirtualColumnProducer>(this, PropertyNames.VirtualColumnProducer, VirtualColumnProducer.PropertyNames.RowValues);
            // Any change to the items of a virtual column collection below this node also causes a
            // re-render.
            var subtreeTrigger = Trigger.CreateSubTreeTrigger(this, typeof(VirtualColumnCollection), VirtualColumnCollection.PropertyNames.Items);

            return Trigger.CreateCompositeTrigger(new[] { ownTriggers, rendererTrigger, columnTrigger, subtreeTrigger });
        }

        /// <inheritdoc select="summary" />
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Inner settings are written after the base data, in the same order the deserializing
            // constructor reads them.
            SerializeProperty(info, context, rendererSettings);
            SerializeProperty(info, context, virtualColumnProducer);
        }

        /// <summary>
        /// Defines proper names for the <see cref="VirtualValueRendererSettings"/> properties.
        /// </summary>
        [ApiVersion("3.3.0")]
        public new abstract class PropertyNames : ValueRendererSettings.PropertyNames
        {
            // ReSharper disable once EmptyConstructor
            protected PropertyNames()
            {
            }

            /// <summary>
            /// Defines the proper name for the <see cref="ValueRenderer"/> property.
            /// </summary>
            [ApiVersion("3.3.0")]
            public static readonly PropertyName ValueRenderer = CreatePropertyName("ValueRenderer");

            /// <summary>
            /// Defines the proper name for the <see cref="VirtualColumnProducer"/> property.
            /// </summary>
            [ApiVersion("3.3.0")]
            public static readonly PropertyName VirtualColumnProducer = CreatePropertyName("VirtualColumnProducer");
        }
    }
}
