/*
 * Adds further info queries, all read through the inherited accessors except CurrentCatalog.
 * CurrentCatalog reads the connection's current-catalog attribute and returns a plain string
 * rather than an Optional.
 */
using Elteno.Dxp.Data.Access.Odbc.Info;
using System.Linq;

namespace Elteno.Dxp.Data.Access.Odbc
{
	internal class Connection200 : Connection100
	{
		public Connection200(Connection connectionHandle, IInfoProvider infoProvider) : base(connectionHandle, infoProvider)
		{
		}

		internal override void Accept(ConnectionBase.IVisitor visitor)
		{
			(visitor as IVisitor<Connection200>)?.Visit(this);
		}

		internal Optional<string> SpecialCharacters()
		{
			return GetInfoString(InfoType.SQL_SPECIAL_CHARACTERS);
		}

		/// <summary>
		/// Splits on commas without trimming, so "ABS,ACOS" gives two entries while "ABS, ACOS"
		/// gives " ACOS" with a leading space; an empty string gives one empty entry.
		/// </summary>
		internal Optional<string[]> ReservedKeywords()
		{
			return GetInfoString(Info.InfoType.SQL_KEYWORDS).Exec(s =>
				s.Split(',').ToArray());
		}

		internal Optional<SqlSchemaUsage> SchemaUsage()
		{
			return GetInfoInt(InfoType.SQL_SCHEMA_USAGE).Cast<SqlSchemaUsage>();
		}

		internal Optional<SqlCatalogUsages> CatalogUsage()
		{
			return GetInfoInt(InfoType.SQL_CATALOG_USAGE).Exec(v => (SqlCatalogUsages)v);
		}

		internal Optional<bool> SupportsColumnAlias()
		{
			return GetInfoBool(InfoType.SQL_COLUMN_ALIAS);
		}

		internal string CurrentCatalog()
		{
			return ConnectionHandle.ConnectionAttributes.CurrentCatalog;
		}

		internal Optional<SubQueries> SubQueries()
		{
			return GetInfoInt(InfoType.SQL_SUBQUERIES).Cast<SubQueries>();
		}
	}
}
