using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A wrapper for <see cref="Triggers{T}"/> that hold shared state, useful when the shared state should not be published.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class SharedTriggers<T> : Triggers<T> where T : class, ISharedComponent
    {
        /// <summary>
        /// Creates a new shared triggers.
        /// </summary>
        /// <param name="triggers">Won't be modified.</param>
        /// <param name="sharedComponentFactory">The factory to be used when creating shared components.</param>
        public SharedTriggers(Triggers<T> triggers, SharedComponentFactory sharedComponentFactory) : base(triggers, sharedComponentFactory) { }

        /// <summary>
        /// Gets a value indicating whether this object has defined property triggers based on his used variables.
        /// </summary>
        internal override bool HasPropertyTriggers
        {
            get
            {
				// Triggers already present on the shared base count for every session; otherwise
				// only the current session's overrides are checked.
				if (base.HasPropertyTriggers)
				{
					return true;
				}
                IDictionary<PropertyName, IBag<T>> propertyTriggers;
                // A stored null counts as having no triggers.
                return SessionOverrides.CurrentOverrides.TryGetPropertyTriggers(this, out propertyTriggers) && propertyTriggers != null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this object has defined sub tree triggers based on his used variables.
        /// </summary>
        internal override bool HasSubTreePropertyTriggers
        {
            get
            {
                if (base.HasSubTreePropertyTriggers)
				{
					return true;
				}
				IDictionary<KeyValuePair<System.Type, PropertyName>, IBag<T>> propertyTriggers;
                return SessionOverrides.CurrentOverrides.TryGetSubTreePropertyTriggers(this, out propertyTriggers) && propertyTriggers != null;
            }
        }

        /// <summary>
        /// Gets a <see cref="IDictionary{TKey,TValue}"/> that contains all property triggers.
        /// </summary>
        protected override IDictionary<PropertyName, IBag<T>> PropertyTriggers
        {
            get
            {
                // If the shared base has triggers, they are returned and updated for all sessions,
                // and no session dictionary is created.
                if (base.HasPropertyTriggers)
				{
					return base.PropertyTriggers;
				}
				IDictionary<PropertyName, IBag<T>> propertyTriggers;
                if (SessionOverrides.CurrentOverrides.TryGetPropertyTriggers(this, out propertyTriggers))
                {
                    return propertyTriggers;
                }
                // On first access without base triggers, each session gets its own empty
                // dictionary, stores it and reuses it on later calls.
                propertyTriggers = new LinearSearchDictionary<PropertyName, IBag<T>>();
                SessionOverrides.CurrentOverrides.SetPropertyTriggers(this, propertyTriggers);
                return propertyTriggers;
            }
        }
        
		/// <summary>
        /// Gets a <see cref="IDictionary{TKey,TValue}"/> that contains all sub tree property triggers.
        /// </summary>
        protected override IDictionary<KeyValuePair<System.Type, PropertyName>, IBag<T>> SubTreePropertyTriggers
        {
            get
            {
                // This follows the same rule as the property triggers: base triggers are shared,
                // and otherwise a per-session dictionary is used.
                if (base.HasSubTreePropertyTriggers)
				{
					return base.SubTreePropertyTriggers;
				}
				IDictionary<KeyValuePair<System.Type, PropertyName>, IBag<T>> propertyTriggers;
                if (SessionOverrides.CurrentOverrides.TryGetSubTreePropertyTriggers(this, out propertyTriggers))
                {
                    return propertyTriggers;
                }
                // The keys are type and property pairs, so a pair-aware comparer is supplied to
                // compare them.
                propertyTriggers = new LinearSearchDictionary<KeyValuePair<System.Type, PropertyName>, IBag<T>>(KeyValuePairEqualityComparer<System.Type, PropertyName>.Instance);
                SessionOverrides.CurrentOverrides.SetSubTreePropertyTriggers(this, propertyTriggers);
                return propertyTriggers;
            }
        }

        /// <summary>
        /// Creates a copy of this object.
        /// </summary>
        /// <param name="sharedComponentFactory">The factory to be used when creating nested shared components.</param>
        /// <returns></returns>
        protected override ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory)
        {
            // Unsharing produces plain triggers copied from this instance.
            return new Triggers<T>(this, sharedComponentFactory);
        }
    }
}
