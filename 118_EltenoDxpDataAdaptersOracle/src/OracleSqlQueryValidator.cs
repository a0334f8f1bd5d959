/*
 * Walks a query and rejects any column whose origin column has an ExternalDataType of CLOB, NCLOB
 * or BLOB, in any case, when it appears inside a GROUP BY clause or inside COUNT, MAX or MIN. A
 * stack holds the names of the enclosing restricted contexts. Columns are checked only while that
 * stack is non-empty, and the error message names the innermost context. Validate catches the
 * thrown DataAdapterMethodException and returns its error, or returns null when nothing is
 * rejected.
 */
namespace Elteno.Dxp.Data.Adapters.Oracle
{
    using System;
    using System.Collections.Generic;

    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Data.Access.Query;
    using Elteno.Dxp.Data.Access.Query.Visitors;
    using Elteno.Dxp.Data.Adapters.Internals;
    using Elteno.Dxp.Data.Adapters.Internals.Common;
    using Elteno.Dxp.Data.Adapters.Oracle.Properties;

    internal class OracleSqlQueryValidator : SqlQueryWalker
    {
        private readonly SqlQuery query;
        private readonly HashSet<string> oracleLobTypes;
        /// <summary>
        /// This is a stack, not a flag, so a nested context such as MAX inside GROUP BY restores
        /// the outer name when it pops.
        /// </summary>
        private readonly Stack<string> unsupportedExpressionName;

        public OracleSqlQueryValidator(SqlQuery query)
        {
            this.unsupportedExpressionName = new Stack<string>();
            this.oracleLobTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
                "CLOB",
                "NCLOB",
                "BLOB",
            };
            this.query = query;
        }

        public static DataAdapterMethodError Validate(SqlQuery query)
        {
            OracleSqlQueryValidator validator = new OracleSqlQueryValidator(query);

            try
            {
                query.Accept(validator);
            }
            catch (DataAdapterMethodException x)
            {
                return x.Error;
            }

            return null;
        }

        public override void Visit(SqlGroupByClause groupByClause)
        {
            this.unsupportedExpressionName.Push(Oracle.Properties.Resources.GroupByExpressionName);
            base.Visit(groupByClause);
            this.unsupportedExpressionName.Pop();
        }

        public override void Visit(SqlSetFunctionCall sqlSetFunctionCall)
        {
            // The match is exact and case-sensitive, so only upper-case COUNT, MAX and MIN open a
            // restricted context. Other aggregates are walked without one.
            switch (sqlSetFunctionCall.Name)
            {
                case "COUNT":
                case "MAX":
                case "MIN":
                    {
                        this.unsupportedExpressionName.Push(sqlSetFunctionCall.Name);
                        base.Visit(sqlSetFunctionCall);
                        this.unsupportedExpressionName.Pop();
                        return;
                    }
                default:
                    {
                        base.Visit(sqlSetFunctionCall);
                        return;
                    }
            }
        }

        public override void Visit(SqlColumnName columnName)
        {
            // A column outside GROUP BY, COUNT, MAX and MIN is never checked.
            if (this.unsupportedExpressionName.Count == 0)
            {
                return;
            }

            SqlColumnName originColumnName;
            // If no origin column is found, the column's own metadata is checked.
            if (OriginColumnFinder.TryGetOriginColumn(query, columnName, out originColumnName) == false)
            {
                originColumnName = columnName;
            }

            string value;
            if (originColumnName.Metadata != null
                && originColumnName.Metadata.Attributes.TryGetValue("ExternalDataType", out value)
                && this.oracleLobTypes.Contains(value))
            {
                 // The message takes the column name, its LOB type and the innermost context name
                 // from Peek.
                 throw new DataAdapterMethodException(
                               DataAdapterMethodError.CreateKnownRuntimeError(
                                   Localization.Format(Resources.LobTypeColumnNotSupportedError, originColumnName.ColumnName, value, this.unsupportedExpressionName.Peek())));
            }
        }
    }
}
