using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.Internals
{
    /// <summary>
    /// A base class for all typed data adapter builders.
    /// </summary>
    /// <typeparam name="TAdapter">The type of the data adapter that is built.</typeparam>
    public abstract class DataAdapterBuilder<TAdapter> : DataAdapterBuilder where TAdapter : DataAdapter
    {
        /// <summary>
        /// Loads the contents of the <paramref name="adapter"/> parameter into this builder.
        /// </summary>
        /// <param name="adapter">The data adapter to load from.</param>
        protected abstract void LoadCore(TAdapter adapter);

        /// <summary>
        /// Loads the contents of the <paramref name="adapter"/> parameter, which must be of type
        /// <typeparamref name="TAdapter"/>, into this builder.
        /// </summary>
        /// <param name="adapter">The data adapter to load from.</param>
        protected sealed override void LoadCore(DataAdapter adapter)
        {
            LoadCore((TAdapter)adapter);
        }

        /// <summary>
        /// Builds a new data adapter applying current settings.
        /// </summary>
        /// <returns>A built data adapter of the specific type <typeparamref name="TAdapter"/>.</returns>
        protected abstract TAdapter BuildTypedCore();

        /// <summary>
        /// Builds a new data adapter applying current settings.
        /// </summary>
        /// <returns>A built data adapter of the specific type <typeparamref name="TAdapter"/>.</returns>
        public TAdapter BuildTyped()
        {
            // Both public build paths end in BuildTypedCore, so a derived builder supplies the
            // construction logic once.
            return BuildTypedCore();
        }

        /// <summary>
        /// Builds a new data adapter applying current settings.
        /// </summary>
        /// <returns>The built data adapter.</returns>
        protected sealed override DataAdapter BuildCore()
        {
            // Sealed so the untyped Build path cannot diverge from BuildTyped; derived classes
            // override BuildTypedCore instead.
            return BuildTypedCore();
        }
    }
}
