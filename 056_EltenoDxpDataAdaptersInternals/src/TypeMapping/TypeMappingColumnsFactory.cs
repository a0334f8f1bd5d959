/*
 * Delegate that maps a table schema, a column name and a TypeInfo to a read-only list of mutable
 * column schemas.
 */
namespace Elteno.Dxp.Data.Adapters.Internals.TypeMapping
{
    using Elteno.Dxp.Data.Access;
    using System.Collections.Generic;

    internal delegate IReadOnlyList<MutableDataColumnSchema> TypeMappingColumnsFactory(MutableDataTableSchema table, string columnName, TypeInfo info);
}
