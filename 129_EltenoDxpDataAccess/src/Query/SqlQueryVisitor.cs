using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Data.Access.Query
{
    ///<summary>
	/// <include file='Documentation/DXPLibrary.xml' path='library/class[@name="Elteno.Dxp.Data.Access.Query.SqlQueryVisitor"]/*'/>
    /// Performs tasks on each element of a SQL Query Tree.
	/// </summary>
    /// <seealso cref="Elteno.Dxp.Data.Access.Query.SqlQueryWalker"/>
    [DataAccessApi]
    public abstract class SqlQueryVisitor
    {
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="query">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlQuery query);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="selectClause">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlSelectClause selectClause);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="fromClause">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlFromClause fromClause);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="whereClause">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlWhereClause whereClause);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="groupByClause">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlGroupByClause groupByClause);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="orderByClause">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlOrderByClause orderByClause);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="orderBySpecification">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlOrderBySpecification orderBySpecification);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="havingClause">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlHavingClause havingClause);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="notExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlNotExpression notExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="unaryMinusExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlUnaryMinusExpression unaryMinusExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlIsExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlIsExpression sqlIsExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlIsNotExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlIsNotExpression sqlIsNotExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlIsNullExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlIsNullExpression sqlIsNullExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlIsNotNullExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlIsNotNullExpression sqlIsNotNullExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlInQueryExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlInQueryExpression sqlInQueryExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlInValuesExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlInValuesExpression sqlInValuesExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlLikeExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlLikeExpression sqlLikeExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlBetweenExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlBetweenExpression sqlBetweenExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlCoalesceExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlCoalesceExpression sqlCoalesceExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlCastExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlCastExpression sqlCastExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlSystemSpecificCastExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlSystemSpecificCastExpression sqlSystemSpecificCastExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlSimpleCaseExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlSimpleCaseExpression sqlSimpleCaseExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlSearchedCaseExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlSearchedCaseExpression sqlSearchedCaseExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlWhenClause">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlWhenClause sqlWhenClause);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlRowValueExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlRowValueExpression sqlRowValueExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="tableName">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlTableName tableName);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlNull">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlNull sqlNull);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="value">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlStringValue value);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="value">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlIntegerValue value);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="value">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlDecimalValue value);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="value">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlFloatingPointValue value);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="value">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlDateValue value);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="value">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlTimeValue value);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="value">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlTimeSpanValue value);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="value">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlDateTimeValue value);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="value">the query, used to dispatch correct method</param>
		///</summary>
        public virtual void Visit(SqlBinaryValue value)
        {
        }
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="value">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlTruthValue value);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="value">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlLiteralValue value);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="columnName">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlColumnName columnName);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="columnReference">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlColumnReference columnReference);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="innerJoinOperation">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlInnerJoinOperation innerJoinOperation);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="leftOuterJoinOperation">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlLeftOuterJoinOperation leftOuterJoinOperation);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="rightOuterJoinOperation">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlRightOuterJoinOperation rightOuterJoinOperation);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="fullOuterJoinOperation">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlFullOuterJoinOperation fullOuterJoinOperation);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="crossJoinOperation">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlCrossJoinOperation crossJoinOperation);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlUnionOperation">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlUnionOperation sqlUnionOperation);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlCorrespondingOnSpecification">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlCorrespondingOnSpecification sqlCorrespondingOnSpecification);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlCorrespondingColumnSpecification">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlCorrespondingColumnSpecification sqlCorrespondingColumnSpecification);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="unpivotExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlUnpivotExpression unpivotExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="selectSubquery">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlSubquery selectSubquery);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="subqueryTableReference">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlSubqueryTableReference subqueryTableReference);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="selectSubquery">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlSelectTableReference selectSubquery);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="tableNameReference">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlTableNameReference tableNameReference);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlFunctionCall">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlFunctionCall sqlFunctionCall);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlSetFunctionCall">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlSetFunctionCall sqlSetFunctionCall);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="type">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlBitType type);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="type">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlCharType type);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="type">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlVarcharType type);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="type">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlIntegerType type);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="type">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlLongType type);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="type">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlFloatType type);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="type">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlDoubleType type);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="type">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlNumericType type);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="type">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlDecimalType type);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="type">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlDateTimeType type);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="type">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlDateType type);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="type">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlTimeType type);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="type">the query, used to dispatch correct method</param>
		///</summary>
        public abstract void Visit(SqlTimeSpanType type);
        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public abstract void Visit(SqlBinaryExpression binaryOperatorExpression);
        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public virtual void Visit(SqlParameterCollection parameters)
        {
        }
    }
}
