using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
    /// <summary>
    /// Provides access to well known value renderers.
    /// </summary>
    [ApiVersion("2.2.0")]
    public sealed class ValueRendererTypeIdentifiers : TypeIdentifiers
    {
        /// <summary>
        /// The private constructor keeps this holder of static identifiers from being instantiated.
        /// </summary>
        private ValueRendererTypeIdentifiers()
        {
        }

        /// <summary>
        /// Defines the proper name for the bitmap value renderer.
        /// </summary>
        [ApiVersion("2.2.0")]
        public static readonly TypeIdentifier BitmapRenderer = CreateEltenoTypeIdentifier("Elteno.BitmapValueRenderer", Resources.BitmapRendererTitle);

        /// <summary>
        /// Defines the proper name for the link value renderer.
        /// </summary>
        [ApiVersion("2.2.0")]
        public static readonly TypeIdentifier LinkRenderer = CreateEltenoTypeIdentifier("Elteno.LinkValueRenderer", Resources.LinkRendererDisplayName);

        /// <summary>
        /// Defines the proper name for the default value renderer.
        /// </summary>
        [ApiVersion("2.2.0")]
        public static readonly TypeIdentifier DefaultRenderer = CreateEltenoTypeIdentifier("Elteno.DefaultValueRenderer", Resources.DefaultRendererDisplayName);

        /// <summary>
        /// Defines the proper name for the geometry value renderer.
        /// </summary>
        [ApiVersion("3.3.0")]
        public static readonly TypeIdentifier GeometryRenderer = CreateEltenoTypeIdentifier("Elteno.GeometryRenderer", Resources.GeometryRendererDisplayName);

        /// <summary>
        /// Defines the proper name for the virtual renderer.
        /// </summary>
        [ApiVersion("3.3.0")]
        public static readonly TypeIdentifier VirtualValueRenderer = CreateEltenoTypeIdentifier("Elteno.VirtualValueRenderer", Resources.VirtualValueRendererDisplayName);

        /// <summary>
        /// Defines the proper name for the image from URL value renderer.
        /// </summary>
        [ApiVersion("3.3.0")]
        public static readonly TypeIdentifier ImageFromUrlRenderer = CreateEltenoTypeIdentifier("Elteno.ImageFromUrlRenderer", Resources.ImageFromUrlRendererDisplayName);
    }

    /// <summary>
    /// Base class for creating serializable value renderers.
    /// </summary>
    /// <seealso cref="ValueRenderer"/>
    /// <remarks>
    /// When creating a custom value renderer package, there are two main classes involved.
    /// The first class is a class extending <see cref="ValueRenderer"/>, which contains the code that is responsible for the actual rendering. The second
    /// class is this ValueRendererSettings class, which must be serializable (since <see cref="DocumentNode"/> extends from <see cref="PersistableObject"/>)
    /// and which can be considered the settings of the value renderer.
    /// </remarks>
    [PersistenceVersion(4, 0), ExtensionBase(typeof(ValueRendererSettingsStandIn))]
    [Serializable]
    [ApiVersion("2.2.0")]
    public abstract class ValueRendererSettings: DocumentNode
    {
        /// <summary>
        /// Created as a runtime constant, so it is never serialized; every instance, including one
        /// just deserialized, gets a fresh value.
        /// </summary>
        private readonly RuntimeConstant<Guid> dispatcherGuid;
        private TypeIdentifier typeId;

        /// <summary>
        /// Gets the type identifier of this value renderer settings.
        /// </summary>
        [ApiVersion("2.2.0")]
        public TypeIdentifier TypeId
        {
            [ApiVersion("2.2.0")]
            get { return typeId; }
            [DoNotUseOutsideAssembly] //setter should be park of API if TypeId is
             internal set
            {
                typeId = value;
            }
        }

        /// <summary>
        /// Off by default; subclasses that produce images override this.
        /// </summary>
        internal virtual bool GeneratesImages => false;

        /// <summary>
        /// Gets the identifier used to separate cached render results between settings instances.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal Guid DispatcherGuid
        {
            // Keeps cached results of two settings instances apart even when their other key parts
            // match.
            get { return dispatcherGuid.Value; }
        }

        /// <summary>
        /// Gets the trigger that signals that the value renderer is to render its result again.
        /// </summary>
        /// <returns>The render trigger of these settings.</returns>
        [ApiVersion("2.2.0")]
        protected virtual Trigger GetRenderTriggerCore()
        {
            // By default nothing re-renders; subclasses override this to name the property changes
            // that should.
            return Trigger.NeverTrigger;
        }

        #region Init

        internal ValueRendererSettings()
        {
            // The relay maps the render trigger onto the Changes property, which is what the
            // worker factory watches to decide a worker model is out of date.
            InitEventRelay();
            // Each new instance, including a duplicate, gets its own dispatcher identifier.
            CreateRuntimeConstant(out dispatcherGuid, Guid.NewGuid);
        }

        private void InitEventRelay()
        {
            // Note: Performance might be affected since value renderers might be used extensively, // Note: see if this can be avoided...
            CreateEventRelay(
                PropertyNames.Changes,
                node => ((ValueRendererSettings)node).GetRenderTriggerCore());
        }

        #endregion Init

        #region Propagating settings to ValueRenderer

        internal void AutoConfigure(TableColumn tableColumn)
        {
            // Lets a subclass set its defaults from the column it is attached to.
            AutoConfigureCore(tableColumn);
        }

        /// <summary>
        /// Empty by default, so settings without column-specific defaults need not override it.
        /// </summary>
        [Protected]
        internal virtual void AutoConfigureCore(TableColumn tableColumn)
        {
        }

        #endregion Propagating settings to ValueRenderer

        /// <summary>
        /// Contains implementation of DocumentNode.DeclareInternalEventHandlers.
        /// </summary>
        /// <param name="eventManager"></param>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);
            // Resolving at transaction completion keeps the stored type identifier aligned with
            // the registered factory after every change.
            AddTransactionCompletingCallback(ResolveTypeId);
        }

        /// <summary>
        /// Contains implementation of DocumentNode.OnConfigure. Do not forget to call base.OnConfigure.
        /// </summary>
        protected override void OnConfigure()
        {
            base.OnConfigure();
            // Done here too, so the identifier is already resolved during configuration.
            ResolveTypeId();
        }

        private void ResolveTypeId()
        {
            if (this is ValueRendererSettingsStandIn)
            {
                // Codeish reference that can be traced during validation.
                typeId = VisualTypeIdentifiers.VisualStandIn;
                return;
            }

            var valueRendererRegistry = Context.GetService<ValueRendererRegistry>();
            // With no registry or no identifier, the stored value is kept unchanged.
            if (valueRendererRegistry != null && typeId != null)
            {
                // It may seem odd to do this lookup in context as we already have the factory we need, but this allow
                // the ResolveTypeId method to also be used properly during Configure.
                //
                // The correct factory (the one we want to use) can differ wildly from the one we need (the one that is
                // using right now). This case with a
                // "proxy renderer" is very common in the word cloud.
                var factory = valueRendererRegistry.FindFactory(typeId);
                // When the lookup finds nothing, the current identifier stays, so an unregistered
                // type survives a round trip.
                if (factory != null)
                {
                    typeId = factory.TypeId;
                }
            }
        }

        /// <summary>
        /// Duplicates this value renderer.
        /// </summary>
        /// <returns>A clone of this value renderer.</returns>
        internal ValueRendererSettings Duplicate()
        {
            // The copy is made from the node subtree, so nested settings are copied as well.
            return DuplicateSubtree<ValueRendererSettings>();
        }

        #region Serialization

        /// <inheritdoc select="summary" />
        protected ValueRendererSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The type identifier is read before the relay and runtime constant are set up, in the
            // same order of steps as the default constructor apart from this read.
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.TypeId, out typeId);
            InitEventRelay();
            // Not restored from the stream; a deserialized instance always gets a fresh
            // identifier.
            CreateRuntimeConstant(out dispatcherGuid, Guid.NewGuid);
        }

        /// <inheritdoc select="summary" />
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Only the type identifier is written here; the dispatcher identifier is left out on
            // purpose because it is runtime-only.
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.TypeId, typeId);
        }

        #endregion

        /// <summary>
        /// Defines proper names for the value renderer settings properties.
        /// </summary>
        [ApiVersion("2.2.0")]
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            // ReSharper disable once EmptyConstructor
            protected PropertyNames()
            {
            }

            /// <summary>
            /// Defines a common proper name to specify that the value renderer that depends on its value renderer settings is to render its result again. There is
            /// no managed code data property associated with this proper name.
            /// </summary>
            internal static readonly PropertyName Changes = CreatePropertyName("Changes");
        }

        /// <summary>
        /// Kept private so the TypeId property name is used only for serialization in this class.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            // ReSharper disable once EmptyConstructor
            protected PrivatePropertyNames()
            {
            }

            /// <summary>
            /// Defines the proper name used for the <see cref="TypeId"/> property.
            /// </summary>
            public static readonly PropertyName TypeId = CreatePropertyName("TypeId");
        }
    }
}
