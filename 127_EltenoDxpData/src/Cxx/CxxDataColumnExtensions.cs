using System.Collections.Generic;
using System.Collections.Immutable;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cxx
{
    [DoNotUseOutsideAssembly]
    internal static class CxxDataColumnExtensions
    {
        /// <summary>
        /// Wraps each column in a new CachedDataColumn, keeping input order; an empty list yields
        /// an empty result, and a null list throws on enumeration.
        /// </summary>
        public static IList<IDataColumn> ConvertToIDataColumn(this IList<CxxDataColumn> cxxDataColumns)
        {
            var dataColumns = new List<IDataColumn>();
            foreach (var cxxDataColumn in cxxDataColumns)
            {
                dataColumns.Add(new CachedDataColumn(cxxDataColumn));
            }
            return dataColumns;
        }

        /// <summary>
        /// Gets the engine column behind <paramref name="column"/>, as
        /// <see cref="DataColumn.GetImplementationColumn(IDataColumn)"/> does; null where it has none.
        /// </summary>
        public static CxxDataColumn GetImplementationColumn(this IDataColumn column)
        {
            return DataColumn.GetImplementationColumn(column);
        }

        /// <summary>
        /// Gets the engine hierarchy behind <paramref name="column"/>, as
        /// <see cref="DataColumn.GetImplementationHierarchy(IDataColumn)"/> does.
        /// </summary>
        public static CxxDataHierarchy GetImplementationHierarchy(this IDataColumn column)
        {
            return DataColumn.GetImplementationHierarchy(column);
        }
    }
}
