using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System.Diagnostics;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A class for relaying information from a number of Triggers to zero or more DocumentViews.
    /// It is a component of a property value: one relay instance per document view.
    /// In case of cloning or unpersisting, it is automatically shared between values.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ViewEventRelay : INotPersistedProperty, IDocumentNodeChild, ISharedComponent, IThreadSafeInvalidationTarget, ITriggerTarget
    {
        private readonly StatelessDependencyDeclarer dependencyDeclarer;

        private readonly DocumentNode owner;
        private readonly PropertyName propertyName;

        private Trigger trigger;

        /// <summary>
        /// A constructor used by shared
        /// </summary>
        /// <param name="sharedEventRelay">The instance to share from</param>
        /// <param name="sharedComponentFactory">The share operation factory</param>
        public ViewEventRelay(SharedViewEventRelay sharedEventRelay, SharedComponentFactory sharedComponentFactory)
            : this((ViewEventRelay)sharedEventRelay, sharedComponentFactory) { }

        #region Instance Lifecycle

        /// <summary>
        /// A constructor to create a new event relay, that should be called by creation methods.
        /// </summary>
        /// <seealso cref="RuntimeProperties.CreationMethods"/>
        /// <param name="owner">The owning node of the relay</param>
        /// <param name="propertyName">The name of the relay property</param>
        /// <param name="dependencyDeclarer">The method to use for creating the allocated trigger</param>
        [DoNotUseOutsideAssembly]
        internal ViewEventRelay(DocumentNode owner, PropertyName propertyName, StatelessDependencyDeclarer dependencyDeclarer)
        {
            this.propertyName = propertyName;
            this.owner = owner;
            this.dependencyDeclarer = dependencyDeclarer;

            // The trigger exists only between activation and teardown.
            trigger = null;
        }

        /// <summary>
        /// A protected constructor for cloning
        /// </summary>
        /// <param name="eventRelay">The instance to clone from</param>
        /// <param name="sharedComponentFactory">If not null, the existing SharedComponentFactory. Otherwise, the share operation factory. </param>
        protected ViewEventRelay(ViewEventRelay eventRelay, SharedComponentFactory sharedComponentFactory)
        {
            owner = eventRelay.owner;
            dependencyDeclarer = eventRelay.dependencyDeclarer;

            // The trigger is set from the factory callback rather than copied from the source, so
            // this copy holds whatever instance the share operation hands out for the source
            // relay's trigger.
            sharedComponentFactory.Get<Trigger>(eventRelay.trigger, shared => trigger = shared);

            propertyName = eventRelay.propertyName;
        }
        #endregion

        #region INotPersisted implementation
        /// <summary>
        /// Both activation paths do the same setup; firstGeneration is not used.
        /// </summary>
        void INotPersistedProperty.Activate(int firstGeneration)
        {
            SetUpTriggers();
        }

        void INotPersistedProperty.ActivateForConfigureForRuntimeAttach()
        {
            SetUpTriggers();
        }

        /// <summary>
        /// Teardown runs whether or not isStreaming is set.
        /// </summary>
        void INotPersistedProperty.OnAncestorDetachedOrInvalidated(bool isStreaming)
        {
            TearDownTriggers();
        }

        void INotPersistedProperty.OnAncestorDetachedOrInvalidatedDuringConfigureForRuntimeAttach()
        {
            TearDownTriggers();
        }

        PropertyName INotPersistedProperty.PropertyName
        {
            get { return propertyName; }
        }

        void INotPersistedProperty.ReleaseValueManager()
        {
        }

        #endregion

        #region ISharedComponent implementation

        ISharedComponent ISharedComponent.FromShared(SharedComponentFactory sharedComponentFactory)
        {
            return FromSharedCore(sharedComponentFactory);
        }

        void ISharedComponent.RemoveSessionOverrides()
        {
            SessionOverrides.CurrentOverrides.RemoveValueThreadSafe(this);
        }

        ISharedComponent ISharedComponent.ToShared(SharedComponentFactory sharedComponentFactory)
        {
            return new SharedViewEventRelay(this, sharedComponentFactory);
        }

        #endregion ISharedComponent implementation

        #region IThreadSafeInvalidationTarget Members
        void IThreadSafeInvalidationTarget.OnInvalidationTriggerFired(InvalidationLevel invalidationLevel, InvalidationReason invalidationReason, ChangedProperty changedProperty)
        {
            // The change is first queued as an event for the affected view, then passed on to
            // dependants of this runtime property on the same view.
            owner.EnqueueEventForNotPersistedProperty(propertyName, changedProperty.DocumentViewKey, changedProperty.Trace);
            owner.DocumentNodeInternals.DocumentNodeSnapshotMultiplexor.FireRuntimePropertyValueInvalidationTriggers(propertyName, changedProperty.DocumentViewKey, invalidationLevel, invalidationReason, false, changedProperty.Trace);
        }
        #endregion IThreadSafeInvalidationTarget Members

        #region Internal methods

        #region From Shared
        /// <summary>
        /// A protected method that serves as an abstract constructor for unsharing instances.
        /// </summary>
        /// <param name="sharedComponentFactory">The operation factory of the unshare operation</param>
        /// <returns>A non-shared instance of the class</returns>
        protected virtual ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory)
        {
            // The base relay cannot be unshared; only an override in a shared subclass may return
            // an instance.
            throw ExceptionHelper.InvalidOperation("Attempt to unshare a non-shared {0}", GetType());
        }
        #endregion

        #endregion

        /// <summary>
        /// Execute at activation (even if it already exists).
        /// </summary>
        private void SetUpTriggers()
        {
            // A new trigger is built from the owner on every activation, replacing any earlier
            // one, even if the relay already existed.
            Trigger = dependencyDeclarer(owner);

            // The lambda gets no view argument, so ForEachDocumentView has to make each open view
            // current in turn; one dependency is registered per open view.
            SessionOverrides.CurrentOverrides.DocumentViewManager.ForEachDocumentView(() => Trigger.AddRuntimePropertyValueDependencies(this));
        }

        /// <summary>
        /// Execute at deactivation (even if we are going to continue to exist).
        /// </summary>
        private void TearDownTriggers()
        {
            // Dependencies must be removed from every view before the trigger is cleared, because
            // the lambda reads Trigger and would fail once it is null.
            SessionOverrides.CurrentOverrides.DocumentViewManager.ForEachDocumentView(() => Trigger.RemoveRuntimePropertyValueDependencies(this));

            Trigger = null;
        }

        /// <summary>
        /// Virtual so a subclass can change where the trigger is kept; all methods of this class go
        /// through it, and only the cloning constructor writes the field directly.
        /// </summary>
        protected virtual Trigger Trigger
        {
            set { trigger = value; }
            get { return trigger; }
        }

        /// <summary>
        /// Hooks trigger from this to a particular document view.
        /// </summary>
        /// <param name="documentView">The document view to hook to</param>
        public void AttachDocumentView(DocumentView documentView)
        {
            // Precondition: the relay must be activated, or Trigger is null and this throws.
            // DocumentView.Use makes the given view current for the registration.
            DocumentView.Use(documentView, () => Trigger.AddRuntimePropertyValueDependencies(this));
        }

        /// <summary>
        /// Unhooks trigger from this from a particular document view.
        /// </summary>
        /// <param name="documentView">The document view to unhook from</param>
        public void DetachDocumentView(DocumentView documentView)
        {
            // Also needs a non-null Trigger, so detaching after teardown throws.
            DocumentView.Use(documentView, () => Trigger.RemoveRuntimePropertyValueDependencies(this));
        }
    }
}
