/*
 * Abstract document node for things that supply a row query. Subclasses report the current query
 * through GetQuery or TryGetQueryValidInLive, list the modified filter columns, and use
 * SelectionTrigger to say what should fire the Selection relay. Both constructors call
 * InitRuntimeProperties, so the relay exists whether the node is new or deserialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data.Selections;


namespace Elteno.Dxp.Data
{
    [PersistenceVersion(2, 0)]
    [Serializable]
    internal abstract class DataSelectionProvider : DocumentNode
    {
        #region Constructors

        protected DataSelectionProvider()
        {
            InitRuntimeProperties();
        }

        protected DataSelectionProvider(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            InitRuntimeProperties();
        }

        #endregion

        public abstract IList<DataColumn> CurrentModifiedFilterColumns
        {
            get;
        }

        #region Triggers

        protected abstract Trigger SelectionTrigger(DocumentNode node);

        #endregion

        public abstract Selection GetQuery();

        public abstract bool TryGetQueryValidInLive(out Selection selection);

        /// <summary>
        /// Default for providers with no streaming input: a dummy handle is returned instead of
        /// null, so callers can subscribe to any provider without a null check.
        /// </summary>
        public virtual StreamingSubscriptionHandle SubscribeToStreamingData()
        {
            return new DummyStreamingSubscriptionHandle();
        }

        #region Property Names

        public abstract class PropertyNames : DocumentNode.PropertyNames
        {
            protected PropertyNames()
            {
            }

            public static readonly PropertyName Selection = CreatePropertyName("Selection");
        }
        #endregion

        #region Runtime Properties

        void InitRuntimeProperties()
        {
            // The Selection relay takes its dependencies from the subclass's SelectionTrigger, so
            // each concrete provider decides which changes notify Selection listeners.
            CreateEventRelay(PropertyNames.Selection, new StatelessDependencyDeclarer(SelectionTrigger), default(EventRelayMode));
        }
        #endregion
    }
}
