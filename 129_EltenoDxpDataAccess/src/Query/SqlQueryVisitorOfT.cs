using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Data.Access.Query
{
    ///<summary>
	/// <include file='Documentation/DXPLibrary.xml' path='library/class[@name="Elteno.Dxp.Data.Access.Query.SqlQueryVisitor"]/*'/>
    /// Performs tasks on each element of a SQL Query Tree.
	/// </summary>
    /// <seealso cref="Elteno.Dxp.Data.Access.Query.SqlQueryWalker"/>
    [DataAccessApi]
    public abstract class SqlQueryVisitor<T>
    {
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="query">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlQuery query);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="selectClause">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlSelectClause selectClause);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="fromClause">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlFromClause fromClause);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="whereClause">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlWhereClause whereClause);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="groupByClause">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlGroupByClause groupByClause);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="orderByClause">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlOrderByClause orderByClause);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="orderBySpecification">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlOrderBySpecification orderBySpecification);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="havingClause">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlHavingClause havingClause);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="notExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlNotExpression notExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="unaryMinusExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlUnaryMinusExpression unaryMinusExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlIsExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlIsExpression sqlIsExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlIsNotExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlIsNotExpression sqlIsNotExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlIsNullExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlIsNullExpression sqlIsNullExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlIsNotNullExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlIsNotNullExpression sqlIsNotNullExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlInQueryExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlInQueryExpression sqlInQueryExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlInValuesExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlInValuesExpression sqlInValuesExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlBetweenExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlBetweenExpression sqlBetweenExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlLikeExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlLikeExpression sqlLikeExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlCoalesceExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlCoalesceExpression sqlCoalesceExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlCastExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlCastExpression sqlCastExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlSystemSpecificCastExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlSystemSpecificCastExpression sqlSystemSpecificCastExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlSimpleCaseExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlSimpleCaseExpression sqlSimpleCaseExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlSearchedCaseExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlSearchedCaseExpression sqlSearchedCaseExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlWhenClause">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlWhenClause sqlWhenClause);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlRowValueExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlRowValueExpression sqlRowValueExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="tableName">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlTableName tableName);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlNull">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlNull sqlNull);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="value">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlStringValue value);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="value">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlIntegerValue value);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="value">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlDecimalValue value);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="value">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlFloatingPointValue value);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="value">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlDateValue value);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="value">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlTimeValue value);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="value">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlTimeSpanValue value);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="value">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlDateTimeValue value);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="value">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlTruthValue value);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="value">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlLiteralValue value);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="columnName">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlColumnName columnName);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="columnReference">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlColumnReference columnReference);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="innerJoinOperation">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlInnerJoinOperation innerJoinOperation);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="leftOuterJoinOperation">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlLeftOuterJoinOperation leftOuterJoinOperation);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="rightOuterJoinOperation">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlRightOuterJoinOperation rightOuterJoinOperation);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="fullOuterJoinOperation">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlFullOuterJoinOperation fullOuterJoinOperation);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="crossJoinOperation">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlCrossJoinOperation crossJoinOperation);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlUnionOperation">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlUnionOperation sqlUnionOperation);

        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlCorrespondingOnSpecification">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlCorrespondingOnSpecification sqlCorrespondingOnSpecification);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlCorrespondingColumnSpecification">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlCorrespondingColumnSpecification sqlCorrespondingColumnSpecification);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="unpivotExpression">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlUnpivotExpression unpivotExpression);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="selectSubquery">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlSubquery selectSubquery);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="subqueryTableReference">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlSubqueryTableReference subqueryTableReference);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="selectSubquery">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlSelectTableReference selectSubquery);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="tableNameReference">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlTableNameReference tableNameReference);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlFunctionCall">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlFunctionCall sqlFunctionCall);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="sqlSetFunctionCall">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlSetFunctionCall sqlSetFunctionCall);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="type">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlBitType type);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="type">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlCharType type);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="type">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlVarcharType type);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="type">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlIntegerType type);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="type">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlLongType type);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="type">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlFloatType type);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="type">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlDoubleType type);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="type">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlNumericType type);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="type">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlDecimalType type);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="type">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlDateTimeType type);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="type">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlDateType type);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="type">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlTimeType type);
        /// <summary>
		///
		///  Perform a task on this SQL Query Tree Node.
		///
		///<param name="type">the query, used to dispatch correct method</param>
		///</summary>
        public abstract T Visit(SqlTimeSpanType type);
        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public abstract T Visit(SqlBinaryExpression binaryOperatorExpression);
        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public abstract T Visit(SqlBinaryValue value);
        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public abstract T Visit(SqlParameterCollection parameters);
    }
}
