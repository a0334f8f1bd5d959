/*
 * Chooses a formatter for a function call by its name, with a fallback. TryFormat first tries the
 * formatter registered for the name. It tries the default when there is none or that one declines,
 * and it returns false only when neither handles the call.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    internal class FunctionCallFormatterMap : IFunctionCallFormatter
    {
        private readonly IReadOnlyDictionary<string, IFunctionCallFormatter> formatterMap;

        private readonly IFunctionCallFormatter defaultFormatter;

        public FunctionCallFormatterMap(IEnumerable<KeyValuePair<string, IFunctionCallFormatter>> formatterMap, IFunctionCallFormatter defaultFormatter)
        {
            // Lookup ignores case, so UCASE and ucase find the same entry; two keys that differ
            // only in case make ToDictionary throw.
            this.formatterMap = formatterMap.ToDictionary(
                kv => kv.Key,
                kv => kv.Value,
                System.StringComparer.OrdinalIgnoreCase);
            this.defaultFormatter = defaultFormatter;
        }

        public bool TryFormat(SqlFunctionCall value, IQueryFormatAppender appender)
        {
            if (formatterMap.TryGetValue(value.Name, out var formatter))
            {
                if (formatter.TryFormat(value, appender))
                {
                    return true;
                }
            }

            if (defaultFormatter != null)
            {
                if (defaultFormatter.TryFormat(value, appender))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
