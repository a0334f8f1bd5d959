/*
 * Pairs the final query text with its parameters, each carrying a key, a raw value and type info.
 * The parameter sequence is copied into a list once, so callers can iterate it for logging and for
 * parameter infos.
 */
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Data.Adapters.Internals.TypeMapping;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular
{
    internal sealed class PreparedParameter
    {
        public PreparedParameter(string key, object value, TypeInfo typeInfo)
        {
            Key = key;
            Value = value;
            TypeInfo = typeInfo;
        }

        public string Key { get; }

        public object Value { get; }

        public TypeInfo TypeInfo { get; }
    }

    internal sealed class PreparedQuery
    {
        public PreparedQuery(string formattedQuery, IEnumerable<PreparedParameter> parameterValues)
        {
            FormattedQuery = formattedQuery;
            ParameterValues = parameterValues.ToList();
        }

        public string FormattedQuery { get; }

        public IReadOnlyList<PreparedParameter> ParameterValues { get; }
    }
}
