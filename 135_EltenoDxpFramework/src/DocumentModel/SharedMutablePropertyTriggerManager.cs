using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A wrapper for <see cref="MutablePropertyTriggerManager{T}"/> that hold shared state, useful when the shared state should not be published.
    /// </summary>
    /// <typeparam name="T">The type of the managed value.</typeparam>
    [DoNotUseOutsideAssembly]
    internal class SharedMutablePropertyTriggerManager<T> : MutablePropertyTriggerManager<T>
    {
        /// <summary>
        /// Creates a new shared value manager.
        /// </summary>
        /// <param name="triggerManager">Won't be modified.</param>
        /// <param name="sharedComponentFactory">The factory to be used when creating shared components.</param>
        public SharedMutablePropertyTriggerManager(MutablePropertyTriggerManager<T> triggerManager, SharedComponentFactory sharedComponentFactory) : base(triggerManager, sharedComponentFactory) { }

        /// <summary>
        /// Gets or sets the <see cref="UnfoldManager{TEventHandlerConnection,T}"/> that is responsible for handling the internal event handlers.
        /// </summary>
        protected override UnfoldManager<InternalEventHandlerConnection, T> InternalTriggers
        {
            get
            {
                UnfoldManager<InternalEventHandlerConnection, T> internalTriggers;
                // Internal triggers are looked up per session, and the shared base is used until a
                // session assigns its own.
                if (SessionOverrides.CurrentOverrides.TryGetInternalUnfoldManagerThreadSafe(this, out internalTriggers))
                {
                    return internalTriggers;
                }
                return base.InternalTriggers;
            }
            set
            {
                // Assignments are stored only for the current session, so trigger wiring in one
                // session does not leak into the others.
                SessionOverrides.CurrentOverrides.SetInternalUnfoldManagerThreadSafe(this, value);
            }
        }
        /// <summary>
        /// Gets or sets the <see cref="UnfoldManager{TEventHandlerConnection,T}"/> that is responsible for handling the external event handlers.
        /// </summary>
        protected override UnfoldManager<ExternalEventHandlerConnection, T> ExternalTriggers
        {
            get
            {
                UnfoldManager<ExternalEventHandlerConnection, T> externalTriggers;
                // External triggers are kept per session, like the internal ones, but through the
                // non thread-safe accessors.
                if (SessionOverrides.CurrentOverrides.TryGetExternalUnfoldManager(this, out externalTriggers))
                {
                    return externalTriggers;
                }
                return base.ExternalTriggers;
            }
            set
            {
                SessionOverrides.CurrentOverrides.SetExternalUnfoldManager(this, value);
            }
        }

        protected override bool IsActive
		{
            get
            {
                bool isActive;
                // The active flag is also per session; a session that has never set it sees the
                // shared value.
                if (SessionOverrides.CurrentOverrides.TryGetValueThreadSafe(this, out isActive))
                {
                    return isActive;
                }
                return base.IsActive;
            }
            set
            {
                SessionOverrides.CurrentOverrides.SetValueThreadSafe(this, value);
            }
        }

        /// <summary>
        /// Creates a copy of this shared value manager.
        /// </summary>
        /// <param name="sharedComponentFactory">The factory to be used when creating nested shared components.</param>
        /// <returns>A copy of this shared value manager.</returns>
        protected override ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory)
        {
            // Unsharing gives a plain trigger manager copied from this one, not another shared
            // wrapper.
            return new MutablePropertyTriggerManager<T>(this, sharedComponentFactory);
        }
    }
}
