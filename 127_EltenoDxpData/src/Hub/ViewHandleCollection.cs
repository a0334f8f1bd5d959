namespace Elteno.Dxp.Data.Hub
{
    using System;

    using Elteno.Dxp.Data.Hub;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.ImmutableCollections;
    using Elteno.Dxp.Internal;

    /// <summary>
    /// Immutable array of ViewHandle objects.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ViewHandleCollection : IDisposable, IDisposableRuntimePropertyValue
    {
        private readonly ImmutableList<ViewHandle> storage;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewHandleCollection"/> class with the given <c>ViewHandles</c>.
        /// </summary>
        /// <param name="items">The items</param>
        public ViewHandleCollection(params ViewHandle[] items)
        {
            storage = new ImmutableList<ViewHandle>(items);
        }

        /// <summary>
        /// Gets the ViewHandle at the given index.
        /// </summary>
        public ViewHandle this[int index] { get { return storage[index]; } }

        /// <inheritdoc />
        public void Dispose()
        {
            // Releases one reference per element. A handle stored twice is released twice.
            foreach (ViewHandle viewHandle in storage)
            {
                viewHandle.Dispose();
            }
        }

        void IDisposable.Dispose()
        {
            Dispose();
        }

        void IDisposableRuntimePropertyValue.Dispose()
        {
            Dispose();
        }
    }
}
