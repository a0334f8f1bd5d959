using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Defines a base class for database-based data adapter connection.
    /// </summary>
    [DataAccessApi]
    public abstract class DatabaseAdapterConnection : DataAdapterConnection
    {
        /// <summary>
        /// <see cref="Elteno.Dxp.Data.Access.Adapters.DataAdapterConnection(Elteno.Dxp.Data.Access.Adapters.IDataAdapterExecutionContext)"/>
        /// </summary>
        protected DatabaseAdapterConnection(IDataAdapterExecutionContext executionContext) : base(executionContext)
        {
        }
    }
}
