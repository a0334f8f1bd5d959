/*
 * Formats set function calls by looking up a formatter for the call's name, matching names
 * case-insensitively, and falling back to a default formatter. If the named formatter declines,
 * the default is tried as well; false means neither produced output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Odbc {
	internal class SetFunctionCallFormatterMap : ISetFunctionCallFormatter {
		public SetFunctionCallFormatterMap(IEnumerable<KeyValuePair<string, ISetFunctionCallFormatter>> formatterMap, ISetFunctionCallFormatter defaultFormatter) {
			// ToDictionary throws on keys that are equal ignoring case, for example "sum" and
			// "SUM".
			this.formatterMap = formatterMap.ToDictionary(kv => kv.Key, kv => kv.Value, StringComparer.OrdinalIgnoreCase);
			this.defaultFormatter = defaultFormatter;
		}

		public bool TryFormat(SqlSetFunctionCall value, IQueryFormatAppender appender) {
			if (formatterMap.TryGetValue(value.Name, out var formatter) && formatter.TryFormat(value, appender)) {
				return true;
			} else if (defaultFormatter != null && defaultFormatter.TryFormat(value, appender)) {
				return true;
			}
			return false;
		}
		
		readonly IReadOnlyDictionary<string, ISetFunctionCallFormatter> formatterMap;
		readonly ISetFunctionCallFormatter defaultFormatter;
	}
}
