/*
 * Abstract base for the non-persisted data canvas view models, exposing Settings and SideNavItems
 * properties whose change events come from triggers each subclass supplies. Both the normal and
 * the deserialization constructor call InitRuntimeNodes, so the event relays exist however the
 * node is created.
 */
using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Canvas
{
    /// <summary>
    /// The protocol adaption between GUI and the document model
    /// for the Data Canvas tabs.
    /// </summary>
    [Serializable, NotPersisted]
    internal abstract class DataCanvasView : DocumentNode
    {
        public abstract class PropertyNames : DocumentNode.PropertyNames
        {
            protected PropertyNames() { }

            public static readonly PropertyName Settings = CreatePropertyName("Settings");
            public static readonly PropertyName SideNavItems = CreatePropertyName("SideNavItems");
        }

        /// <summary>
        /// Identifies the type of the canvas.
        /// </summary>
        public abstract DataCanvasItemType CanvasType { get; }

        protected abstract Trigger GetSideNavItemsTrigger();
        protected abstract Trigger GetSettingsTrigger();

        protected DataCanvasView()
        {
            InitRuntimeNodes();
        }

        protected DataCanvasView(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            InitRuntimeNodes();
        }

        private void InitRuntimeNodes()
        {
            // The relay lambda receives the node and casts it, so the subclass trigger is fetched
            // from the node passed in rather than from a captured instance.
            this.CreateEventRelay(PropertyNames.Settings, n => ((DataCanvasView)n).GetSettingsTrigger());

            this.CreateEventRelay(PropertyNames.SideNavItems, n => ((DataCanvasView)n).GetSideNavItemsTrigger());
        }
    }
}
