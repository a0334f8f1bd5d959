/*
 * Rewrites query trees for Teiid before they are formatted, by replacing set function and function
 * calls the base transformation would keep as they are. Transform runs the shared PostgreSQL-based
 * transformation with a new instance of this visitor, whose overrides swap nodes and then hand
 * them to the base visits.
 */
using System;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
namespace Elteno.Dxp.Data.Adapters.Teiid {

	internal class TeiidTransformation : PostgreSqlBaseQueryTransformation
 	{
 		public override void Visit(SqlSetFunctionCall sqlSetFunctionCall)
 		{
 			// Upper-casing makes the name match case-insensitive, so "first" and "First" both hit
 			// the cases below.
 			string name = sqlSetFunctionCall.Name.ToUpperInvariant();
 			// For a Bool argument, FIRST and MIN become "every" and LAST and MAX become "any".
 			if (sqlSetFunctionCall.Parameter != null && sqlSetFunctionCall.Parameter.ExpectedType == DataValueType.Bool)
 			{
 				switch (name)
 				{
 					case "FIRST":
 					case "MIN":
 						base.Visit(SqlQueryFactory.CreateSetFunctionCall("every", sqlSetFunctionCall.Parameter, sqlSetFunctionCall.Distinct, sqlSetFunctionCall.ExpectedType));
 						break;
 					case "LAST":
 					case "MAX":
 						base.Visit(SqlQueryFactory.CreateSetFunctionCall("any", sqlSetFunctionCall.Parameter, sqlSetFunctionCall.Distinct, sqlSetFunctionCall.ExpectedType));
 						break;
 					default:
 						base.Visit(sqlSetFunctionCall);
 						break;
 				}

 			}
 			else
 			{
 				// For any other argument, FIRST maps to MIN and LAST to MAX, keeping Distinct and
 				// the expected type.
 				switch (name)
 				{
 					case "FIRST":
 						base.Visit(SqlQueryFactory.CreateMinFunction(sqlSetFunctionCall.Parameter, sqlSetFunctionCall.Distinct, sqlSetFunctionCall.ExpectedType));
 						break;
 					case "LAST":
 						base.Visit(SqlQueryFactory.CreateMaxFunction(sqlSetFunctionCall.Parameter, sqlSetFunctionCall.Distinct, sqlSetFunctionCall.ExpectedType));
 						break;
 					default:
 						base.Visit(sqlSetFunctionCall);
 						break;
 				}
 			}
 		}

		public override void Visit(SqlFunctionCall sqlFunctionCall)
		{
			if (sqlFunctionCall.Name.ToUpperInvariant() == "SN" && sqlFunctionCall.ExpectedType == DataValueType.Bool)
			{
				var parameter2 = sqlFunctionCall.Parameters[1];
				var boolTrueValue = parameter2 as SqlTruthValue;

				// Only a literal false second argument is rewritten, as CASE WHEN first argument
				// THEN true ELSE false; any other second argument falls through to the base visit.
				if (boolTrueValue != null && boolTrueValue.Value == false)
				{
					var searchWhenClause = SqlQueryFactory.CreateWhenClause(sqlFunctionCall.Parameters[0], SqlQueryFactory.CreateTruthValue(true, DataValueType.Bool, null));
                   	var newSqlSearchedCaseExpression =
	                      SqlQueryFactory.CreateCaseExpression(new[] { searchWhenClause }, parameter2, DataValueType.Bool);

					Visit(newSqlSearchedCaseExpression);
					// Returning here keeps the original call from also being visited.
					return;
				}
			}
			base.Visit(sqlFunctionCall);
		}

		internal static SqlQuery Transform(SqlQuery query)
		{
			return PostgreSqlBaseQueryTransformation.Transform(query, new TeiidTransformation());
		}
	}
}
