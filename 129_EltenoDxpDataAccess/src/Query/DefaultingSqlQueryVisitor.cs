using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
    /// <summary>
    /// Used to create new <see cref="SqlQueryVisitor{T}"/> objects that return default values for all visitor calls.
    /// </summary>
    /// <typeparam name="T">The type of the default value returned by all visit methods of <see cref="SqlQueryVisitor{T}"/> class.</typeparam>
    [DataAccessApi]
    public abstract class DefaultingSqlQueryVisitor<T> : SqlQueryVisitor<T>
    {
        #region Visitor methods

        #region Clause methods

        /// <inheritdoc />
        public override T Visit(SqlQuery query) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlSelectClause selectClause) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlFromClause fromClause) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlWhereClause whereClause) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlGroupByClause groupByClause) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlOrderByClause orderByClause) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlOrderBySpecification orderBySpecification) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlHavingClause havingClause) => this.DefaultValue();

        #endregion

        #region Expression methods

        /// <inheritdoc />
        public override T Visit(SqlNotExpression notExpression) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlUnaryMinusExpression unaryMinusExpression) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlIsExpression sqlIsExpression) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlIsNotExpression sqlIsNotExpression) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlIsNullExpression sqlIsNullExpression) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlIsNotNullExpression sqlIsNotNullExpression) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlInQueryExpression sqlInQueryExpression) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlInValuesExpression sqlInValuesExpression) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlBetweenExpression sqlBetweenExpression) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlLikeExpression sqlLikeExpression) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlCoalesceExpression sqlCoalesceExpression) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlCastExpression sqlCastExpression) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlSystemSpecificCastExpression sqlSystemSpecificCastExpression) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlSimpleCaseExpression sqlSimpleCaseExpression) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlSearchedCaseExpression sqlSearchedCaseExpression) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlWhenClause sqlWhenClause) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlRowValueExpression sqlRowValueExpression) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlTableName tableName) => this.DefaultValue();

        #endregion

        #region Constant methods

        /// <inheritdoc />
        public override T Visit(SqlNull sqlNull) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlStringValue value) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlIntegerValue value) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlDecimalValue value) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlFloatingPointValue value) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlDateValue value) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlTimeValue value) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlTimeSpanValue value) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlDateTimeValue value) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlTruthValue value) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlLiteralValue value) => this.DefaultValue();

        #endregion

        #region Reference methods

        /// <inheritdoc />
        public override T Visit(SqlColumnName columnName) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlColumnReference columnReference) => this.DefaultValue();

        #endregion

        #region Table methods

        /// <inheritdoc />
        public override T Visit(SqlInnerJoinOperation innerJoinOperation) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlLeftOuterJoinOperation leftOuterJoinOperation) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlRightOuterJoinOperation rightOuterJoinOperation) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlFullOuterJoinOperation fullOuterJoinOperation) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlCrossJoinOperation crossJoinOperation) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlUnionOperation sqlUnionOperation) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlCorrespondingOnSpecification sqlCorrespondingOnSpecification) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlCorrespondingColumnSpecification sqlCorrespondingColumnSpecification) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlUnpivotExpression unpivotExpression) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlSubquery selectSubquery) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlSubqueryTableReference subqueryTableReference) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlSelectTableReference selectSubquery) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlTableNameReference tableNameReference) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlFunctionCall sqlFunctionCall) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlSetFunctionCall sqlSetFunctionCall) => this.DefaultValue();

        #endregion

        #region Data type methods

        /// <inheritdoc />
        public override T Visit(SqlBitType type) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlCharType type) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlVarcharType type) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlIntegerType type) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlLongType type) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlFloatType type) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlDoubleType type) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlNumericType type) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlDecimalType type) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlDateTimeType type) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlDateType type) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlTimeType type) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlTimeSpanType type) => this.DefaultValue();

        #endregion

        #region Other methods

        /// <inheritdoc />
        public override T Visit(SqlBinaryExpression binaryOperatorExpression) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlBinaryValue value) => this.DefaultValue();

        /// <inheritdoc />
        public override T Visit(SqlParameterCollection parameters) => this.DefaultValue();

        #endregion

        #endregion

        #region Helper methods

        /// <summary>
        /// Gets the default return value of the type T.
        /// </summary>
        /// <returns>the default return value</returns>
        protected virtual T DefaultValue() => default(T);
        #endregion
    }
}
