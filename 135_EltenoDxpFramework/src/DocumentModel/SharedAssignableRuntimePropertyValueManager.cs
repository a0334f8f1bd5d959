using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A wrapper (syntax quirk for a) <see cref="AssignableRuntimePropertyValueManager{T}"/> that holds shared state, useful when the shared state should not be published.
    /// </summary>
    /// <typeparam name="T">The type of the managed value.</typeparam>
    [DoNotUseOutsideAssembly]
    internal class SharedAssignableRuntimePropertyValueManager<T> : AssignableRuntimePropertyValueManager<T>, ISharedAssignableRuntimePropertyValueManager
    {
        /// <summary>
        /// Creates a new shared value manager.
        /// </summary>
        /// <param name="other">Won't be modified.</param>
        /// <param name="sharedComponentFactory">The factory to be used when creating shared components.</param>
        public SharedAssignableRuntimePropertyValueManager(AssignableRuntimePropertyValueManager<T> other, SharedComponentFactory sharedComponentFactory) : base(other, sharedComponentFactory) { }

        /// <summary>
        /// Gets the assignable runtime property value.
        /// </summary>
        protected override AssignableRuntimePropertyValue<T> RuntimePropertyValue
        {
            get
            {
                AssignableRuntimePropertyValue<T> runtimePropertyValue;
                // The current session's override wins; until a session assigns a value, every
                // session reads the value held by the shared base.
                if (SessionOverrides.CurrentOverrides.TryGetRuntimePropertyValue(this, out runtimePropertyValue))
                {
                    return runtimePropertyValue;
                }
                return base.RuntimePropertyValue;
            }
            set
            {
                // Assignments go only to the current session's overrides, so the shared base value
                // is never changed through this wrapper and other sessions keep their own values.
                SessionOverrides.CurrentOverrides.SetRuntimePropertyValue(this, value);
            }
        }

        /// <summary>
        /// Gets the <see cref="AssignableRuntimePropertyUserModificationManager"/> that handles the user modifications of this value manager.
        /// </summary>
        /// <returns>The <see cref="AssignableRuntimePropertyUserModificationManager"/> that handles the user modifications of this value manager.</returns>
        protected override AssignableRuntimePropertyUserModificationManager GetOrCreateAssignableRuntimePropertyUserModificationManager()
        {
            // Each session gets its own user modification manager, keyed by this shared instance,
            // so user changes made in one session are not seen by another.
            var sessionOverrides = SessionOverrides.CurrentOverrides;
            return sessionOverrides.GetOrCreateAssignableRuntimePropertyUserModificationManager(this);
        }

        /// <summary>
        /// Creates a copy of this shared value manager.
        /// </summary>
        /// <param name="sharedComponentFactory">The factory to be used when creating nested shared components.</param>
        /// <returns>A copy of this shared value manager.</returns>
        public override ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory)
        {
            // Unsharing yields a non-shared manager built from this one; the shared instance
            // itself is left as it is.
            return new NonSharedAssignableRuntimePropertyValueManager<T>(this, sharedComponentFactory);
        }

        /// <summary>
        /// Throws an invalid operation exception.
        /// </summary>
        /// <param name="sharedComponentFactory">The factory to be used when creating shared components.</param>
        /// <returns>Never returns.</returns>
        public override ISharedComponent ToSharedCore(SharedComponentFactory sharedComponentFactory)
        {
            // A shared manager must not be wrapped again, since that would put a second layer of
            // session overrides on top of the first.
            throw new System.InvalidOperationException("Attemt to share a value manager that is already shared");
        }
    }
}
