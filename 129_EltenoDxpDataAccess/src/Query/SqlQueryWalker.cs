using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Data.Access.Query
{
    ///<summary>
    /// <include file='Documentation/DXPLibrary.xml' path='library/class[@name="Elteno.Dxp.Data.Access.Query.SqlQueryWalker"]/*'/>
    /// Performs tasks on each element within a SQL Query Tree
    ///</summary>
    /// <seealso cref="Elteno.Dxp.Data.Access.Query.SqlQueryVisitor"/>
    [DataAccessApi]
    public abstract class SqlQueryWalker : SqlQueryVisitor
    {
        /// <summary>
		///
		///  Visits a query.
		///
		///<param name="query">SqlQuery</param>
        /// <include file='Documentation/Samples.xml' path='/doc[@name="UsingASqlQueryWalker"]/*'/>
		///</summary>
        public override void Visit(SqlQuery query)
        {
            // Select and from are visited unconditionally, so a query reaching the walker must
            // have both; the remaining clauses are optional and skipped when null.
            query.SelectClause.Accept(this);
            query.FromClause.Accept(this);
            // Clauses are visited in select, from, where, group by, having, order by order;
            // subclasses that record or rebuild nodes see them in this sequence, so reordering
            // these calls changes their output.
            if (query.WhereClause != null)
            {
                query.WhereClause.Accept(this);
            }
            if (query.GroupByClause != null)
            {
                query.GroupByClause.Accept(this);
            }
            if (query.HavingClause != null)
            {
                query.HavingClause.Accept(this);
            }
            if (query.OrderByClause != null)
            {
                query.OrderByClause.Accept(this);
            }
            // Parameters are visited last and without a null check, so every query must carry a
            // parameter collection, even an empty one.
            query.Parameters.Accept(this);
        }
        /// <summary>
		///
		///  Visits an element in the SQL query tree.
		///
		///<param name="selectClause">part of the query tree</param>
		///</summary>
        public override void Visit(SqlSelectClause selectClause)
        {
            // Each select column is visited in declaration order; an empty column list visits
            // nothing here.
            foreach (Query.SqlColumnReference i in selectClause.Columns)
            {
                i.Accept(this);
            }
        }
        /// <summary>
		///
		///  Visits an element in the SQL query tree.
		///
		///<param name="fromClause">part of the query tree</param>
		///</summary>
        public override void Visit(SqlFromClause fromClause)
        {
            // The from clause holds a single table reference; joins and unions are nested inside
            // it rather than listed.
            fromClause.TableReference.Accept(this);
        }
        /// <summary>
		///
		///  Visits an element in the SQL query tree.
		///
		///<param name="whereClause">part of the query tree</param>
		///</summary>
        public override void Visit(SqlWhereClause whereClause)
        {
            // The where expression is assumed non-null once the clause itself exists.
            whereClause.Expression.Accept(this);
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="groupByClause">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlGroupByClause groupByClause)
        {
            // Group-by columns are visited in order, the same way as select columns.
            foreach (Query.SqlColumnReference reference in groupByClause.Columns)
            {
                reference.Accept(this);
            }
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="orderByClause">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlOrderByClause orderByClause)
        {
            // Each order-by specification is dispatched, but the specification visit below does
            // nothing, so the walker never descends into the ordered columns themselves.
            foreach (SqlOrderBySpecification specification in orderByClause.OrderedColumns)
            {
                specification.Accept(this);
            }
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="orderBySpecification">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlOrderBySpecification orderBySpecification)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="havingClause">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlHavingClause havingClause)
        {
            // The having expression is assumed non-null once the clause itself exists.
            havingClause.Expression.Accept(this);
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="notExpression">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlNotExpression notExpression)
        {
            // Unary nodes descend into their single operand only.
            notExpression.Expression.Accept(this);
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="unaryMinusExpression">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlUnaryMinusExpression unaryMinusExpression)
        {
            unaryMinusExpression.Expression.Accept(this);
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="sqlIsExpression">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlIsExpression sqlIsExpression)
        {
            // Left is visited before right, matching the written order of the expression.
            sqlIsExpression.Left.Accept(this);
            sqlIsExpression.Right.Accept(this);
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="sqlIsNotExpression">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlIsNotExpression sqlIsNotExpression)
        {
            sqlIsNotExpression.Left.Accept(this);
            sqlIsNotExpression.Right.Accept(this);
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="sqlIsNullExpression">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlIsNullExpression sqlIsNullExpression)
        {
            // Only the tested operand is visited; the null test itself has no child node.
            sqlIsNullExpression.Expression.Accept(this);
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="sqlIsNotNullExpression">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlIsNotNullExpression sqlIsNotNullExpression)
        {
            sqlIsNotNullExpression.Expression.Accept(this);
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="sqlInQueryExpression">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlInQueryExpression sqlInQueryExpression)
        {
            // The left operand is visited before the subquery on the right.
            sqlInQueryExpression.Left.Accept(this);
            sqlInQueryExpression.Right.Accept(this);
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="sqlInValuesExpression">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlInValuesExpression sqlInValuesExpression)
        {
            // The tested value is visited first, then each listed value in order; an empty list
            // visits only the left side.
            sqlInValuesExpression.Left.Accept(this);
            foreach (SqlExpression e in sqlInValuesExpression.Right)
            {
                e.Accept(this);
            }
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="sqlBetweenExpression">one BETWEEN expression</param>
        ///</summary>
        public override void Visit(SqlBetweenExpression sqlBetweenExpression)
        {
            // Operands are visited in written order: tested value, then lower bound, then upper
            // bound.
            sqlBetweenExpression.Expression.Accept(this);
            sqlBetweenExpression.LowerBound.Accept(this);
            sqlBetweenExpression.UpperBound.Accept(this);
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="sqlLikeExpression">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlLikeExpression sqlLikeExpression)
        {
            // The escape character is optional and only visited when present.
            sqlLikeExpression.MatchExpression.Accept(this);
            sqlLikeExpression.Pattern.Accept(this);
            if (sqlLikeExpression.EscapeCharacter != null)
            {
                sqlLikeExpression.EscapeCharacter.Accept(this);
            }
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="sqlCoalesceExpression">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlCoalesceExpression sqlCoalesceExpression)
        {
            // Coalesce arguments are visited left to right.
            foreach (SqlExpression parameter in sqlCoalesceExpression.Parameters)
            {
                parameter.Accept(this);
            }
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="sqlCastExpression">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlCastExpression sqlCastExpression)
        {
            // The target type is visited after the cast operand so type visitors run for it too.
            sqlCastExpression.Expression.Accept(this);
            sqlCastExpression.DataType.Accept(this);
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="sqlSystemSpecificCastExpression">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlSystemSpecificCastExpression sqlSystemSpecificCastExpression)
        {
            // Only the operand is visited; this cast form has no type node to dispatch.
            sqlSystemSpecificCastExpression.Expression.Accept(this);
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="sqlSimpleCaseExpression">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlSimpleCaseExpression sqlSimpleCaseExpression)
        {
            // A simple case visits its tested condition before the when clauses; the else branch
            // is optional.
            sqlSimpleCaseExpression.Condition.Accept(this);
            foreach (SqlWhenClause clause in sqlSimpleCaseExpression.WhenClauses)
            {
                clause.Accept(this);
            }
            if (sqlSimpleCaseExpression.ElseClause != null)
            {
                sqlSimpleCaseExpression.ElseClause.Accept(this);
            }
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="sqlSearchedCaseExpression">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlSearchedCaseExpression sqlSearchedCaseExpression)
        {
            // A searched case has no tested condition, only when clauses and an optional else.
            foreach (SqlWhenClause whenClause in sqlSearchedCaseExpression.WhenClauses)
            {
                whenClause.Accept(this);
            }
            if (sqlSearchedCaseExpression.ElseClause != null)
            {
                sqlSearchedCaseExpression.ElseClause.Accept(this);
            }
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="sqlWhenClause">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlWhenClause sqlWhenClause)
        {
            // Each when clause visits its condition before its result.
            sqlWhenClause.Condition.Accept(this);
            sqlWhenClause.Result.Accept(this);
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="sqlRowValueExpression">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlRowValueExpression sqlRowValueExpression)
        {
            // Row components are visited in position order.
            foreach (SqlExpression component in sqlRowValueExpression.Components)
            {
                component.Accept(this);
            }
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="tableName">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlTableName tableName)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="sqlNull">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlNull sqlNull)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="value">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlStringValue value)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="value">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlIntegerValue value)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="value">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlDecimalValue value)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="value">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlFloatingPointValue value)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="value">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlTruthValue value)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="value">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlLiteralValue value)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="value">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlDateValue value)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="value">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlTimeValue value)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="value">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlTimeSpanValue value)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="value">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlDateTimeValue value)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="value">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlBinaryValue value)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="columnName">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlColumnName columnName)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="columnReference">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlColumnReference columnReference)
        {
            // A column reference is a wrapper; the walker descends into the expression it wraps.
            columnReference.Expression.Accept(this);
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="innerJoinOperation">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlInnerJoinOperation innerJoinOperation)
        {
            // All join kinds share one traversal so they stay visited in the same order.
            VisitJoinOperation(innerJoinOperation);
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="leftOuterJoinOperation">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlLeftOuterJoinOperation leftOuterJoinOperation)
        {
            VisitJoinOperation(leftOuterJoinOperation);
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="rightOuterJoinOperation">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlRightOuterJoinOperation rightOuterJoinOperation)
        {
            VisitJoinOperation(rightOuterJoinOperation);
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="fullOuterJoinOperation">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlFullOuterJoinOperation fullOuterJoinOperation)
        {
            VisitJoinOperation(fullOuterJoinOperation);
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="crossJoinOperation">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlCrossJoinOperation crossJoinOperation)
        {
            VisitJoinOperation(crossJoinOperation);
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="sqlUnionOperation">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlUnionOperation sqlUnionOperation)
        {
            // Both sides of the union are visited before the optional corresponding specification.
            sqlUnionOperation.Left.Accept(this);
            sqlUnionOperation.Right.Accept(this);
            if (sqlUnionOperation.CorrespondingSpecification != null)
            {
                sqlUnionOperation.CorrespondingSpecification.Accept(this);
            }
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="sqlCorrespondingOnSpecification">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlCorrespondingOnSpecification sqlCorrespondingOnSpecification)
        {
            // Each column pairing under the corresponding clause is visited in order.
            foreach (SqlCorrespondingColumnSpecification specification in sqlCorrespondingOnSpecification.CorrespondingColumns)
            {
                specification.Accept(this);
            }
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="sqlCorrespondingColumnSpecification">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlCorrespondingColumnSpecification sqlCorrespondingColumnSpecification)
        {
            // The first column name is visited before the second, matching the pair order.
            sqlCorrespondingColumnSpecification.FirstColumnName.Accept(this);
            sqlCorrespondingColumnSpecification.SecondColumnName.Accept(this);
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="unpivotExpression">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlUnpivotExpression unpivotExpression)
        {
            // The input table is visited first, then the value and pivot columns, then each
            // narrowed column.
            unpivotExpression.InputTable.Accept(this);
            unpivotExpression.ValueColumn.Accept(this);
            unpivotExpression.PivotColumn.Accept(this);
            foreach (SqlColumnReference reference in unpivotExpression.NarrowedColumns)
            {
                reference.Accept(this);
            }
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="selectSubquery">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlSubquery selectSubquery)
        {
            // Descending into the nested query reruns the full query traversal, so subqueries are
            // walked recursively.
            selectSubquery.Query.Accept(this);
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="subqueryTableReference">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlSubqueryTableReference subqueryTableReference)
        {
            subqueryTableReference.Subquery.Accept(this);
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="selectSubquery">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlSelectTableReference selectSubquery)
        {
            selectSubquery.Query.Accept(this);
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="tableNameReference">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlTableNameReference tableNameReference)
        {
            // A table name reference only forwards to its table name node, which has no children.
            tableNameReference.TableName.Accept(this);
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="sqlFunctionCall">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlFunctionCall sqlFunctionCall)
        {
            // Function call parameters may be null, for calls without an argument list, and are
            // then skipped.
            if (sqlFunctionCall.Parameters != null)
            {
                foreach (SqlExpression parameter in sqlFunctionCall.Parameters)
                {
                    parameter.Accept(this);
                }
            }
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="sqlSetFunctionCall">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlSetFunctionCall sqlSetFunctionCall)
        {
            // Set function parameters are iterated without a null check, so they must always be a
            // collection.
            foreach (SqlExpression parameter in sqlSetFunctionCall.Parameters)
            {
                parameter.Accept(this);
            }
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="type">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlBitType type)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="type">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlCharType type)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="type">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlVarcharType type)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="type">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlIntegerType type)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="type">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlLongType type)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="type">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlFloatType type)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="type">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlDoubleType type)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="type">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlNumericType type)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="type">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlDecimalType type)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="type">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlDateTimeType type)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="type">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlDateType type)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="type">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlTimeType type)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="type">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlTimeSpanType type)
        {
        }
        /// <summary>
        ///
        ///  Visits an element in the SQL query tree.
        ///
        ///<param name="binaryOperatorExpression">part of the query tree</param>
        ///</summary>
        public override void Visit(SqlBinaryExpression binaryOperatorExpression)
        {
            // Left is visited before right so order-sensitive visitors see operands in written
            // order.
            binaryOperatorExpression.Left.Accept(this);
            binaryOperatorExpression.Right.Accept(this);
        }
        /// <summary>
        /// Shared by every join kind; the condition is null for joins without one, such as a cross
        /// join, and is then skipped.
        /// </summary>
        private void VisitJoinOperation(SqlJoinOperation sqlJoinOperation)
        {
            // Both join inputs are visited before the condition that refers to them.
            sqlJoinOperation.Left.Accept(this);
            sqlJoinOperation.Right.Accept(this);
            if (sqlJoinOperation.Condition != null)
            {
                sqlJoinOperation.Condition.Accept(this);
            }
        }
    }
}
