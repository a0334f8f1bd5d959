namespace Elteno.Dxp.Data.Adapters.TeradataAster
{
	using System.Collections.Generic;

	using Elteno.Dxp.Data.Access;
	using Elteno.Dxp.Data.Access.Query;
	using Elteno.Dxp.Data.Access.Query.Visitors;

	/// <summary>
	/// Boolean expression transformation. This transformation takes care of converting
	/// min/max over booleans to be supported in e.g. Where clauses and having clauses.
	/// </summary>
	internal class BooleanExpressionTransformation : CopyVisitor
	{
		/// <summary>
		/// Transforms the specified input tree.
		/// </summary>
		/// <param name="input">The input tree.</param>
		/// <returns>Transformed tree.</returns>
		public SqlQuery Transform(SqlQuery input)
		{
			// The visit leaves the rewritten copy of the tree in Result; the cast assumes the root
			// copy is still a SqlQuery.
			this.Visit(input);

			return (SqlQuery)this.Result;
		}

		/// <summary>
		/// Visits the set function call.
		/// </summary>
		/// <param name="setFunctionCall">The set function call.</param>
		public override void Visit(SqlSetFunctionCall setFunctionCall)
		{
			// Upper-cased with the invariant culture so "min", "Max" and "MAX" all match, whatever
			// the current culture.
			string setFunctionCallName = setFunctionCall.Name.ToUpperInvariant();

			if (setFunctionCallName == "MIN" || setFunctionCallName == "MAX")
			{
				// A MIN/MAX with no parameter falls through to the plain copy at the end.
				if (setFunctionCall.Parameter != null)
				{
					if (DataValueType.Bool.Equals(setFunctionCall.Parameter.ExpectedType))
					{
                        // MIN (column) as booleans is not supported, so this transformation converts these columns to the pattern:
                        // ( min ( case when (column = 1) then 1 else 0 end )  = 1 ) on booleans
                        //
                        // case when (column=1) handles the NULL value to 0. Thereafter the visitor will convert the boolean to an 
                        // integer, i.e., True to 1 and False to 0.
                        SqlExpression equalsColumnExpression = SqlQueryFactory.CreateEqualsExpression(
                            setFunctionCall.Parameter,
                            SqlQueryFactory.CreateTruthValue(true, DataValueType.Bool),
                            DataValueType.Bool);

                        // case when (column=1) then 1 else 0 end
                        SqlSearchedCaseExpression caseExpression = SqlQueryFactory.CreateCaseExpression(
                            new List<SqlWhenClause>
                                {
                                    SqlQueryFactory.CreateWhenClause(
                                        equalsColumnExpression,
                                        SqlQueryFactory.CreateValue(1, DataValueType.Int))
                                },
                            SqlQueryFactory.CreateValue(0, DataValueType.Int));

                        // min ( case when (column=1) then 1 else 0 end )
                        SqlExpression setFunctionCallExpression = SqlQueryFactory.CreateSetFunctionCall(
                            setFunctionCallName,
                            caseExpression,
                            setFunctionCall.Distinct,
                            DataValueType.Int);

                        // (min ( case when (column=1) then 1 else 0 end ) = 1)
                        SqlExpression equalsWrapperConversion = SqlQueryFactory.CreateEqualsExpression(
                            setFunctionCallExpression,
                            SqlQueryFactory.CreateValue(1, DataValueType.Int),
                            DataValueType.Bool);

                        // Pushing the replacement and returning skips base.Visit, so the original
                        // MIN/MAX is never copied. Example: MIN over rows true, NULL gives cases
                        // 1, 0, MIN is 0, and 0 = 1 yields false.
                        this.Stack.Push(equalsWrapperConversion);

                        // Supported
						return;
					}

					// Only a bare column reference carries metadata; an expression such as a cast
					// is copied unchanged even if its type would be unsupported.
					var columnName = setFunctionCall.Parameter as SqlColumnName;

                    if (columnName != null)
                    {
                        // Reads the server-side type name from the column metadata; a column
                        // without this attribute will not match any of the names below.
                        string externalDataType = columnName.Metadata.Attributes["ExternalDataType"];

                        // Teradata can not perform MIN/MAX over certain external data types, so cast them to string:
                        // BIT, VARBIT, IP4, IP4RANGE, UUID (for reference, see
                        // http://www.info.teradata.com/HTMLPubs/DB_TTU_15_00/index.html#page/Aster_Analytics_Function/AA70PsPyAnalytics-Appx.33.049.html)
                        if (externalDataType == "BIT" || 
                            externalDataType == "VARBIT" || 
                            externalDataType == "IP4" || 
                            externalDataType == "IP4RANGE" ||
                            externalDataType == "UUID")
                        {
                            // The cast keeps the parameter node as is, so its own children are not
                            // visited by this transformation.
                            var castExpression = SqlQueryFactory.CreateCast(
                                setFunctionCall.Parameter,
                                "VARCHAR", 
                                DataValueType.String);

                            // The result type becomes String, so the aggregate orders by text, not
                            // by the native type's ordering.
                            var newSetFunctionCall = SqlQueryFactory.CreateSetFunctionCall(
                                setFunctionCallName,
                                castExpression,
                                setFunctionCall.Distinct,
                                DataValueType.String);

                            this.Stack.Push(newSetFunctionCall);
                            // Returning here prevents base.Visit from also pushing a copy of the
                            // original call.
                            return;
                        }
                    }
				}
			}

			// Every other set function, and MIN/MAX over other types, is copied unchanged.
			base.Visit(setFunctionCall);
		}
	}
}
