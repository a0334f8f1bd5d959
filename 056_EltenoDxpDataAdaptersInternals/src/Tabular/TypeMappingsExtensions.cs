/*
 * Adds external columns to a table schema through TypeMappings and reports the columns it cannot
 * map. A column counts as unsupported when AddColumns yields nothing for it. Unless
 * ignoreUnsupportedColumns is set, all unsupported columns are listed together in one error, one
 * line each, instead of stopping at the first.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals.Properties;
using Elteno.Dxp.Data.Adapters.Internals.TypeMapping;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular {
	internal static class TypeMappingsExtensions {
		public static void MapSchemaColumns(this TypeMappings typeMappings, log4net.ILog logger, MutableDataTableSchema tableSchema, IEnumerable<ExternalColumn> columns, bool ignoreUnsupportedColumns) {
			int cnt = 0;
			List<ExternalColumn> unsupportedColumns = new List<ExternalColumn>();
			foreach (ExternalColumn column in columns) {
				if (!typeMappings.AddColumns(tableSchema, column.Name, column.TypeInfo).Any()) {
					unsupportedColumns.Add(column);
				}
				cnt++;
			}

			logger.DebugFormat("Retrieved {0} column(s).", cnt);

			if (unsupportedColumns.Any() && !ignoreUnsupportedColumns) {
				StringBuilder sb = new StringBuilder();
				foreach (ExternalColumn column in unsupportedColumns) {
					// The type is shown by its external name when there is one, otherwise by the
					// numeric provider type. Custom query columns always take the second path,
					// since their external name is null.
					object externalTypeName = column.TypeInfo.ExternalName ?? (object)column.TypeInfo.ProviderType;
					sb.AppendFormat(CultureInfo.InvariantCulture, Internals.Properties.Resources.TypeMappingDetailedError, column.Name, externalTypeName)
						.AppendLine();
				}
				throw ExceptionHelper.Exception(DataAdapterMethodError.CreateKnownRuntimeError(Internals.Properties.Resources.TypeMappingErrorTitle, new[] { new LocalizedKeyValuePair(string.Empty, sb.ToString()) }));
			}
		}
	}
}
