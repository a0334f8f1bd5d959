using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// A builder-pattern class to create instances of <see cref="DataAdapter"/>.
    /// </summary>
    [DataAccessApi]
    public abstract class DataAdapterBuilder
    {
        /// <summary>
        /// Creates a new <see cref="DataAdapter"/> instance.
        /// </summary>
        /// <returns>An instance of <see cref="DataAdapter"/>.</returns>
        protected abstract DataAdapter BuildCore();

        /// <summary>
        /// Loads settings from the provided <see cref="DataAdapter"/> instance into this builder.
        /// </summary>
        /// <param name="adapter">The instance of <see cref="DataAdapter"/> to load from.</param>
        protected abstract void LoadCore(DataAdapter adapter);

        /// <summary>
        /// Creates a new <see cref="DataAdapter"/> instance.
        /// </summary>
        /// <returns>An instance of <see cref="DataAdapter"/>.</returns>
        public DataAdapter Build()
        {
            // Public entry point that delegates straight to the abstract Core method, so
            // subclasses implement only BuildCore.
            return BuildCore();
        }

        /// <summary>
        /// Loads settings from the provided <see cref="DataAdapter"/> instance into this builder.
        /// </summary>
        /// <param name="adapter">The instance of <see cref="DataAdapter"/> to load from.</param>
        public void Load(DataAdapter adapter)
        {
            // Loading is entirely up to the subclass. The base class does not reset any builder
            // state first.
            LoadCore(adapter);
        }
    }
}
