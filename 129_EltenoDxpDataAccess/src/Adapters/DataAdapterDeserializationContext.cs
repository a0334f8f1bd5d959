using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Contains settings for how a data adapter is to be configured during deserialization.
    /// </summary>
    [DataAccessApi]
    public sealed class DataAdapterDeserializationContext
    {
        /// <summary>
        /// Internal constructor, so only this library creates deserialization contexts.
        /// </summary>
        internal DataAdapterDeserializationContext(bool useDatabaseCredentials, DataAdapterAliasName aliasName)
        {
            this.UseDatabaseCredentials = useDatabaseCredentials;
            this.AliasName = aliasName;
        }

        /// <summary>
        /// Gets a value indicating that database credentials is to be used for authenticating against the database.
        /// </summary>
        public bool UseDatabaseCredentials { get; }

        /// <summary>
        /// Gets the alias name that is to be used during deserialization of an alias-based data adapter.
        /// </summary>
        public DataAdapterAliasName AliasName { get; }
    }
}
