/*
 * Builds table identifiers as the base factory does and adds the catalog and schema to their
 * attributes under the public CatalogAttribute and SchemaAttribute keys.
 */
using System.Linq;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Internals.Tabular.Db;

namespace Elteno.Dxp.Data.Adapters.Composite
{
    internal class CompositeIdentifierFactory : DbIdentifierFactory
    {
        public const string CatalogAttribute = "Catalog";
        public const string SchemaAttribute = "Schema";

        public override TableIdentifier CreateTableIdentifier(string catalog, string schema, string tableName)
        {
            TableIdentifier tableIdentifier = base.CreateTableIdentifier(catalog, schema, tableName);
            // The base attributes are copied into a new dictionary. A non-empty catalog or schema
            // is added or overwrites an existing entry, and a null or empty value leaves the base
            // entry as it was.
            var attributes = tableIdentifier.Attributes.ToDictionary(a => a.Key, a => a.Value);

            if (!string.IsNullOrEmpty(catalog))
            {
                attributes[CatalogAttribute] = catalog!;
            }

            if (!string.IsNullOrEmpty(schema))
            {
                attributes[SchemaAttribute] = schema!;
            }

            return new TableIdentifier(tableIdentifier.Name, tableIdentifier.DisplayName, tableIdentifier.DisplayGroup, attributes);
        }
    }
}
