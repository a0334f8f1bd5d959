/*
 * Immutable pair of schema and table name; the query formatter writes a mapped table as the schema
 * identifier, a dot, then the table identifier.
 */
using Elteno.Dxp.Data.Access;

namespace Elteno.Dxp.Data.Adapters.Vertica
{
	/// <summary>
	/// Represents a qualified table name.
	/// </summary>
	internal sealed class VerticaQualifiedTableName
	{
		public VerticaQualifiedTableName(string schemaName, string tableName)
		{
			SchemaName = schemaName;
			TableName = tableName;
		}

		public string SchemaName { get; }

		public string TableName { get; }
	}
}
