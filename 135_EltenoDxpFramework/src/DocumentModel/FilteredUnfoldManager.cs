namespace Elteno.Dxp.Framework.DocumentModel
{
    using System.Diagnostics.CodeAnalysis;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Framework.DocumentModel.State;
    using Elteno.Dxp.Framework.DocumentModel.Triggers;

    /// <summary>
    /// Used to encapsulate the logic of managing an <see cref="UnfoldManager{TKey, TValue}"/> and it's related <see cref="InvalidationFilterManager"/>.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class FilteredUnfoldManager<T> : ISharedComponent
    {
        /// <summary>
        /// Both managers are swapped in place by ToShared and FromShared through the setter
        /// callbacks, so they are not readonly.
        /// </summary>
        private InvalidationFilterManager invalidationFilterManager;
        private UnfoldManager<ViewPropertyInvalidationFilter, T> unfoldManager;

        #region ISharedComponent Members

        /// <summary>
        /// Constructs a new instance of the <see cref="FilteredUnfoldManager{T}"/> class.
        /// </summary>
        public FilteredUnfoldManager()
        {
                this.unfoldManager = new UnfoldManager<ViewPropertyInvalidationFilter, T>();
            this.invalidationFilterManager = new InvalidationFilterManager();
        }

        /// <summary>
        /// Gets the <see cref="InvalidationFilterManager"/> connected to this component.
        /// </summary>
        public InvalidationFilterManager InvalidationFilterManager
        {
            get { return this.invalidationFilterManager; }
        }

        /// <summary>
        /// Gets the <see cref="UnfoldManager{TKey, TValue}"/> connected to this component.
        /// </summary>
        public UnfoldManager<ViewPropertyInvalidationFilter, T> UnfoldManager
        {
            get { return this.unfoldManager; }
        }

        /// <summary>
        /// Returns an object indicating whether or not this component is empty.
        /// If an object is empty it is not stored at all in the backing store.
        /// Typically, the empty component will be used if the component is created at a place in 
        /// the visualization where it could be user to store some customizations. If the component
        /// is empty, i.e. equal to the default, no storage is needed. This lessens the 
        /// visualization size if customizations are not used.
        /// </summary>
        /// <returns>True if the component is empty, false otherwise.</returns>
        public bool IsEmpty()
        {
            // Empty only when both parts are empty; otherwise the component has to be stored.
            return this.unfoldManager.IsEmpty && this.invalidationFilterManager.IsEmpty;
        }

        /// <summary>
        /// Creates a clone of this component that can be shared.
        /// </summary>
        /// <param name="sharedComponentFactory">Creator of shared components.</param>
        /// <returns>Clone of this object.</returns>
        /// <exception cref="DocumentModelException">A problem in the document model framework occured.</exception>
        public ISharedComponent ToShared(SharedComponentFactory sharedComponentFactory)
        {
            // The factory may hand back a shared instance through the callback; this object itself
            // is returned, mutated, rather than a new clone.
            sharedComponentFactory.Get<UnfoldManager<ViewPropertyInvalidationFilter, T>>(this.unfoldManager, value => this.unfoldManager = value);
            sharedComponentFactory.Get<InvalidationFilterManager>(this.invalidationFilterManager, value => this.invalidationFilterManager = value);            
            return this;
        }

        /// <summary>
        /// Creates a clone of this shared component that can be used as an regular component again.
        /// </summary>
        /// <param name="sharedComponentFactory">Creator of shared components.</param>
        /// <returns>Clone of this object.</returns>
        /// <exception cref="DocumentModelException">A problem in the document model framework occured.</exception>
        public ISharedComponent FromShared(SharedComponentFactory sharedComponentFactory)
        {
            // The same calls as ToShared; the factory decides the direction of the swap.
            sharedComponentFactory.Get(this.unfoldManager, value => this.unfoldManager = value);
            sharedComponentFactory.Get(this.invalidationFilterManager, value => this.invalidationFilterManager = value);
            return this;
        }

        public void RemoveSessionOverrides()
        {
            // Nothing to do
        }
        #endregion
    }
}
