/*
 * Delegate that maps a table schema, a parameter name and a TypeInfo to a read-only list of
 * mutable named parameters.
 */
namespace Elteno.Dxp.Data.Adapters.Internals.TypeMapping
{
    using Elteno.Dxp.Data.Access;
    using System.Collections.Generic;

    internal delegate IReadOnlyList<MutableDataTableNamedParameter> TypeMappingParametersFactory(MutableDataTableSchema table, string parameterName, TypeInfo info);
}
