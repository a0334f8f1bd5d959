using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Internals.Tabular.Db;

namespace Elteno.Dxp.Data.Adapters.Vertica
{
	internal class VerticaIdentifierFactory : DbIdentifierFactory
	{
		public const string SchemaAttribute = "Schema";

		/// <summary>
		/// Creates a <see cref="TableIdentifier"/> by also saving the schema attribute.
		/// </summary>
		/// <param name="catalog">The catalog.</param>
		/// <param name="schema">The schema.</param>
		/// <param name="tableName">The table name.</param>
		public override TableIdentifier CreateTableIdentifier(string catalog, string schema, string tableName)
		{
			// The base identifier is rebuilt so the schema travels in its attributes as well as
			// its schema field.
			TableIdentifier tableIdentifier = base.CreateTableIdentifier(catalog, schema, tableName);

			Dictionary<string, string> attr = tableIdentifier.Attributes.ToDictionary(a => a.Key, a => a.Value);
			// An empty or null schema adds no attribute, but the schema value is still passed to
			// the new identifier.
			if (!string.IsNullOrEmpty(schema)) attr[SchemaAttribute] = schema;

			return new TableIdentifier(tableIdentifier.Name, tableIdentifier.DisplayName, schema, attr);
		}
	}
}
