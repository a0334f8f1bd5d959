using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Defines a base class for database-based data adapter builders.
    /// </summary>
    [DataAccessApi]
    public abstract class DatabaseAdapterBuilder : DataAdapterBuilder
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="databaseAdapter">The <see cref="DatabaseAdapter"/> to use when restoring .</param>
        [Obsolete("Don't use. Override LoadCore() instead and call base.LoadCore().")]
        protected DatabaseAdapterBuilder(DatabaseAdapter databaseAdapter)
        {
            Database = databaseAdapter.Database;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        protected DatabaseAdapterBuilder()
        {
            Database = null;
        }

        /// <summary>
        /// Gets the identifier of the used database.
        /// </summary>
        public string? Database { get; set; }

        /// <summary>
        /// <see cref="DataAdapterBuilder.LoadCore"/>
        /// </summary>
        protected override void LoadCore(DataAdapter adapter)
        {
            // The cast throws InvalidCastException if the adapter is not a DatabaseAdapter.
            var databaseAdapter = (DatabaseAdapter)adapter;
            Database = databaseAdapter.Database;
        }
    }
}
