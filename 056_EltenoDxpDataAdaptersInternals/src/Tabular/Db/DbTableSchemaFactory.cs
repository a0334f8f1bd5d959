/*
 * Creates an empty mutable table schema named after a table identifier, with attributes for
 * case-insensitive collation, display group and display name; virtual so a subclass can replace
 * it.
 */
using System.Data.Common;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular.Db
{
	internal class DbTableSchemaFactory
	{
		public virtual MutableDataTableSchema CreateTableSchema(TableIdentifier table)
		{
			var tableSchema = new MutableDataTableSchema(table.Name, table.DisplayName)
			                  {
				                  Attributes =
				                  {
					                  ["CaseInsensitiveCollation"] = bool.TrueString,
					                  ["Group"] = table.DisplayGroup,
					                  ["TableDisplayName"] = table.DisplayName
				                  }
			                  };

			return tableSchema;
		}
	}
}
