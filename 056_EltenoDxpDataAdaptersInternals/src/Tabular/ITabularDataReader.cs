using System;
using System.Collections.Generic;
using System.Threading;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular
{
    /// <summary>
    /// A data reader that cannot exist unbound and provides a complete set of columns/rows semantics.
    /// </summary>
    /// <remarks>Instances implementing this interface is expected to implemented <see cref="IDataReader"/> as well.</remarks>
    internal interface ITabularDataReader : IDisposable
    {
        /// <summary>
        /// Gets a list of column types as supported in <see cref="T:System.Data.Common.DbDataReader">DbDataReader</see>. This
        /// dictates the size of the object[] array yielded
        /// </summary>
        IReadOnlyList<Type> ColumnTypes { get; }

        /// <summary>
        /// Reads the rows.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>An enumeration of rows. The size of each row is the same as the list returned from <see cref="ColumnTypes"/></returns>
        IEnumerable<object[]> ReadRows(CancellationToken cancellationToken);
    }
}
