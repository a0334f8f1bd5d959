/*
 * Holds the result column names under which a foreign-key metadata row reports the constraint
 * name, the ordinal position, and the catalog, schema, table and column of both the referencing
 * and the referenced side. QueryBasedForeignKeysLoader passes an instance to its base loader
 * together with its query.
 */
namespace Elteno.Dxp.Data.Adapters.Internals.Tabular.Db
{
	internal sealed class ForeignKeyMetadataColumnNames
	{
		public ForeignKeyMetadataColumnNames(string constraintNameColumn, string ordinalPositionColumn, string fkCatalogColumn, string fkSchemaColumn, string fkTableColumn, string fkColumnColumn, string pkCatalogColumn, string pkSchemaColumn, string pkTableColumn, string pkColumnColumn)
		{
			ConstraintNameColumn = constraintNameColumn;
			OrdinalPositionColumn = ordinalPositionColumn;
			FkCatalogColumn = fkCatalogColumn;
			FkSchemaColumn = fkSchemaColumn;
			FkTableColumn = fkTableColumn;
			FkColumnColumn = fkColumnColumn;
			PkCatalogColumn = pkCatalogColumn;
			PkSchemaColumn = pkSchemaColumn;
			PkTableColumn = pkTableColumn;
			PkColumnColumn = pkColumnColumn;
		}

		public string ConstraintNameColumn { get; }
		public string OrdinalPositionColumn { get; }
		public string FkCatalogColumn { get; }
		public string FkSchemaColumn { get; }
		public string FkTableColumn { get; }
		public string FkColumnColumn { get; }
		public string PkCatalogColumn { get; }
		public string PkSchemaColumn { get; }
		public string PkTableColumn { get; }
		public string PkColumnColumn { get; }

		/// <summary>
		/// Upper-case names with FK_ and PK_ prefixes; a query whose rows use other names needs its
		/// own instance built with the constructor.
		/// </summary>
		public static readonly ForeignKeyMetadataColumnNames Default = new ForeignKeyMetadataColumnNames(
			constraintNameColumn: "CONSTRAINT_NAME",
			ordinalPositionColumn: "ORDINAL_POSITION",
			fkCatalogColumn: "FK_TABLE_CATALOG",
			fkSchemaColumn: "FK_TABLE_SCHEMA",
			fkTableColumn: "FK_TABLE_NAME",
			fkColumnColumn: "FK_COLUMN_NAME",
			pkCatalogColumn: "PK_TABLE_CATALOG",
			pkSchemaColumn: "PK_TABLE_SCHEMA",
			pkTableColumn: "PK_TABLE_NAME",
			pkColumnColumn: "PK_COLUMN_NAME");
	}
}
