/*
 * Abstracts schema discovery over a database provider: it lists schemas, tables, views and columns
 * as DataTable results, and also quotes identifiers and checks type support.
 */
using Elteno.Dxp.Internal;
using System.Data;


namespace Elteno.Dxp.Data.Import {
	using DataTable = System.Data.DataTable;
	internal interface IDataProviderManager {
		bool IsOleDbProvider { get; }

		string SchemaSeparator { get; }

		DataTable GetSchemas();

		DataTable GetTables();

		DataTable GetLinkedTables();

		DataTable GetViews();

		DataTable GetColumns(string tableCatalog, string tableSchema, string tableOrViewName);

		string[] GetPrimaryKeys(string tableName);

		string QuoteIdentifier(string identifier);

		bool IsSupportedType(object dataType);
	}
}
