using System;
using System.Collections.Generic;
using System.Globalization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// 'SqlQueryFactory' is a dedicated Abstract Data Access factory class making it possible
	/// to use leverage the Abstract Data Access without of the need to maintain queries physically.
	/// </summary>
	[DataAccessApi]
	public static class SqlQueryFactory
	{
		/// <summary>
		/// Create a specific instance of a 'SqlQuery' subclass.
		/// </summary>
		/// <param name="selectClause">The select clause.</param>
		/// <param name="fromClause">The from clause.</param>
		/// <param name="whereClause">The where clause. May be null.</param>
		/// <param name="groupByClause">The group by clause. May be null.</param>
		/// <param name="havingClause">The having clause. May be null.</param>
		/// <param name="orderByClause">The order by clause. May be null.</param>
		/// <param name="parameters">A possibly null collection of parameters that must be provided to execute this query </param>
		/// <returns>the instance</returns>
		public static SqlQuery CreateQuery(SqlSelectClause selectClause, SqlFromClause fromClause,
		                                              SqlWhereClause whereClause,
		                                              SqlGroupByClause groupByClause,
		                                              SqlHavingClause havingClause,
		                                              SqlOrderByClause orderByClause,
		                                              SqlParameterCollection parameters)
		{
			// All three CreateQuery overloads build the same SqlQuery type; only the parameter
			// collection differs between them.
			return new SqlQuery(selectClause,
			                    fromClause,
			                    whereClause,
			                    groupByClause,
			                    havingClause,
			                    orderByClause,
			                    parameters);
		}


		/// <summary>
		/// Create a new query from another query but with the SqlParameterCollection changed
		/// to the provided collection
		/// </summary>
		/// <param name="query">The query that is basis for the new query.  Must not be NULL</param>
		/// <param name="parameters">A possibly NULL collection of parameters that must be provided to execute this query </param>
		/// <returns>the instance</returns>
		public static SqlQuery CreateQuery(SqlQuery query, SqlParameterCollection parameters)
		{
			// Every clause is taken from the existing query as it stands and only the parameter
			// collection is replaced, so the new query shares its clause objects with the old one
			// rather than copying them.
			return new SqlQuery(query.SelectClause, query.FromClause, query.WhereClause, query.GroupByClause,
			                    query.HavingClause, query.OrderByClause, parameters);
		}

		/// <summary>
		/// Create a specific instance of a 'SqlQuery' subclass.
		/// </summary>
		/// <param name="selectClause">The select clause.</param>
		/// <param name="fromClause">The from clause.</param>
		/// <param name="whereClause">The where clause. May be null.</param>
		/// <param name="groupByClause">The group by clause. May be null.</param>
		/// <param name="havingClause">The having clause. May be null.</param>
		/// <param name="orderByClause">The order by clause. May be null.</param>
		/// <returns>the instance</returns>
		public static SqlQuery CreateQuery(SqlSelectClause selectClause, SqlFromClause fromClause,
											  SqlWhereClause whereClause,
											  SqlGroupByClause groupByClause,
											  SqlHavingClause havingClause,
											  SqlOrderByClause orderByClause)
		{
			// This overload passes null for the parameter collection, giving a query that carries
			// no parameters.
			return new SqlQuery(selectClause, 
								fromClause,
								whereClause,
								groupByClause,
								havingClause,
								orderByClause,
								null);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlSelectClause' subclass.
		/// </summary>
		/// <param name="columns">List of column references.</param>
		/// <param name="distinct">A boolean indicating if select query is distinct.</param>
		/// <param name="topClause">optional value specifying # of rows to include.  null means all rows.</param>
		/// <returns>the instance</returns>
		public static SqlSelectClause CreateSelectClause(IList<SqlColumnReference> columns,
		                                                        bool distinct = false,
		                                                        int? topClause = null)
		{
			// A null topClause means no row limit is applied.
			return new SqlSelectClause(columns, distinct, topClause);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlFromClause' subclass.
		/// </summary>
		/// <param name="tableReference">The input query.</param>
		/// <returns>the instance</returns>
		public static SqlFromClause CreateFromClause(SqlTableReference tableReference)
		{
			return new SqlFromClause(tableReference);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlWhereClause' subclass.
		/// </summary>
		/// <param name="expression">The search condition.</param>
		/// <returns>the instance</returns>
		public static SqlWhereClause CreateWhereClause(SqlExpression expression)
		{
			return new SqlWhereClause(expression);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlGroupByClause' subclass.
		/// </summary>
		/// <param name="columns">A list of column references.</param>
		/// <returns>the instance</returns>
		public static SqlGroupByClause CreateGroupByClause(IList<SqlColumnReference> columns)
		{
			return new SqlGroupByClause(columns);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlHavingClause' subclass.
		/// </summary>
		/// <param name="expression">The having expression.</param>
		/// <returns>the instance</returns>
		public static SqlHavingClause CreateHavingClause(SqlExpression expression)
		{
			return new SqlHavingClause(expression);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlOrderByClause' subclass.
		/// </summary>
		/// <param name="orderedColumns">An enumerable containing sort specifications.</param>
		/// <returns>the instance</returns>
		public static SqlOrderByClause CreateOrderByClause(IList<SqlOrderBySpecification> orderedColumns)
		{
			return new SqlOrderByClause(orderedColumns);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlOrderBySpecification' subclass.
		/// </summary>
		/// <param name="column">The name of a qualified column.</param>
		/// <param name="sortOrder">The sort order</param>
		/// <returns>the instance</returns>
		public static SqlOrderBySpecification CreateOrderBySpecification(string column, SqlOrderBySpecification.SortOrdering sortOrder)
		{
			return new SqlOrderBySpecification(column, sortOrder);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlParameterCollection' subclass.
		/// </summary>
		/// <returns>the instance</returns>
		public static SqlParameterCollection CreateParameterCollection()
		{
			return new SqlParameterCollection();
		}


		/// <summary>
		/// Create a specific instance of a specific 'SqlParameterCollection' subclass.
		/// </summary>
		/// <param name="parameters">The parameters to add</param>
		/// <returns>the instance</returns>
		public static SqlParameterCollection CreateParameterCollection(IDictionary<string, SqlParameterValue> parameters)
		{
			return new SqlParameterCollection(parameters);
		}


		/// <summary>
		/// Create a  specific instance of a 'SqlParameterValue' subclass.
		/// </summary>
		/// <param name="valueType">The type of value in the collection.</param>
		/// <param name="values">A collection of values of the specified type.</param>
		/// <returns>the instance</returns>
		public static SqlParameterValue CreateParameterValue(DataValueType valueType, IEnumerable<object> values)
		{
			// A null external type means the default external type for valueType is used.
			return new SqlParameterValue(valueType, null, values);
		}

        /// <summary>
        /// Create a  specific instance of a 'SqlParameterValue' subclass.
        /// </summary>
        /// <param name="valueType">The type of value in the collection.</param>
        /// <param name="externalType">The type of value as known by the external database server, or null if the default.</param>
        /// <param name="values">A collection of values of the specified type.</param>
        /// <returns>the instance</returns>
        public static SqlParameterValue CreateParameterValue(DataValueType valueType, ExternalTypeInfo externalType, IEnumerable<object> values)
        {
            return new SqlParameterValue(valueType, externalType, values);
        }


		/// <summary>
		/// Create a  specific instance of a 'SqlParameterValue' subclass.
		/// </summary>
		/// <param name="valueType">The type of value in the collection.</param>
		/// <param name="value">The value.</param>
		/// <returns>the instance</returns>
		public static SqlParameterValue CreateParameterValue(DataValueType valueType, object value)
		{
			// The single value is wrapped in a one-element array and passed to the collection
			// overload with a null external type, so a null value still yields one entry rather
			// than an empty collection.
			return CreateParameterValue(valueType, null, new [] { value });
		}


        /// <summary>
        /// Create a  specific instance of a 'SqlParameterValue' subclass.
        /// </summary>
        /// <param name="valueType">The type of value in the collection.</param>
        /// <param name="externalType">The type of value as known by the external database server, or null if the default.</param>
		/// <param name="value">The value.</param>
		/// <returns>the instance</returns>
        public static SqlParameterValue CreateParameterValue(DataValueType valueType, ExternalTypeInfo externalType, object value)
		{
            // The single value becomes a one-element array, so a null value is kept as one null
            // entry.
            return new SqlParameterValue(valueType, externalType, new object[] { value });
		}


		/// <summary>
		/// Create a specific instance of a 'SqlOrExpression' subclass.
		/// </summary>
		/// <param name="leftExpression">The left expression.</param>
		/// <param name="rightExpression">The right expression</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlExpression CreateOrExpression(SqlExpression leftExpression, SqlExpression rightExpression, DataValueType expectedType = null)
		{
			// The operator is stored as the literal text "OR"; the And, Equals and comparison
			// factories below follow the same pattern with their own operator text.
			return new SqlBinaryExpression("OR", leftExpression, rightExpression, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlXorExpression' subclass.
		/// </summary>
		/// <param name="leftExpression">The left expression.</param>
		/// <param name="rightExpression">The right expression</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlExpression CreateXorExpression(SqlExpression leftExpression, SqlExpression rightExpression, DataValueType expectedType = null)
		{
			// XOR is expanded into plain boolean operators as (left AND NOT right) OR (NOT left
			// AND right). Each input subtree is therefore referenced twice in the result.
			SqlExpression t1LAndNotT2 = CreateAndExpression(leftExpression, CreateNotExpression(rightExpression, expectedType), expectedType);
			SqlExpression t1NotAndT2 = CreateAndExpression(CreateNotExpression(leftExpression, expectedType), rightExpression, expectedType);
			// The inner expressions and the outer OR all receive the same expectedType as the
			// result.
			return CreateOrExpression(t1LAndNotT2, t1NotAndT2, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlAndExpression' subclass.
		/// </summary>
		/// <param name="leftExpression">The left expression.</param>
		/// <param name="rightExpression">The right expression</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlExpression CreateAndExpression(SqlExpression leftExpression, SqlExpression rightExpression, DataValueType expectedType = null)
		{
			return new SqlBinaryExpression("AND", leftExpression, rightExpression, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlNotExpression' subclass.
		/// </summary>
		/// <param name="expression">The expression.</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlNotExpression CreateNotExpression(SqlExpression expression, DataValueType expectedType = null)
		{
			return new SqlNotExpression(expression, expectedType);
		}

		/// <summary>
		/// Create a specific instance of a 'SqlEqualsExpression' subclass.
		/// </summary>
		/// <param name="leftExpression">The left expression.</param>
		/// <param name="rightExpression">The right expression</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlExpression CreateEqualsExpression(SqlExpression leftExpression, SqlExpression rightExpression, DataValueType expectedType = null)
		{
			return new SqlBinaryExpression("=", leftExpression, rightExpression, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlNotEqualsExpression' subclass.
		/// </summary>
		/// <param name="leftExpression">The left expression.</param>
		/// <param name="rightExpression">The right expression</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlExpression CreateNotEqualsExpression(SqlExpression leftExpression, SqlExpression rightExpression, DataValueType expectedType = null)
		{
			return new SqlBinaryExpression("<>", leftExpression, rightExpression, expectedType);
		}

		/// <summary>
		/// Create a specific instance of a 'SqlLessThanExpression' subclass.
		/// </summary>
		/// <param name="leftExpression">The left expression.</param>
		/// <param name="rightExpression">The right expression</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlExpression CreateLessThanExpression(SqlExpression leftExpression, SqlExpression rightExpression, DataValueType expectedType = null)
		{
			return new SqlBinaryExpression("<", leftExpression, rightExpression, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlGreaterThanExpression' subclass.
		/// </summary>
		/// <param name="leftExpression">The left expression.</param>
		/// <param name="rightExpression">The right expression</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlExpression CreateGreaterThanExpression(SqlExpression leftExpression, SqlExpression rightExpression, DataValueType expectedType = null)
		{
			return new SqlBinaryExpression(">", leftExpression, rightExpression, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlLessThanOrEqualExpression' subclass.
		/// </summary>
		/// <param name="leftExpression">The left expression.</param>
		/// <param name="rightExpression">The right expression</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlExpression CreateLessThanOrEqualExpression(SqlExpression leftExpression, SqlExpression rightExpression, DataValueType expectedType = null)
		{
			return new SqlBinaryExpression("<=", leftExpression, rightExpression, expectedType);
		}

		/// <summary>
		/// Create a specific instance of a 'SqlGreaterThanOrEqualExpression' subclass.
		/// </summary>
		/// <param name="leftExpression">The left expression.</param>
		/// <param name="rightExpression">The right expression</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlExpression CreateGreaterThanOrEqualExpression(SqlExpression leftExpression, SqlExpression rightExpression, DataValueType expectedType = null)
		{
			return new SqlBinaryExpression(">=", leftExpression, rightExpression, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlConcatenationExpression' subclass.
		/// </summary>
		/// <param name="leftExpression">The left expression.</param>
		/// <param name="rightExpression">The right expression</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlExpression CreateConcatenationExpression(SqlExpression leftExpression, SqlExpression rightExpression, DataValueType expectedType = null)
		{
			// Concatenation is always emitted with the "||" operator text, whatever the target
			// dialect.
			return new SqlBinaryExpression("||", leftExpression, rightExpression, expectedType);
		}

		/// <summary>
		/// Create a specific instance of a 'SqlBinaryOperatorExpression' subclass.
		/// </summary>
		/// <param name="operatorName">The operator to use.</param>
		/// <param name="leftExpression">The left expression.</param>
		/// <param name="rightExpression">The right expression</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlExpression CreateBinaryOperatorExpression(string operatorName, SqlExpression leftExpression, SqlExpression rightExpression, DataValueType expectedType = null)
		{
			// operatorName is stored as given without any validation, so the caller is responsible
			// for passing a valid operator.
			return new SqlBinaryExpression(operatorName, leftExpression, rightExpression, expectedType);
		}
		

		/// <summary>
		/// Create a specific instance of a 'SqlAddExpression' subclass.
		/// </summary>
		/// <param name="leftExpression">The left expression.</param>
		/// <param name="rightExpression">The right expression</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlExpression CreateAddExpression(SqlExpression leftExpression, SqlExpression rightExpression, DataValueType expectedType = null)
		{
			// Add, subtract, multiply and divide all route through CreateBinaryOperatorExpression
			// with the matching operator text.
			return CreateBinaryOperatorExpression("+", leftExpression, rightExpression, expectedType);
		}

		/// <summary>
		/// Create a specific instance of a 'SqlSubtractExpression' subclass.
		/// </summary>
		/// <param name="leftExpression">The left expression.</param>
		/// <param name="rightExpression">The right expression</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlExpression CreateSubtractExpression(SqlExpression leftExpression, SqlExpression rightExpression, DataValueType expectedType = null)
		{
			return CreateBinaryOperatorExpression("-", leftExpression, rightExpression, expectedType);
		}

		/// <summary>
		/// Create a specific instance of a 'SqlMultiplyExpression' subclass.
		/// </summary>
		/// <param name="leftExpression">The left expression.</param>
		/// <param name="rightExpression">The right expression</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlExpression CreateMultiplyExpression(SqlExpression leftExpression, SqlExpression rightExpression, DataValueType expectedType = null)
		{
			return CreateBinaryOperatorExpression("*", leftExpression, rightExpression, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlDivideExpression' subclass.
		/// </summary>
		/// <param name="leftExpression">The left expression.</param>
		/// <param name="rightExpression">The right expression</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlExpression CreateDivideExpression(SqlExpression leftExpression, SqlExpression rightExpression, DataValueType expectedType = null)
		{
			return CreateBinaryOperatorExpression("/", leftExpression, rightExpression, expectedType);
		}

		/// <summary>
		/// Create a specific instance of a 'SqlUnaryMinusExpression' subclass.
		/// </summary>
		/// <param name="expression">The expression.</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlExpression CreateUnaryMinusExpression(SqlExpression expression, DataValueType expectedType = null)
		{
			return new SqlUnaryMinusExpression(expression, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlIsExpression' subclass.
		/// </summary>
		/// <param name="leftExpression">The left expression.</param>
		/// <param name="rightExpression">The right expression</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlExpression CreateIsExpression(SqlExpression leftExpression, SqlTruthValue rightExpression, DataValueType expectedType = null)
		{
			return new SqlIsExpression(leftExpression, rightExpression, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlIsNotExpression' subclass.
		/// </summary>
		/// <param name="leftExpression">The left expression.</param>
		/// <param name="rightExpression">The right expression</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlExpression CreateIsNotExpression(SqlExpression leftExpression, SqlTruthValue rightExpression, DataValueType expectedType = null)
		{
			return new SqlIsNotExpression(leftExpression, rightExpression, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlIsNullExpression' subclass.
		/// </summary>
		/// <param name="expression">The expression.</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlIsNullExpression CreateIsNullExpression(SqlExpression expression, DataValueType expectedType = null)
		{
			return new SqlIsNullExpression(expression, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlIsNotNullExpression' subclass.
		/// </summary>
		/// <param name="expression">The expression.</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlIsNotNullExpression CreateIsNotNullExpression(SqlExpression expression, DataValueType expectedType = null)
		{
			return new SqlIsNotNullExpression(expression, expectedType);
		}

		/// <summary>
		/// Create a specific instance of a 'SqlInOperator' subclass.
		/// </summary>
		/// <param name="left">The value to test.</param>
		/// <param name="right">The subquery with valid values.</param>
		/// <param name="negated">Negates the expression (NOT IN).</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlInQueryExpression CreateInExpression(SqlExpression left, SqlQuery right, bool negated, DataValueType expectedType = null)
		{
			// A subquery right-hand side builds an IN-subquery node, while the IList overload
			// below builds an IN-values node; negated selects NOT IN.
			return new SqlInQueryExpression(left, right, negated, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlInOperator' subclass.
		/// </summary>
		/// <param name="left">The value to test.</param>
		/// <param name="right">A list with valid values.</param>
		/// <param name="negated">Negates the expression (NOT IN).</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlInValuesExpression CreateInExpression(SqlExpression left, IList<SqlExpression> right, bool negated, DataValueType expectedType = null)
		{
			return new SqlInValuesExpression(left, right, negated, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlBetweenExpression' subclass.
		/// </summary>
		/// <param name="expression">The expression.</param>
		/// <param name="lowerBoundExpression">The lower bound expression.</param>
		/// <param name="upperBoundExpression">The upper bound expression.</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlBetweenExpression CreateBetweenExpression(SqlExpression expression, SqlExpression lowerBoundExpression,
															SqlExpression upperBoundExpression, DataValueType expectedType = null)
		{
			return new SqlBetweenExpression(expression, lowerBoundExpression, upperBoundExpression, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlLikeExpression' subclass.
		/// </summary>
		/// <param name="expression">The subject expression.</param>
		/// <param name="pattern">The pattern expression.</param>
		/// <param name="escapeCharacter">The escape character expression. If null, no escape character is assumed.</param>
		/// <param name="negated">Negates the expression (NOT LIKE).</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlExpression CreateLikeExpression(SqlExpression expression, SqlExpression pattern,
														  SqlExpression escapeCharacter, bool negated, DataValueType expectedType = null)
		{
			return new SqlLikeExpression(expression, pattern, escapeCharacter, negated, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlCountFunction' subclass.
		/// </summary>
		/// <param name="expression">The expression.</param>
		/// <param name="distinct">Indicates whether duplicates should be removed before evaluation.</param>
		/// <param name="expectedType">The expected type of the expression. Usually IntType.</param>
		/// <returns>the instance</returns>
		public static SqlSetFunctionCall CreateCountFunction(SqlExpression expression, bool distinct, DataValueType expectedType = null)
		{
			// COUNT over one expression is built directly as a one-element argument list.
			return new SqlSetFunctionCall("COUNT", new List<SqlExpression>{expression}, distinct, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlCountFunction' subclass.
		/// </summary>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlSetFunctionCall CreateCountAllFunction(DataValueType expectedType = null)
		{
			return CreateCountAllFunction(expectedType, false);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlCountFunction' subclass.
		/// </summary>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <param name="distinct">Indicates whether duplicates should be removed before evaluation.</param>
		/// <returns>the instance</returns>
		public static SqlSetFunctionCall CreateCountAllFunction(DataValueType expectedType, bool distinct)
		{
			// Passing a null expression makes CreateSetFunctionCall build an empty argument list,
			// and that empty list is what marks a count over all rows.
			return CreateSetFunctionCall("COUNT", null, distinct, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'CreateAvgFunction' subclass.
		/// </summary>
		/// <param name="expression">The expression.</param>
		/// <param name="distinct">Indicates whether duplicates should be removed before evaluation.</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlSetFunctionCall CreateAvgFunction(SqlExpression expression, bool distinct, DataValueType expectedType = null)
		{
			// AVG, MIN, MAX and SUM each wrap their single expression in a one-element list for
			// the multi-argument builder.
			return CreateMultipleArgumentSetFunctionCall("AVG", new List<SqlExpression> { expression }, distinct, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'CreateMinFunction' subclass.
		/// </summary>
		/// <param name="expression">The expression.</param>
		/// <param name="distinct">Indicates whether duplicates should be removed before evaluation.</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlSetFunctionCall CreateMinFunction(SqlExpression expression, bool distinct, DataValueType expectedType = null)
		{
			return CreateMultipleArgumentSetFunctionCall("MIN", new List<SqlExpression> { expression }, distinct, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'CreateMaxFunction' subclass.
		/// </summary>
		/// <param name="expression">The expression.</param>
		/// <param name="distinct">Indicates whether duplicates should be removed before evaluation.</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlSetFunctionCall CreateMaxFunction(SqlExpression expression, bool distinct, DataValueType expectedType = null)
		{
			return CreateMultipleArgumentSetFunctionCall("MAX", new List<SqlExpression> { expression }, distinct, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'CreateSumFunction' subclass.
		/// </summary>
		/// <param name="expression">The expression.</param>
		/// <param name="distinct">Indicates whether duplicates should be removed before evaluation.</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlSetFunctionCall CreateSumFunction(SqlExpression expression, bool distinct, DataValueType expectedType = null)
		{
			return CreateMultipleArgumentSetFunctionCall("SUM", new List<SqlExpression> { expression }, distinct, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlCoalesceFunction' subclass.
		/// </summary>
		/// <param name="parameters">The parameters.</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlCoalesceExpression CreateCoalesceFunction(IList<SqlExpression> parameters, DataValueType expectedType = null)
		{
			return new SqlCoalesceExpression(parameters, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlSubstituteNullFunction' subclass.
		/// </summary>
		/// <param name="original">The first parameter.</param>
		/// <param name="replacementValue">The second parameter.</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlExpression CreateSubstituteNull(SqlExpression original, SqlExpression replacementValue, DataValueType expectedType = null)
		{
			// This is all very hacky, but will have to do until we have a better, more complete, expression factory
			if (original.ExpectedType == DataValueType.Bool || replacementValue.ExpectedType == DataValueType.Bool)
			{
				// When either operand is typed Bool, the call is built as the function "SN" with a
				// Bool result, and the caller's expectedType is ignored.
				return CreateFunctionCall("SN", new [] { original, replacementValue }, DataValueType.Bool);
			}
			// Every non-Bool case becomes COALESCE(original, replacementValue) using the requested
			// expectedType.
			return CreateCoalesceFunction(new [] { original, replacementValue }, expectedType);

		}


		/// <summary>
		/// Create a specific instance of a 'SqlFunctionCall' subclass.
		/// </summary>
		/// <param name="name">The name of the function.</param>
		/// <param name="parameters">The list of parameters.</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlFunctionCall CreateFunctionCall(string name, IList<SqlExpression> parameters, DataValueType expectedType = null)
		{
			return new SqlFunctionCall(name, parameters, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlSetFunctionCall' subclass.
		/// </summary>
		/// <param name="name">The name of the function.</param>
		/// <param name="expression">The expression.</param>
		/// <param name="distinct">Indicates whether duplicates should be removed before evaluation.</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlSetFunctionCall CreateSetFunctionCall(string name, SqlExpression expression, bool distinct, DataValueType expectedType = null)
		{
            // A null expression yields an empty argument list rather than a list holding null.
            if (expression != null)
            {
                return new SqlSetFunctionCall(name, new List<SqlExpression> { expression }, distinct, expectedType);
            }
			return new SqlSetFunctionCall(name, new List<SqlExpression>(), distinct, expectedType);
		}

		/// <summary>
		/// Create a specific instance of a 'SqlSetFunctionCall' with multiple parameters subclass.
		/// </summary>
		/// <param name="name">The name of the function.</param>
		/// <param name="expressions">The expression.</param>
		/// <param name="distinct">Indicates whether duplicates should be removed before evaluation.</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlSetFunctionCall CreateMultipleArgumentSetFunctionCall(string name, IList<SqlExpression> expressions, bool distinct, DataValueType expectedType = null)
		{
			return new SqlSetFunctionCall(name, expressions, distinct, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlCastExpression' subclass.
		/// </summary>
		/// <param name="expression">The expression.</param>
		/// <param name="dataType">The data type to cast the expression's value into.</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlCastExpression CreateCast(SqlExpression expression, SqlDataType dataType, DataValueType expectedType = null)
		{
			return new SqlCastExpression(expression, dataType, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlCastExpression' subclass.
		/// </summary>
		/// <param name="expression">The expression.</param>
		/// <param name="dataType">The data type to cast the expression's value into, specified using a data source specific syntax.</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlSystemSpecificCastExpression CreateCast(SqlExpression expression, string dataType, DataValueType expectedType = null)
		{
			return new SqlSystemSpecificCastExpression(expression, dataType, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlRowValueExpression' subclass.
		/// </summary>
		/// <param name="components">A list with components.</param>
		/// <returns>the instance</returns>
		public static SqlRowValueExpression CreateRowValueExpression(IList<SqlExpression> components)
		{
			return new SqlRowValueExpression(components);
		}

		/// <summary>
		/// Create a specific instance of a 'SqlCaseExpression' subclass.
		/// </summary>
		/// <param name="expression">The 'CASE' expression.</param>
		/// <param name="whenClauses">The 'WHEN' clauses</param>
		/// <param name="elseClause">The optional 'ELSE' clause.  If null, no 'ELSE' is assumed.</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlSimpleCaseExpression CreateCaseExpression(SqlExpression expression, IList<SqlWhenClause> whenClauses,
		                                                           SqlExpression elseClause, DataValueType expectedType = null)
		{
			return new SqlSimpleCaseExpression(expression, whenClauses, elseClause, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlCaseExpression' subclass.
		/// </summary>
		/// <param name="whenClauses">The 'WHEN' clauses</param>
		/// <param name="elseClause">The optional 'ELSE' clause.  If null, no 'ELSE' is assumed.</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlSearchedCaseExpression CreateCaseExpression(IList<SqlWhenClause> whenClauses,
																	 SqlExpression elseClause, DataValueType expectedType = null)
		{
			return new SqlSearchedCaseExpression(whenClauses, elseClause, expectedType);
		}

		/// <summary>
		/// Create a specific instance of a 'SqlWhenClause' subclass.
		/// </summary>
		/// <param name="condition">The condition to evaluate if the value should
		/// be replaced by an alternative.</param>
		/// <param name="result">The result value</param>
		/// <returns>the instance</returns>
		public static SqlWhenClause CreateWhenClause(SqlExpression condition, SqlExpression result)
		{
			return new SqlWhenClause(condition, result);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlStringValue' subclass.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="expectedType">The expected type of the value.</param>
		/// <param name="expectedExternalType">The expected external type of the value, or null if the default.</param>
		/// <returns>the instance</returns>
		public static SqlStringValue CreateValue(string value, DataValueType expectedType = null, ExternalTypeInfo expectedExternalType = null)
		{
			return new SqlStringValue(value, expectedType, expectedExternalType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlBinaryValue' subclass.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="expectedType">The expected type of the value.</param>
		/// <param name="expectedExternalType">The expected external type of the value, or null if the default.</param>
		/// <returns>the instance</returns>
		public static SqlBinaryValue CreateValue(byte[] value, DataValueType expectedType = null, ExternalTypeInfo expectedExternalType = null)
		{
			return new SqlBinaryValue(value, expectedType, expectedExternalType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlIntegerValue' subclass.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="expectedType">The expected type of the value.</param>
		/// <param name="expectedExternalType">The expected external type of the value, or null if the default.</param>
		/// <returns>the instance</returns>
		public static SqlIntegerValue CreateValue(long value, DataValueType expectedType = null, ExternalTypeInfo expectedExternalType = null)
		{
			return new SqlIntegerValue(value, expectedType, expectedExternalType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlDecimalValue' subclass.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="expectedType">The expected type of the value.</param>
		/// <param name="expectedExternalType">The expected external type of the value, or null if the default.</param>
		/// <returns>the instance</returns>
		public static SqlDecimalValue CreateValue(decimal value, DataValueType expectedType = null, ExternalTypeInfo expectedExternalType = null)
		{
			return new SqlDecimalValue(value, expectedType, expectedExternalType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlFloatingPointValue' subclass.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="expectedType">The expected type of the value.</param>
		/// <param name="expectedExternalType">The expected external type of the value, or null if the default.</param>
		/// <returns>the instance</returns>
		public static SqlFloatingPointValue CreateValue(double value, DataValueType expectedType = null, ExternalTypeInfo expectedExternalType = null)
		{
			return new SqlFloatingPointValue(value, expectedType, expectedExternalType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlTruthValue' subclass.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="expectedType">The expected type of the value.</param>
		/// <param name="expectedExternalType">The expected external type of the value, or null if the default.</param>
		/// <returns>the instance</returns>
		public static SqlTruthValue CreateTruthValue(bool value, DataValueType expectedType = null, ExternalTypeInfo expectedExternalType = null)
		{
			return new SqlTruthValue(value, expectedType, expectedExternalType);
		}

		/// <summary>
		/// Create a specific instance of a 'SqlDateValue' subclass.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="expectedType">The expected type of the value.</param>
		/// <param name="expectedExternalType">The expected external type of the value, or null if the default.</param>
		/// <returns>the instance</returns>
		public static SqlDateValue CreateDateValue(DateTime value, DataValueType expectedType = null, ExternalTypeInfo expectedExternalType = null)
		{
			return new SqlDateValue(value, expectedType, expectedExternalType);
		}

		/// <summary>
		/// Create a specific instance of a 'SqlTimeValue' subclass.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="expectedType">The expected type of the value.</param>
		/// <param name="expectedExternalType">The expected external type of the value, or null if the default.</param>
		/// <returns>the instance</returns>
		public static SqlTimeValue CreateTimeValue(DateTime value, DataValueType expectedType = null, ExternalTypeInfo expectedExternalType = null)
		{
			return new SqlTimeValue(value, expectedType, expectedExternalType);
		}

		/// <summary>
		/// Create a specific instance of a 'SqlTimeSpanValue' subclass.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="expectedType">The expected type of the value.</param>
		/// <param name="expectedExternalType">The expected external type of the value, or null if the default.</param>
		/// <returns>the instance</returns>
		public static SqlTimeSpanValue CreateTimeSpanValue(TimeSpan value, DataValueType expectedType = null, ExternalTypeInfo expectedExternalType = null)
		{
			return new SqlTimeSpanValue(value, expectedType, expectedExternalType);
		}

		/// <summary>
		/// Create a specific instance of a 'SqlDateTimeValue' subclass.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="expectedType">The expected type of the value.</param>
		/// <param name="expectedExternalType">The expected external type of the value, or null if the default.</param>
		/// <returns>the instance</returns>
		public static SqlDateTimeValue CreateDateTimeValue(DateTime value, DataValueType expectedType = null, ExternalTypeInfo expectedExternalType = null)
		{
			return new SqlDateTimeValue(value, expectedType, expectedExternalType);
		}

		/// <summary>
		/// Create a specific instance of a 'SqlLiteralValue' subclass.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="expectedType">The expected type of the value.</param>
		/// <param name="expectedExternalType">The expected external type of the value, or null if the default.</param>
		/// <returns>the instance</returns>
		public static SqlLiteralValue CreateLiteralValue(string value, DataValueType expectedType = null, ExternalTypeInfo expectedExternalType = null)
		{
			return new SqlLiteralValue(value, expectedType, expectedExternalType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlTruthValue' subclass with value 'unknown'.
		/// </summary>
		/// <param name="expectedType">The expected type of the value.</param>
		/// <param name="expectedExternalType">The expected external type of the value, or null if the default.</param>
		/// <returns>the instance</returns>
		public static SqlTruthValue CreateUnknownTruthValue(DataValueType expectedType = null, ExternalTypeInfo expectedExternalType = null)
		{
			// A null truth value represents the SQL truth value UNKNOWN.
			return new SqlTruthValue(null, expectedType, expectedExternalType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlNull' subclass.
		/// </summary>
		/// <returns>the instance</returns>
		public static SqlNull CreateNull()
		{
			return new SqlNull();
		}


		/// <summary>
		/// Create a specific instance of a 'SqlNull' subclass with a specified type.
		/// </summary>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlNull CreateNull(DataValueType expectedType = null)
		{
			return new SqlNull(expectedType);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlColumnName' subclass.
		/// </summary>
		/// <param name="tableName">The table name prefix.</param>
		/// <param name="columnName">The column name. Must not be null.</param>
		/// <param name="expectedType">The expected type of the value.</param>
		/// <returns>the instance</returns>
		public static SqlColumnName CreateQualifiedColumnName(string tableName, string columnName, DataValueType expectedType = null)
		{
			// The column metadata is set to null here; use the other overload to attach metadata.
			return new SqlColumnName(tableName, columnName, expectedType, null);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlColumnName' subclass.
		/// </summary>
		/// <param name="tableName">The table name prefix.</param>
		/// <param name="columnName">The column name. Must not be null.</param>
		/// <param name="expectedType">The expected type of the value.</param>
		/// <param name="metadata">The metadata for the referenced column (possibly null), can be used by implementors to better handle, e.g., the data type of the column.</param>
		/// <returns>the instance</returns>
		public static SqlColumnName CreateQualifiedColumnName(string tableName, string columnName, DataValueType expectedType, DataColumnSchema metadata)
        {
            return new SqlColumnName(tableName, columnName, expectedType, metadata);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlColumnReference' subclass.
		/// </summary>
		/// <param name="expression">The expression.</param>
		/// <returns>the instance</returns>
		public static SqlColumnReference CreateColumnReference(SqlExpression expression)
		{
			return new SqlColumnReference(expression);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlColumnReference' subclass.
		/// </summary>
		/// <param name="expression">The expression.</param>
		/// <param name="alias">An associated identifier.</param>
		/// <returns>the instance</returns>
		public static SqlColumnReference CreateAliasColumnReference(SqlExpression expression, string alias)
		{
			return new SqlColumnReference(expression, alias);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlInnerJoinOperation' subclass.
		/// </summary>
		/// <param name="leftExpression">The left expression.</param>
		/// <param name="rightExpression">The right expression.</param>
		/// <param name="joinExpression">The join expression.</param>
		/// <returns>the instance</returns>
		public static SqlJoinOperation CreateInnerJoin(SqlTableReference leftExpression, SqlTableReference rightExpression, SqlExpression joinExpression)
		{
			return new SqlInnerJoinOperation(leftExpression, rightExpression, joinExpression);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlLeftOuterJoinOperation' subclass.
		/// </summary>
		/// <param name="leftExpression">The left expression.</param>
		/// <param name="rightExpression">The right expression.</param>
		/// <param name="joinExpression">The join expression.</param>
		/// <returns>the instance</returns>
		public static SqlJoinOperation CreateLeftOuterJoin(SqlTableReference leftExpression, SqlTableReference rightExpression, SqlExpression joinExpression)
		{
			return new SqlLeftOuterJoinOperation(leftExpression, rightExpression, joinExpression);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlRightOuterJoinOperation' subclass.
		/// </summary>
		/// <param name="leftExpression">The left expression.</param>
		/// <param name="rightExpression">The right expression.</param>
		/// <param name="joinExpression">The join expression.</param>
		/// <returns>the instance</returns>
		public static SqlJoinOperation CreateRightOuterJoin(SqlTableReference leftExpression, SqlTableReference rightExpression, SqlExpression joinExpression)
		{
			return new SqlRightOuterJoinOperation(leftExpression, rightExpression, joinExpression);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlFullOuterJoinOperation' subclass.
		/// </summary>
		/// <param name="leftExpression">The left expression.</param>
		/// <param name="rightExpression">The right expression.</param>
		/// <param name="joinExpression">The join expression.</param>
		/// <returns>the instance</returns>
		public static SqlJoinOperation CreateFullOuterJoin(SqlTableReference leftExpression, SqlTableReference rightExpression, SqlExpression joinExpression)
		{
			return new SqlFullOuterJoinOperation(leftExpression, rightExpression, joinExpression);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlCrossJoinOperation' subclass.
		/// </summary>
		/// <param name="leftExpression">The left expression.</param>
		/// <param name="rightExpression">The right expression.</param>
		/// <param name="joinExpression">The join expression.</param>
		/// <returns>the instance</returns>
		public static SqlJoinOperation CreateCrossJoin(SqlTableReference leftExpression, SqlTableReference rightExpression, SqlExpression joinExpression)
		{
			// The cross join still accepts a join expression and passes it through unchanged.
			return new SqlCrossJoinOperation(leftExpression, rightExpression, joinExpression);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlUnion' subclass.
		/// </summary>
		/// <param name="leftExpression">The left table to union.</param>
		/// <param name="rightExpression">The right table to union.</param>
		/// <param name="distinct">A value indicating if duplicates should removed (<code>true</code>).</param>
		/// <param name="correspondingSpec">The corresponding specification.</param>
		/// <returns>the instance</returns>
		public static SqlUnionOperation CreateUnion(SqlTableReference leftExpression, SqlTableReference rightExpression, bool distinct, SqlCorrespondingOnSpecification correspondingSpec)
		{
			return new SqlUnionOperation(leftExpression, rightExpression, distinct, correspondingSpec);
		}
		
		
		/// <summary>
		/// Create a specific instance of a 'SqlCorrespondingOnSpecification'
		/// </summary>
		/// <param name="correspondingColumns">The list of corresponding columns.</param>
		/// <returns>the instance</returns>
		public static SqlCorrespondingOnSpecification CreateCorrespondingOnSpecification(IList<SqlCorrespondingColumnSpecification> correspondingColumns)
		{
			return new SqlCorrespondingOnSpecification(correspondingColumns);
		}
		
		
		/// <summary>
		/// Create a specific instance of a 'SqlCorrespondingColumnSpecification'
		/// </summary>
		/// <param name="first">The first column to correspond.</param>
		/// <param name="second">The second column to correspond.</param>
		/// <param name="columnName">The 'alias' to set for the columns as they are referenced in the query. Case-insensitivity when referencing column names is data provider and data source specific, and no attempt is made to normalize the case.</param>
		/// <returns>the instance</returns>
		public static SqlCorrespondingColumnSpecification CreateCorrespondingColumnSpecification(SqlColumnName first, SqlColumnName second, string columnName)
		{
			return new SqlCorrespondingColumnSpecification(first, second, columnName);
		}

		/// <summary>
		/// Create a new UnpivotClause.
		/// </summary>
		/// <param name="inputTable">The table to unpivot</param>
		/// <param name="valueColumn">The name of the column identifying the values unpivoted from the original table.</param>
		/// <param name="pivotColumn">The name of the column identifying the rows unpivoted from the original table.</param>
		/// <param name="narrowedColumns">The columns to unpivot.</param>
		/// <param name="alias">The column alias given for the rows.</param>
		/// <returns></returns>
		public static SqlUnpivotExpression CreateUnpivotExpression(
			SqlTableReference inputTable,
			SqlColumnName valueColumn,
			SqlColumnName pivotColumn,
			IList<SqlColumnReference> narrowedColumns,
			string alias)
		{
			return new SqlUnpivotExpression(inputTable, valueColumn, pivotColumn, narrowedColumns, alias);
		}

		/// <summary>
		/// Creates a SqlSubquery wrapping the provided query.
		/// </summary>
		/// <param name="sqlQuery">The query.</param>
		/// <returns></returns>
		public static SqlSubquery CreateSubquery(SqlQuery sqlQuery)
		{
			return new SqlSubquery(sqlQuery);
		}

		/// <summary>
		/// Creates a SqlSubquery wrapping the provided query.
		/// </summary>
		/// <param name="sqlQuery">The query.</param>
		/// <param name="expectedType">The expected type of the subquery.</param>
		/// <returns></returns>
		public static SqlSubquery CreateSubquery(SqlQuery sqlQuery, DataValueType expectedType = null)
		{
			return new SqlSubquery(sqlQuery, expectedType);
		}


		/// <summary>
		/// Create a specific instance of a specific TableName
		/// </summary>
		/// <param name="tableName">The table name to reference.</param>
		/// <returns>the instance</returns>
		public static SqlTableName CreateTableName(string tableName)
		{
			return new SqlTableName(tableName);
		}

		/// <summary>
		/// Create a specific instance of a 'SqlSubqueryTableReference' subclass.
		/// </summary>
		/// <param name="subquery">The table name to reference.</param>
		/// <param name="alias">The alias to give the table.</param>
		/// <returns>the instance</returns>
		public static SqlSubqueryTableReference CreateSubqueryTableReference(SqlTableReference subquery, string alias)
		{
			return new SqlSubqueryTableReference(subquery, alias);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlSelectTableReference' subclass.
		/// </summary>
		/// <param name="tableName">The table name.</param>
		/// <param name="alias">The table alias.</param>
		/// <returns>the instance</returns>
		public static SqlTableNameReference CreateTableNameReference(SqlTableName tableName, string alias)
		{
			return new SqlTableNameReference(tableName, alias);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlSelectTableReference' subclass.
		/// </summary>
		/// <param name="sqlQuery">The select query.</param>
		/// <returns>the instance</returns>
		public static SqlSelectTableReference CreateSelectTableReference(SqlQuery sqlQuery)
		{
			return new SqlSelectTableReference(sqlQuery);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlBitType' subclass.
		/// </summary>
		/// <returns>the instance</returns>
		public static SqlBitType CreateBitType()
		{
			return new SqlBitType();
		}

		/// <summary>
		/// Create a specific instance of a 'SqlCharType' subclass.
		/// </summary>
		/// <returns>the instance</returns>
		public static SqlCharType CreateCharacterType()
		{
			return new SqlCharType();
		}

		/// <summary>
		/// Create a specific instance of a 'SqlVarcharType' subclass.
		/// </summary>
		/// <returns>the instance</returns>
		public static SqlVarcharType CreateVarcharType()
		{
			return new SqlVarcharType();
		}

		/// <summary>
		/// Create a specific instance of a 'SqlIntegerType' subclass.
		/// </summary>
		/// <returns>the instance</returns>
		public static SqlIntegerType CreateIntegerType()
		{
			return new SqlIntegerType();
		}

		/// <summary>
		/// Create a specific instance of a 'SqlLongType' subclass.
		/// </summary>
		/// <returns>the instance</returns>
		public static SqlLongType CreateLongType()
		{
			return new SqlLongType();
		}

		/// <summary>
		/// Create a specific instance of a 'SqlFloatType' subclass.
		/// </summary>
		/// <returns>the instance</returns>
		public static SqlFloatType CreateFloatType()
		{
			return new SqlFloatType();
		}

		/// <summary>
		/// Create a specific instance of a 'SqlDoubleType' subclass.
		/// </summary>
		/// <returns>the instance</returns>
		public static SqlDoubleType CreateDoubleType()
		{
			return new SqlDoubleType();
		}

		/// <summary>
		/// Create a specific instance of a 'SqlNumericType' subclass.
		/// </summary>
		/// <returns>the instance</returns>
		public static SqlNumericType CreateNumericType()
		{
			return new SqlNumericType();
		}

		/// <summary>
		/// Create a specific instance of a 'SqlDecimalType' subclass.
		/// </summary>
		/// <returns>the instance</returns>
		public static SqlDecimalType CreateDecimalType()
		{
			return new SqlDecimalType();
		}

		/// <summary>
		/// Create a specific instance of a 'SqlDateType' subclass.
		/// </summary>
		/// <returns>the instance</returns>
		public static SqlDateType CreateDateType()
		{
			return new SqlDateType();
		}

		/// <summary>
		/// Create a specific instance of a 'SqlDateTimeType' subclass.
		/// </summary>
		/// <returns>the instance</returns>
		public static SqlDateTimeType CreateDateTimeType()
		{
			return new SqlDateTimeType();
		}

		/// <summary>
		/// Create a specific instance of a 'SqlTimeType' subclass.
		/// </summary>
		/// <returns>the instance</returns>
		public static SqlTimeType CreateTimeType()
		{
			return new SqlTimeType();
		}

		/// <summary>
		/// Create a specific instance of a 'SqlTimeSpanType' subclass.
		/// </summary>
		/// <returns>the instance</returns>
		public static SqlTimeSpanType CreateTimeSpanType()
		{
			return new SqlTimeSpanType();
		}

		/// <summary>
		/// Create a specific instance of a 'SqlBinaryOperatorExpression' subclass.
		/// </summary>
		/// <param name="operatorName">The operator to use.</param>
		/// <param name="expressions">A list of expressions</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <returns>the instance</returns>
		public static SqlExpression CreateBinaryOperatorExpressions(string operatorName, IList<SqlExpression> expressions, DataValueType expectedType = null)
		{
			// An empty list is rejected up front because the recursive builder needs at least one
			// expression to return as a leaf.
			Robustness.ValidateArgumentSatisfiesCondition(expressions.Count > 0, "expressions", "The list of expressions must not be empty.");
			// The whole list, from index 0 across every item, is folded into a single tree.
			return CreateBinaryOperatorExpressionsImpl(operatorName, expressions, expectedType, 0, expressions.Count);
		}


		/// <summary>
		/// Create a specific instance of a 'SqlConstantValue' subclass.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="expectedType">The expected type of the value.</param>
		/// <param name="expectedExternalType">The expected external type of the value, or null if the default.</param>
		/// <returns>the instance</returns>
		internal static SqlConstantValue CreateConstantValue(object value, DataValueType expectedType, ExternalTypeInfo expectedExternalType = null)
		{
			// The value is converted according to the type ID of expectedType, and any type not
			// listed throws ArgumentOutOfRangeException.
			switch (expectedType.TypeId)
			{
				case DataValueType.DataValueTypeId.BoolType:
					// Bool, TimeSpan, String and Binary values use direct casts, so a value of the
					// wrong runtime type throws InvalidCastException instead of being converted.
					return CreateTruthValue((bool)value, expectedType, expectedExternalType);
				
				case DataValueType.DataValueTypeId.IntType:
				case DataValueType.DataValueTypeId.LongType:
					// Int and Long are both widened to a 64-bit integer value. The conversion uses
					// the invariant culture, so parsing a string does not depend on the current
					// locale.
					return CreateValue(Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture), expectedType, expectedExternalType);
				
				case DataValueType.DataValueTypeId.FloatType:
				case DataValueType.DataValueTypeId.DoubleType:
					// Float and Double both become a double-precision value, parsed with the
					// invariant culture.
					return CreateValue(Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture), expectedType, expectedExternalType);
				
				case DataValueType.DataValueTypeId.DateTimeType:
					return CreateDateTimeValue(Convert.ToDateTime(value, System.Globalization.CultureInfo.InvariantCulture), expectedType, expectedExternalType);
				
				case DataValueType.DataValueTypeId.DateType:
					// Date, Time and DateTime values all start from the same DateTime conversion
					// and differ only in which value node is created.
					return CreateDateValue(Convert.ToDateTime(value, System.Globalization.CultureInfo.InvariantCulture), expectedType, expectedExternalType);
				
				case DataValueType.DataValueTypeId.TimeType:
					return CreateTimeValue(Convert.ToDateTime(value, System.Globalization.CultureInfo.InvariantCulture), expectedType, expectedExternalType);

				case DataValueType.DataValueTypeId.TimeSpanType:
					return CreateTimeSpanValue((TimeSpan) value, expectedType, expectedExternalType);
				
				case DataValueType.DataValueTypeId.StringType:
					return CreateValue((string) value, expectedType, expectedExternalType);
				
				case DataValueType.DataValueTypeId.BinaryType:
					return CreateValue((byte[]) value, expectedType, expectedExternalType);
				
				case DataValueType.DataValueTypeId.DecimalType:
					return CreateValue(Convert.ToDecimal(value, System.Globalization.CultureInfo.InvariantCulture), expectedType, expectedExternalType);
				
				default:
					throw new ArgumentOutOfRangeException("expectedType");
			}
		}


		/// <summary>
		/// Creates a binary tree of expressions using an expression list and an operator.
		/// </summary>
		/// <param name="operatorName">The operator to use.</param>
		/// <param name="expressions">A list of expressions</param>
		/// <param name="expectedType">The expected type of the expression.</param>
		/// <param name="start">The index to start at.</param>
		/// <param name="length">The number of items to include.</param>
		/// <returns>the instance</returns>
		private static SqlExpression CreateBinaryOperatorExpressionsImpl(string operatorName, IList<SqlExpression> expressions, DataValueType expectedType, int start, int length)
		{
			// A single expression is returned as a leaf with no operator around it.
			if (length == 1)
			{
				return expressions[start];
			}

			// The range is split in half with integer division, so the right half takes the extra
			// item when the length is odd. With 5 items, for example, the left side gets 2 and the
			// right side gets 3, which gives a balanced tree of depth about log2(n).
			int middle = length / 2;
			SqlExpression left = CreateBinaryOperatorExpressionsImpl(operatorName, expressions, expectedType, start, middle);
			// Left-to-right order is preserved, so operands appear in list order; this matters for
			// non-associative operators such as "-".
			SqlExpression right = CreateBinaryOperatorExpressionsImpl(operatorName, expressions, expectedType, start + middle, length - middle);

			return CreateBinaryOperatorExpression(operatorName, left, right, expectedType);
		}
	}
}
