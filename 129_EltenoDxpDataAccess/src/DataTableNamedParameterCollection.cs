using System.Collections.Generic;
using System.ComponentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access
{
    /// <summary>
    /// Collection class for named parameters.
    /// </summary>
    [DataAccessApi]
    [ImmutableObject(true)]
    public sealed class DataTableNamedParameterCollection : NamedObjectReadOnlyCollection<DataTableNamedParameter>
    {
        /// <summary>
        /// Constructor for DataTableParameterCollection.
        /// </summary>
        public DataTableNamedParameterCollection(IEnumerable<DataTableNamedParameter> parameters)
            : base(parameters)
        {

        }
    }
}
