/*
 * Lists the kinds of items in a data source, from schemas down to procedure columns.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.InformationModel {
	[DoNotUseOutsideAssembly]
	internal enum DataSourceItemType {
		DataSourceSchema,
		DataSourceCatalog,
		DataSourceTable,
		DataSourceTableAlias,
		DataSourceProcedure,
		DataSourceColumn,
		DataSourceProcedureColumn
	}
}
