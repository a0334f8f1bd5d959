/*
 * Maps SQL data type nodes to external type information by double dispatch. ExternalTypeFor calls
 * Accept on the type node, which routes to the Visit overload for that node's class. Each data
 * type overload (bit, char, varchar, integer, long, float, double, numeric, decimal, date/time and
 * time span) hands the node to the ExternalTypeMappings given at construction. Every other node
 * kind throws NotSupportedException, so the visitor only yields a result when it starts from a
 * data type node. The only state is that mappings object, which is fixed once the constructor has
 * run.
 */
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query.Visitors.Typing
{
	/// <summary>
	/// Visitor that knows how to get an external type for an SQL type.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SqlDataTypeMappingVisitor : SqlQueryVisitor<ExternalTypeInfo> {
		/// <summary>
		/// Lookup table that every data type overload below consults; it is assigned once in the
		/// constructor and never replaced.
		/// </summary>
		private readonly ExternalTypeMappings externalTypeMappings;

		/// <summary>
		/// Initializes the visitor with external type mappings
		/// </summary>
		/// <param name="externalTypeMappings">External type mappings</param>
		internal SqlDataTypeMappingVisitor(ExternalTypeMappings externalTypeMappings) {
			// Stored without a null check, so a null mapping only fails later, when a data type
			// overload dereferences it.
			this.externalTypeMappings = externalTypeMappings;
		}

		/// <summary>
		/// Gets the external type for a given SQL type.
		/// </summary>
		/// <param name="dataType">The SQL type.</param>
		/// <returns>The corresponding external type</returns>
		public ExternalTypeInfo ExternalTypeFor(SqlDataType dataType) {
			// Accept picks the Visit overload for the node's runtime class, so the result is
			// whatever the matching type overload returns; a null dataType throws
			// NullReferenceException here.
			return dataType.Accept(this);
		}
		
		/// <summary>
		/// The visitor answers only for data type nodes, so query structure nodes are rejected with
		/// NotSupportedException rather than given a made-up type.
		/// </summary>
		public override ExternalTypeInfo Visit(SqlQuery query) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlSelectClause selectClause) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlFromClause fromClause) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlWhereClause whereClause) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlGroupByClause groupByClause) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlOrderByClause orderByClause) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlOrderBySpecification orderBySpecification) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlHavingClause havingClause) {
			throw new NotSupportedException("Should not implement");
		}

		/// <summary>
		/// Expression nodes are rejected the same way: this class maps a type node that is already
		/// known and does not infer the type of an expression.
		/// </summary>
		public override ExternalTypeInfo Visit(SqlNotExpression notExpression) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlUnaryMinusExpression unaryMinusExpression) {
			throw new NotSupportedException("Should not implement");
		}

		public override ExternalTypeInfo Visit(SqlIsExpression sqlIsExpression) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlIsNotExpression sqlIsNotExpression) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlIsNullExpression sqlIsNullExpression) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlIsNotNullExpression sqlIsNotNullExpression) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlInQueryExpression sqlInQueryExpression) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlInValuesExpression sqlInValuesExpression) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlBetweenExpression sqlBetweenExpression) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlLikeExpression sqlLikeExpression) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlCoalesceExpression sqlCoalesceExpression) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlCastExpression sqlCastExpression) {
			throw new NotSupportedException("Should not implement");
		}

		public override ExternalTypeInfo Visit(SqlSystemSpecificCastExpression sqlSystemSpecificCastExpression)
		{
			throw new NotSupportedException("Should not implement");
		}

		public override ExternalTypeInfo Visit(SqlSimpleCaseExpression sqlSimpleCaseExpression) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlSearchedCaseExpression sqlSearchedCaseExpression) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlWhenClause sqlWhenClause) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlRowValueExpression sqlRowValueExpression) {
			throw new NotSupportedException("Should not implement");
		}
		
		/// <summary>
		/// Table names and literal value nodes are rejected too, although values carry a type,
		/// because only SqlDataType nodes reach this visitor through ExternalTypeFor.
		/// </summary>
		public override ExternalTypeInfo Visit(SqlTableName tableName) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlNull sqlNull) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlStringValue value) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlIntegerValue value) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlDecimalValue value) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlFloatingPointValue value) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlDateValue value) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlTimeValue value) {
			throw new NotSupportedException("Should not implement");
		}

		public override ExternalTypeInfo Visit(SqlTimeSpanValue value) {
			throw new NotSupportedException("Should not implement");
		}

		public override ExternalTypeInfo Visit(SqlDateTimeValue value) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlTruthValue value) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlLiteralValue value) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlColumnName columnName) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlColumnReference columnReference) {
			throw new NotSupportedException("Should not implement");
		}

        /// <summary>
        /// Join and set operation nodes have no single data type, so they throw like the other
        /// structure nodes.
        /// </summary>
        public override ExternalTypeInfo Visit(SqlInnerJoinOperation innerJoinOperation) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlLeftOuterJoinOperation leftOuterJoinOperation) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlRightOuterJoinOperation rightOuterJoinOperation) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlFullOuterJoinOperation fullOuterJoinOperation) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlCrossJoinOperation crossJoinOperation) {
			throw new NotSupportedException("Should not implement");
		}

		public override ExternalTypeInfo Visit(SqlUnionOperation sqlUnionOperation) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlCorrespondingOnSpecification sqlCorrespondingOnSpecification) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlCorrespondingColumnSpecification sqlCorrespondingColumnSpecification) {
			throw new NotSupportedException("Should not implement");
		}
		
		/// <summary>
		/// Subqueries and table references are rejected, since they describe rows rather than one
		/// column type.
		/// </summary>
		public override ExternalTypeInfo Visit(SqlUnpivotExpression unpivotExpression) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlSubquery selectSubquery) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlSubqueryTableReference subqueryTableReference) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlSelectTableReference selectSubquery) {
			throw new NotSupportedException("Should not implement");
		}
		
		public override ExternalTypeInfo Visit(SqlTableNameReference tableNameReference) {
			throw new NotSupportedException("Should not implement");
		}

		/// <summary>
		/// Function calls, including set functions such as aggregates, throw here; their types are
		/// not resolved by this mapping.
		/// </summary>
		public override ExternalTypeInfo Visit(SqlFunctionCall sqlFunctionCall) {
			throw new NotSupportedException("Should not implement");
		}
		public override ExternalTypeInfo Visit(SqlSetFunctionCall sqlSetFunctionCall) {
			throw new NotSupportedException("Should not implement");
		}

		/// <summary>
		/// From here each data type overload passes the node to the mappings with its own static
		/// type, so C# overload resolution on ExternalTypeMappings sees the exact type class rather
		/// than the SqlDataType base.
		/// </summary>
		public override ExternalTypeInfo Visit(SqlBitType type) {
			return externalTypeMappings.ExternalTypeFor(type);
		}
		
		public override ExternalTypeInfo Visit(SqlCharType type) {
			return externalTypeMappings.ExternalTypeFor(type);
		}
		
		public override ExternalTypeInfo Visit(SqlVarcharType type) {
			return externalTypeMappings.ExternalTypeFor(type);
		}
		
		public override ExternalTypeInfo Visit(SqlIntegerType type) {
			return externalTypeMappings.ExternalTypeFor(type);
		}
		
		public override ExternalTypeInfo Visit(SqlLongType type) {
			return externalTypeMappings.ExternalTypeFor(type);
		}
		
		public override ExternalTypeInfo Visit(SqlFloatType type) {
			return externalTypeMappings.ExternalTypeFor(type);
		}
		
		public override ExternalTypeInfo Visit(SqlDoubleType type) {
			return externalTypeMappings.ExternalTypeFor(type);
		}
		
		/// <summary>
		/// Numeric and decimal are handled by separate overloads, so any difference in how they map
		/// is decided by the mappings object, not by this visitor.
		/// </summary>
		public override ExternalTypeInfo Visit(SqlNumericType type) {
			return externalTypeMappings.ExternalTypeFor(type);
		}
		
		public override ExternalTypeInfo Visit(SqlDecimalType type) {
			return externalTypeMappings.ExternalTypeFor(type);
		}
		
		/// <summary>
		/// The date and time types each have their own overload, so a date, a time, a date-time and
		/// a time span can each map to a different external type.
		/// </summary>
		public override ExternalTypeInfo Visit(SqlDateTimeType type) {
			return externalTypeMappings.ExternalTypeFor(type);
		}

		public override ExternalTypeInfo Visit(SqlDateType type) {
			return externalTypeMappings.ExternalTypeFor(type);
		}

		public override ExternalTypeInfo Visit(SqlTimeType type) {
			return externalTypeMappings.ExternalTypeFor(type);
		}

		public override ExternalTypeInfo Visit(SqlTimeSpanType type) {
			return externalTypeMappings.ExternalTypeFor(type);
		}
		/// <summary>
		/// Binary expressions appear after the type overloads but behave like the other expression
		/// nodes and throw.
		/// </summary>
		public override ExternalTypeInfo Visit(SqlBinaryExpression binaryOperatorExpression)
		{
			throw new NotSupportedException("Should not implement");
		}

		/// <summary>
		/// Binary values are rejected like the other literal value nodes.
		/// </summary>
		public override ExternalTypeInfo Visit(SqlBinaryValue value)
		{
			throw new NotSupportedException("Should not implement");
		}

		/// <summary>
		/// A parameter collection is not a type node, so it is rejected as well.
		/// </summary>
		public override ExternalTypeInfo Visit(SqlParameterCollection parameters)
		{
			throw new NotSupportedException("Should not implement");
		}
	}
}
