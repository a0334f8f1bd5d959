/*
 * Extends Connection200 with SQL-92 capability queries and a catalog-name check. Each capability
 * query reads one integer info value and turns it into a flag or level enum. Accept dispatches to
 * visitors typed for Connection300, or, through contravariance, for any of its base types.
 */
using Elteno.Dxp.Data.Access.Odbc.Info;

namespace Elteno.Dxp.Data.Access.Odbc
{
	internal class Connection300 : Connection200
	{
		public Connection300(Connection connectionHandle, IInfoProvider infoProvider) : base(connectionHandle, infoProvider)
		{
		}

		internal override void Accept(ConnectionBase.IVisitor visitor)
		{
			(visitor as IVisitor<Connection300>)?.Visit(this);
		}

		/// <summary>
		/// Turns the optional answer into a plain bool with false as the default, so "not
		/// supported" and "not reported" look the same to callers.
		/// </summary>
		internal bool CatalogName()
		{
			return GetInfoBool(InfoType.SQL_CATALOG_NAME).ValueOrDefault(false);
		}

		internal Optional<SqlConformance> SqlConformance()
		{
			return GetInfoInt(Info.InfoType.SQL_SQL_CONFORMANCE).Cast<SqlConformance>();
		}

		internal Optional<Sql92ValueExpressions> Sql92ValueExpressions()
		{
			return GetInfoInt(InfoType.SQL_SQL92_VALUE_EXPRESSIONS).Cast<Sql92ValueExpressions>();
		}

		internal Optional<Sql92StringFunctions> Sql92StringFunctions()
		{
			return GetInfoInt(InfoType.SQL_SQL92_STRING_FUNCTIONS).Cast<Sql92StringFunctions>();
		}
		
		internal Optional<AggregateFunctions> AggregateFunctions()
		{
			return GetInfoInt(InfoType.SQL_AGGREGATE_FUNCTIONS).Cast<AggregateFunctions>();
		}

		internal Optional<Sql92RelationalJoinOperators> RelationalJoinOperators()
		{
			return  GetInfoInt(InfoType.SQL_SQL92_RELATIONAL_JOIN_OPERATORS).Exec(v => (Sql92RelationalJoinOperators)v);
		}

		internal Optional<Sql92Predicates> Predicates()
		{
			return GetInfoInt(InfoType.SQL_SQL92_PREDICATES).Exec(v => (Sql92Predicates)v);
		}

		internal Optional<SqlInfoViews> InformationViews()
		{
			return GetInfoInt(InfoType.SQL_INFO_SCHEMA_VIEWS).Cast<SqlInfoViews>();
		}
	}
}
