/*
 * Turns a SQL query tree into nested JsonBundle maps, with one Visit override for each kind of
 * node. Each override starts a bundle tagged under the NodeType key and then recurses into the
 * node's children. A single child goes through AddIfNotNull, which leaves the key out when the
 * child is null. A child sequence goes through ConvertList, so its key is always present, though
 * the list may be empty. The Format overloads turn leaf values into invariant-culture strings, so
 * numbers, flags and times end up as text. Expression nodes also pass through AddInformation, and
 * constant values add their external type info. The class declares no instance fields; the
 * recursion depth follows the depth of the tree.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Access.Query.Visitors
{
	/// <summary>  
	///     This visitor converts sql representation data to json format.  
	/// </summary>
	[DataAccessApi]
	[CLSCompliant(false)]
	public class JsonFormatterVisitor : SqlQueryVisitor<JsonBundle>
	{
		/// <inheritdoc />
		public override JsonBundle Visit(SqlQuery query)
		{
			// Each clause and the parameter collection are visited only when present, so a missing
			// clause produces no key rather than a null entry. For example, a query with only
			// SELECT and FROM yields exactly the keys NodeType, Select and From.
			var result = new JsonBundle();
			result[NodeType] = "SqlQuery";
			this.AddIfNotNull(result, "Select", query.SelectClause);
			this.AddIfNotNull(result, "From", query.FromClause);
			this.AddIfNotNull(result, "GroupBy", query.GroupByClause);
			this.AddIfNotNull(result, "Having", query.HavingClause);
			this.AddIfNotNull(result, "OrderBy", query.OrderByClause);
			this.AddIfNotNull(result, "Where", query.WhereClause);
			this.AddIfNotNull(result, "Parameters", query.Parameters);
			
			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlSelectClause selectClause)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlSelectClause";
			// Columns always gets a key. An empty column sequence becomes an empty list, not a
			// missing entry.
			result["Columns"] = ConvertList(selectClause.Columns);
			// Distinct is written as the string "True" or "False" from Format(bool), not as a JSON
			// boolean.
			result["Distinct"] = Format(selectClause.Distinct);
			// The Top key exists only when TopClause holds a value, so a select without TOP
			// carries no Top entry at all.
			if (selectClause.TopClause.HasValue)
			{
				result["Top"] = Format(selectClause.TopClause.Value);
			}

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlFromClause fromClause)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlFromClause";
			// The table reference may itself be a join, subquery or unpivot node; its own Visit
			// override recurses further.
			this.AddIfNotNull(result, "TableReference", fromClause.TableReference);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlWhereClause whereClause)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlWhereClause";
			this.AddIfNotNull(result, "Expression", whereClause.Expression);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlGroupByClause groupByClause)
		{
			// There is no null guard on Columns here, unlike the single-child fields that go
			// through AddIfNotNull; columns are converted in enumeration order.
			return new JsonBundle
			{
				[NodeType] = "SqlGroupByClause",
				["Columns"] = this.ConvertList(groupByClause.Columns)
			};
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlOrderByClause orderByClause)
		{
			// Each entry in OrderedColumns is expected to dispatch to the SqlOrderBySpecification
			// overload below.
			return new JsonBundle
			{
				[NodeType] = "SqlOrderByClause",
				["OrderedColumns"] = this.ConvertList(orderByClause.OrderedColumns)
			};
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlOrderBySpecification orderBySpecification)
		{
			// Column is stored as it stands rather than visited, and SortOrder goes through
			// Format, which throws ArgumentOutOfRangeException for anything other than Ascending
			// or Descending.
			return new JsonBundle
			{
				[NodeType] = "SqlOrderBySpecification",
				["Column"] = orderBySpecification.Column,
				["SortOrder"] = Format(orderBySpecification.SortOrder)
			};
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlHavingClause havingClause)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlHavingClause";
			this.AddIfNotNull(result, "Expression", havingClause.Expression);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlNotExpression notExpression)
		{
			// AddInformation runs before the operand is added, so ExpectedType appears only when
			// the expression carries a type; the operand follows under Expression.
			var result = new JsonBundle();
			result[NodeType] = "SqlNotExpression";
			AddInformation(result, notExpression);
			this.AddIfNotNull(result, "Expression", notExpression.Expression);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlUnaryMinusExpression unaryMinusExpression)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlUnaryMinusExpression";
			AddInformation(result, unaryMinusExpression);
			this.AddIfNotNull(result, "Expression", unaryMinusExpression.Expression);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlIsExpression sqlIsExpression) 
		{
			// Both operands are optional on their own, so an IS expression with only a left side
			// produces Left but no Right.
			var result = new JsonBundle();
			result[NodeType] = "SqlIsExpression";
			AddInformation(result, sqlIsExpression);
			this.AddIfNotNull(result, "Left", sqlIsExpression.Left);
			this.AddIfNotNull(result, "Right", sqlIsExpression.Right);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlIsNotExpression sqlIsNotExpression)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlIsNotExpression";
			AddInformation(result, sqlIsNotExpression);
			this.AddIfNotNull(result, "Left", sqlIsNotExpression.Left);
			this.AddIfNotNull(result, "Right", sqlIsNotExpression.Right);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlIsNullExpression sqlIsNullExpression)
		{
			// IS NULL and IS NOT NULL carry a single operand under Expression, unlike IS and IS
			// NOT, which carry Left and Right.
			var result = new JsonBundle();
			result[NodeType] = "SqlIsNullExpression";
			AddInformation(result, sqlIsNullExpression);
			this.AddIfNotNull(result, "Expression", sqlIsNullExpression.Expression);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlIsNotNullExpression sqlIsNotNullExpression)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlIsNotNullExpression";
			AddInformation(result, sqlIsNotNullExpression);
			this.AddIfNotNull(result, "Expression", sqlIsNotNullExpression.Expression);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlInQueryExpression sqlInQueryExpression)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlInQueryExpression";
			AddInformation(result, sqlInQueryExpression);
			this.AddIfNotNull(result, "Left", sqlInQueryExpression.Left);
			this.AddIfNotNull(result, "Right", sqlInQueryExpression.Right);
			// Negated distinguishes NOT IN from IN. Here Right is one node visited whole, whereas
			// the values form below stores Right as a list.
			result["Negated"] = Format(sqlInQueryExpression.Negated);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlInValuesExpression sqlInValuesExpression)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlInValuesExpression";
			AddInformation(result, sqlInValuesExpression);
			this.AddIfNotNull(result, "Left", sqlInValuesExpression.Left);
			// The value list is converted element by element, so IN (1, 2) yields a Right list of
			// two SqlIntegerValue bundles.
			result["Right"] = ConvertList(sqlInValuesExpression.Right);
			result["Negated"] = Format(sqlInValuesExpression.Negated);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlBetweenExpression sqlBetweenExpression)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlBetweenExpression";
			AddInformation(result, sqlBetweenExpression);
			this.AddIfNotNull(result, "Expression", sqlBetweenExpression.Expression);
			this.AddIfNotNull(result, "LowerBound", sqlBetweenExpression.LowerBound);
			// The upper bound is written under the key RightBound, so readers of this JSON must
			// look for that name; LowerBound keeps its own name.
			this.AddIfNotNull(result, "RightBound", sqlBetweenExpression.UpperBound);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlLikeExpression sqlLikeExpression)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlLikeExpression";
			AddInformation(result, sqlLikeExpression);
			this.AddIfNotNull(result, "MatchExpression", sqlLikeExpression.MatchExpression);
			this.AddIfNotNull(result, "Pattern", sqlLikeExpression.Pattern);
			result["Negated"] = Format(sqlLikeExpression.Negated);
			// EscapeCharacter is a tree node that is added only when the LIKE has an escape
			// clause.
			this.AddIfNotNull(result, "EscapeCharacter", sqlLikeExpression.EscapeCharacter);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlCoalesceExpression sqlCoalesceExpression)
		{
			var result = new JsonBundle { [NodeType] = "SqlCoalesceExpression" };
			AddInformation(result, sqlCoalesceExpression);
			// All COALESCE arguments go into a single Parameters list in their original order.
			result["Parameters"] = ConvertList(sqlCoalesceExpression.Parameters);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlCastExpression sqlCastExpression)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlCastExpression";
			AddInformation(result, sqlCastExpression);
			// Here DataType is a tree node and is visited, so CAST(x AS INTEGER) nests a bundle
			// whose NodeType is SqlIntegerType.
			this.AddIfNotNull(result, "DataType", sqlCastExpression.DataType);
			this.AddIfNotNull(result, "Expression", sqlCastExpression.Expression);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlSystemSpecificCastExpression sqlSystemSpecificCastExpression)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlSystemSpecificCastExpression";
			AddInformation(result, sqlSystemSpecificCastExpression);
			// Unlike the plain cast above, the system-specific DataType is assigned directly
			// without being visited.
			result["DataType"] = sqlSystemSpecificCastExpression.DataType;
			this.AddIfNotNull(result, "Expression", sqlSystemSpecificCastExpression.Expression);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlSimpleCaseExpression sqlSimpleCaseExpression)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlSimpleCaseExpression";
			AddInformation(result, sqlSimpleCaseExpression);
			// A simple CASE has an operand under Condition; each when clause is then compared
			// against it.
			this.AddIfNotNull(result, "Condition", sqlSimpleCaseExpression.Condition);
			this.AddIfNotNull(result, "ElseClause", sqlSimpleCaseExpression.ElseClause);
			result["WhenClauses"] = ConvertList(sqlSimpleCaseExpression.WhenClauses);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlSearchedCaseExpression sqlSearchedCaseExpression)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlSearchedCaseExpression";
			AddInformation(result, sqlSearchedCaseExpression);
			// A searched CASE has no operand; each when clause carries its own Condition, as shown
			// in the SqlWhenClause overload.
			this.AddIfNotNull(result, "ElseClause", sqlSearchedCaseExpression.ElseClause);
			result["WhenClauses"] = ConvertList(sqlSearchedCaseExpression.WhenClauses);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlWhenClause sqlWhenClause)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlWhenClause";
			this.AddIfNotNull(result, "Condition", sqlWhenClause.Condition);
			// Condition and Result are both optional keys, so a when clause missing either still
			// produces a bundle.
			this.AddIfNotNull(result, "Result", sqlWhenClause.Result);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlRowValueExpression sqlRowValueExpression)
		{
			// Components keeps the order of the row value's items, which is what pairs them
			// positionally with other rows.
			return new JsonBundle
			{
				[NodeType] = "SqlRowValueExpression",
				["Components"] = ConvertList(sqlRowValueExpression.Components)
			};
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlTableName tableName)
		{
			// The table name is stored as a plain string, and this node gets no ExpectedType.
			return new JsonBundle
			{
				[NodeType] = "SqlTableName",
				["Name"] = tableName.Name
			};
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlNull sqlNull)
		{
			// A NULL literal produces only NodeType plus, when known, ExpectedType; it has no
			// Value key.
			var result = new JsonBundle { [NodeType] = "SqlNull" };
			AddInformation(result, sqlNull);
			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlStringValue value)
		{
			var result = new JsonBundle { [NodeType] = "SqlStringValue" };
			AddInformation(result, value);
			// String values are stored unchanged. Every other typed value below passes through a
			// Format overload first.
			result["Value"] = value.Value;
			// This adds external type info only when the value has it; see the ExternalTypeInfo
			// overload for where Precision and Scale land.
			AddIfNotNull(result, value.ExpectedExternalTypeInfo);
			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlIntegerValue value)
		{
			var result = new JsonBundle { [NodeType] = "SqlIntegerValue" };
			AddInformation(result, value);
			result["Value"] = Format(value.Value);
			AddIfNotNull(result, value.ExpectedExternalTypeInfo);
			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlDecimalValue value)
		{
			var result = new JsonBundle { [NodeType] = "SqlDecimalValue" };
			AddInformation(result, value);
			// Invariant formatting keeps the dot separator, so 1.5m is written "1.5" even under a
			// culture that uses commas.
			result["Value"] = Format(value.Value);
			AddIfNotNull(result, value.ExpectedExternalTypeInfo);
			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlFloatingPointValue value)
		{
			var result = new JsonBundle { [NodeType] = "SqlFloatingPointValue" };
			AddInformation(result, value);
			// Picks the Format overload that matches the static type of Value; for a double that
			// means round-trip "R" formatting.
			result["Value"] = Format(value.Value);
			AddIfNotNull(result, value.ExpectedExternalTypeInfo);
			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlDateValue value)
		{
			var result = new JsonBundle { [NodeType] = "SqlDateValue" };
			AddInformation(result, value);
			result["Value"] = Format(value.Value);
			AddIfNotNull(result, value.ExpectedExternalTypeInfo);
			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlBinaryValue value)
		{
			var result = new JsonBundle { [NodeType] = "SqlBinaryValue" };
			AddInformation(result, value);
			// Binary values become Base64 text, so the bytes 1, 2, 3 are written "AQID".
			result["Value"] = Format(value.Value);
			AddIfNotNull(result, value.ExpectedExternalTypeInfo);
			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlTimeValue value)
		{
			var result = new JsonBundle { [NodeType] = "SqlTimeValue" };
			AddInformation(result, value);
			result["Value"] = Format(value.Value);
			AddIfNotNull(result, value.ExpectedExternalTypeInfo);
			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlTimeSpanValue value)
		{
			var result = new JsonBundle { [NodeType] = "SqlTimeSpanValue" };
			AddInformation(result, value);
			// Time spans are written as total milliseconds, so 1.5 seconds becomes "1500".
			result["Value"] = Format(value.Value);
			AddIfNotNull(result, value.ExpectedExternalTypeInfo);
			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlDateTimeValue value)
		{
			var result = new JsonBundle { [NodeType] = "SqlDateTimeValue" };
			AddInformation(result, value);
			// For a DateTime this yields whole milliseconds since 1970-01-01; see the DateTime
			// Format overload for the arithmetic.
			result["Value"] = Format(value.Value);
			AddIfNotNull(result, value.ExpectedExternalTypeInfo);
			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlTruthValue value)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlTruthValue";
			AddInformation(result, value);
			// A null truth value leaves out the Value key entirely, which keeps "unknown" distinct
			// from an explicit "False".
			if (value.Value != null)
			{
				result["Value"] = Format(value.Value.Value);
			}
			AddIfNotNull(result, value.ExpectedExternalTypeInfo);
			
			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlLiteralValue value)
		{
			var result = new JsonBundle { [NodeType] = "SqlLiteralValue" };
			AddInformation(result, value);
			// Literal values are stored raw without formatting, in the same way as string values.
			result["Value"] = value.Value;
			AddIfNotNull(result, value.ExpectedExternalTypeInfo);
			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlColumnName columnName)
		{
			var result = new JsonBundle { [NodeType] = "SqlColumnName" };
			AddInformation(result, columnName);
			// ColumnName and TableName are assigned as they stand, even when null, while Metadata
			// is converted by a Format overload.
			result["ColumnName"] = columnName.ColumnName;
			result["TableName"] = columnName.TableName;
			result["Metadata"] = Format(columnName.Metadata);
			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlColumnReference columnReference)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlColumnReference";
			this.AddIfNotNull(result, "Expression", columnReference.Expression);
			// Alias is always written, even when it is null.
			result["Alias"] = columnReference.Alias;

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlInnerJoinOperation innerJoinOperation)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlInnerJoinOperation";
			// Inner and outer joins share the same three optional keys; only NodeType tells them
			// apart.
			this.AddIfNotNull(result, "Left", innerJoinOperation.Left);
			this.AddIfNotNull(result, "Right", innerJoinOperation.Right);
			this.AddIfNotNull(result, "Condition", innerJoinOperation.Condition);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlLeftOuterJoinOperation leftOuterJoinOperation)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlLeftOuterJoinOperation";
			this.AddIfNotNull(result, "Left", leftOuterJoinOperation.Left);
			this.AddIfNotNull(result, "Right", leftOuterJoinOperation.Right);
			this.AddIfNotNull(result, "Condition", leftOuterJoinOperation.Condition);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlRightOuterJoinOperation rightOuterJoinOperation)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlRightOuterJoinOperation";
			this.AddIfNotNull(result, "Left", rightOuterJoinOperation.Left);
			this.AddIfNotNull(result, "Right", rightOuterJoinOperation.Right);
			this.AddIfNotNull(result, "Condition", rightOuterJoinOperation.Condition);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlFullOuterJoinOperation fullOuterJoinOperation)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlFullOuterJoinOperation";
			this.AddIfNotNull(result, "Left", fullOuterJoinOperation.Left);
			this.AddIfNotNull(result, "Right", fullOuterJoinOperation.Right);
			this.AddIfNotNull(result, "Condition", fullOuterJoinOperation.Condition);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlCrossJoinOperation crossJoinOperation)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlCrossJoinOperation";
			this.AddIfNotNull(result, "Left", crossJoinOperation.Left);
			// A cross join has no condition, so only Left and Right can appear.
			this.AddIfNotNull(result, "Right", crossJoinOperation.Right);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlUnionOperation sqlUnionOperation)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlUnionOperation";
			this.AddIfNotNull(result, "Left", sqlUnionOperation.Left);
			this.AddIfNotNull(result, "Right", sqlUnionOperation.Right);
			// The corresponding specification is stored under the key Condition, the same key the
			// joins use. Distinct is assigned raw, not passed through Format.
			this.AddIfNotNull(result, "Condition", sqlUnionOperation.CorrespondingSpecification);
			result["Distinct"] = sqlUnionOperation.Distinct;

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlCorrespondingOnSpecification sqlCorrespondingOnSpecification)
		{
			return new JsonBundle
			{
				[NodeType] = "SqlCorrespondingOnSpecification",
				["CorrespondingColumns"] = ConvertList(sqlCorrespondingOnSpecification.CorrespondingColumns)
			};
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlCorrespondingColumnSpecification sqlCorrespondingColumnSpecification)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlCorrespondingColumnSpecification";
			// Both source column names are visited when present, while the result name is a plain
			// string.
			this.AddIfNotNull(result, "FirstColumnName", sqlCorrespondingColumnSpecification.FirstColumnName);
			this.AddIfNotNull(result, "SecondColumnName", sqlCorrespondingColumnSpecification.SecondColumnName);
			result["ResultColumnName"] = sqlCorrespondingColumnSpecification.ResultColumnName;

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlUnpivotExpression unpivotExpression)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlUnpivotExpression";
			// Alias is written first and unconditionally; the input table, pivot column and value
			// column are optional, while NarrowedColumns is always a list.
			result["Alias"] = unpivotExpression.Alias;
			this.AddIfNotNull(result, "InputTable", unpivotExpression.InputTable);
			result["NarrowedColumns"] = ConvertList(unpivotExpression.NarrowedColumns);
			this.AddIfNotNull(result, "PivotColumn", unpivotExpression.PivotColumn);
			this.AddIfNotNull(result, "ValueColumn", unpivotExpression.ValueColumn);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlSubquery selectSubquery)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlSubquery";
			// A subquery used as an expression gets AddInformation, so its ExpectedType can
			// appear; the table-reference forms below do not call it.
			AddInformation(result, selectSubquery);
			this.AddIfNotNull(result, "Query", selectSubquery.Query);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlSubqueryTableReference subqueryTableReference)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlSubqueryTableReference";
			// Alias is written even when null; the wrapped subquery is visited through the
			// overload above.
			result["Alias"] = subqueryTableReference.Alias;
			this.AddIfNotNull(result, "Subquery", subqueryTableReference.Subquery);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlSelectTableReference selectSubquery)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlSelectTableReference";
			this.AddIfNotNull(result, "Query", selectSubquery.Query);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlTableNameReference tableNameReference)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlTableNameReference";
			result["Alias"] = tableNameReference.Alias;
			this.AddIfNotNull(result, "TableName", tableNameReference.TableName);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlFunctionCall sqlFunctionCall)
		{
			var result = new JsonBundle { [NodeType] = "SqlFunctionCall" };
			AddInformation(result, sqlFunctionCall);
			result["Name"] = sqlFunctionCall.Name;
			result["Parameters"] = ConvertList(sqlFunctionCall.Parameters);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlSetFunctionCall sqlSetFunctionCall)
		{
			var result = new JsonBundle { [NodeType] = "SqlSetFunctionCall" };
			AddInformation(result, sqlSetFunctionCall);
			result["Name"] = sqlSetFunctionCall.Name;
			result["Distinct"] = Format(sqlSetFunctionCall.Distinct);
			result["Parameters"] = ConvertList(sqlSetFunctionCall.Parameters);

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlBitType type)
		{
			// Type nodes carry only their NodeType, so no length, precision or scale is recorded
			// for any of these types.
			return new JsonBundle
			{
				[NodeType] = "SqlBitType"
			};
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlCharType type)
		{
			return new JsonBundle
			{
				[NodeType] = "SqlCharType"
			};
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlVarcharType type)
		{
			return new JsonBundle
			{
				[NodeType] = "SqlVarcharType" 
			};
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlIntegerType type)
		{
			return new JsonBundle
			{
				[NodeType] = "SqlIntegerType"
			};
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlLongType type)
		{
			return new JsonBundle
			{
				[NodeType] = "SqlLongType"
			};
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlFloatType type)
		{
			return new JsonBundle
			{
				[NodeType] = "SqlFloatType"
			};
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlDoubleType type)
		{
			return new JsonBundle
			{
				[NodeType] = "SqlDoubleType"
			};
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlNumericType type)
		{
			return new JsonBundle
			{
				[NodeType] = "SqlNumericType"
			};
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlDecimalType type)
		{
			return new JsonBundle
			{
				[NodeType] = "SqlDecimalType"
			};
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlDateTimeType type)
		{
			return new JsonBundle
			{
				[NodeType] = "SqlDateTimeType"
			};
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlDateType type)
		{
			return new JsonBundle
			{
				[NodeType] = "SqlDateType"
			};
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlTimeType type)
		{
			return new JsonBundle
			{
				[NodeType] = "SqlTimeType"
			};
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlTimeSpanType type)
		{
			return new JsonBundle
			{
				[NodeType] = "SqlTimeSpanType"
			};
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlBinaryExpression binaryOperatorExpression)
		{
			var result = new JsonBundle();
			result[NodeType] = "SqlBinaryExpression";
			// OperatorName is stored as the expression holds it, and both operands are optional.
			AddInformation(result, binaryOperatorExpression);
			this.AddIfNotNull(result, "Left", binaryOperatorExpression.Left);
			this.AddIfNotNull(result, "Right", binaryOperatorExpression.Right);
			result["OperatorName"] = binaryOperatorExpression.OperatorName;

			return result;
		}

		/// <inheritdoc />
		public override JsonBundle Visit(SqlParameterCollection parameters)
		{
			var result = new JsonBundle { [NodeType] = "SqlParameterCollection" };
			// An empty collection produces a bundle with only NodeType and no Parameters key.
			if(parameters.Count > 0)
			{
				var parameterList = new JsonBundle();
				foreach (var item in parameters)
				{
					// Each parameter is keyed by its name within one nested bundle, not placed in
					// a list.
					parameterList[item.Key] = ConvertSqlParameterValue(item.Value);
				}
				result["Parameters"] = parameterList;
			}
			return result;
		}

		private static void AddInformation(JsonBundle bundle, SqlExpression expression)
		{
			// Nothing is added when ExpectedType is null. Otherwise only its TypeId is written,
			// for example "Int".
			if (expression.ExpectedType == null) return;
			bundle["ExpectedType"] = Format(expression.ExpectedType.TypeId);
		}

		/// <summary>
		/// This is the key that every bundle made by a Visit override uses for its node kind.
		/// </summary>
		private const string NodeType = "NodeType";

		private static string Format(bool value)
		{
			// Invariant formatting of a bool yields "True" or "False", with a capital first
			// letter.
			return value.ToString(CultureInfo.InvariantCulture);
		}

		private static string Format(decimal value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		private static string Format(double value)
		{
			// The "R" format round-trips a double, so 0.1 is written "0.1" and parses back to the
			// same value.
			return value.ToString("R", CultureInfo.InvariantCulture);
		}

		private static string Format(byte[] value)
		{
			return Convert.ToBase64String(value);
		}

		private static string Format(TimeSpan value)
		{
			// TotalMilliseconds is a double, so fractions survive: 0.25 ms is written "0.25", and
			// a negative span gives a negative number.
			return value.TotalMilliseconds.ToString(CultureInfo.InvariantCulture);
		}

		private static string Format(DateTime value)
		{
			// Subtracts the epoch and truncates toward zero. For example, 1970-01-02 gives
			// "86400000", and dates before 1970 give negative values. The subtraction compares
			// ticks only, so the value's Kind has no effect on the result.
			return ((long)(value - new DateTime(1970, 1, 1)).TotalMilliseconds).ToString(CultureInfo.InvariantCulture);
		}

		private static string Format(int value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		private static string Format(long value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		private static string Format(SqlOrderBySpecification.SortOrdering value)
		{
			// Only Ascending and Descending have names; any other enum value falls through to the
			// throw.
			switch (value)
			{
				case SqlOrderBySpecification.SortOrdering.Ascending:
					return "Ascending";

				case SqlOrderBySpecification.SortOrdering.Descending:
					return "Descending";
			}

			throw new ArgumentOutOfRangeException(nameof(value));
		}

		private static JsonBundle Format(DataColumnSchema dataColumnSchema)
		{
			// The explicit cast on UserDefinedAttributes selects the dictionary overload below,
			// which returns a list of Key/Value bundles. ValueType is reduced to its type id name.
			return new JsonBundle
			{
				["Name"] = dataColumnSchema.Name,
				["Attributes"] = Format(dataColumnSchema.Attributes),
				["UserDefinedAttributes"] = Format((IDictionary<string, string>)dataColumnSchema.UserDefinedAttributes),
				["ValueType"] = Format(dataColumnSchema.ValueType.TypeId)
			};
		}
		private static List<JsonBundle> Format(IDictionary<string, string> dictionary)
		{
			// Each entry becomes its own {Key, Value} bundle in enumeration order; an empty
			// dictionary gives an empty list.
			var writer = new List<JsonBundle>();
			foreach (var item in dictionary)
			{
				var bundle = new JsonBundle();
				bundle["Key"] = item.Key;
				bundle["Value"] = item.Value;
				writer.Add(bundle);
			}

			return writer;
		}

		private static string Format(DataValueType.DataValueTypeId value)
		{
			// Maps twelve type ids to short names; any id without a case throws
			// ArgumentOutOfRangeException, which stops the whole conversion.
			switch (value)
			{
				case DataValueType.DataValueTypeId.BoolType:
					return "Bool";

				case DataValueType.DataValueTypeId.IntType:
					return "Int";

				case DataValueType.DataValueTypeId.LongType:
					return "Long";

				case DataValueType.DataValueTypeId.FloatType:
					return "Float";

				case DataValueType.DataValueTypeId.DoubleType:
					return "Double";

				case DataValueType.DataValueTypeId.DateTimeType:
					return "DateTime";

				case DataValueType.DataValueTypeId.DateType:
					return "Date";

				case DataValueType.DataValueTypeId.TimeType:
					return "Time";

				case DataValueType.DataValueTypeId.TimeSpanType:
					return "TimeSpan";

				case DataValueType.DataValueTypeId.StringType:
					return "String";

				case DataValueType.DataValueTypeId.BinaryType:
					return "Binary";

				case DataValueType.DataValueTypeId.DecimalType:
					return "Decimal";
			}
			throw new ArgumentOutOfRangeException(nameof(value));
		}

		private static void AddIfNotNull(JsonBundle bundle, ExternalTypeInfo expectedExternalType)
		{
			// Values without external type info get no extra keys.
			if (expectedExternalType == null) return;

			// The nested map holds only NodeType and TypeName. Precision and Scale, when present,
			// are written onto the outer bundle beside ExpectedExternalType.
			var expectedExternalTypeMap = new JsonBundle { [NodeType] = "ExternalTypeInfo" };
			expectedExternalTypeMap["TypeName"] = expectedExternalType.TypeName;
			if (expectedExternalType.Precision != null)
			{
				bundle["Precision"] = Format(expectedExternalType.Precision.Value);
			}
			if (expectedExternalType.Scale != null)
			{
				bundle["Scale"] = Format(expectedExternalType.Scale.Value);
			}
			bundle["ExpectedExternalType"] = expectedExternalTypeMap;
		}

		private void AddIfNotNull(JsonBundle bundle, string tag, SqlTreeNode node)
		{
			if (node == null) return;
			// The node's Accept receives this visitor and returns the child's bundle, which is
			// stored under the tag; a null node leaves the tag absent.
			JsonBundle child = node.Accept(this);
			bundle[tag] = child;
		}

		private List<JsonBundle> ConvertList(IEnumerable<SqlTreeNode> nodes)
		{
			// The result is always a list, even for an empty sequence, and each element is
			// converted through its own Accept in enumeration order.
			var list = new List<JsonBundle>();
			foreach (var col in nodes)
			{
				list.Add(col.Accept(this));
			}
			return list;
		}

		private JsonBundle ConvertSqlParameterValue(SqlParameterValue sqlParameterValue)
		{
			// This bundle has no NodeType key. It holds ValueType, optional external type info,
			// and the parameter's constants under List.
			var sql = new JsonBundle
			{
				["ValueType"] = Format(sqlParameterValue.ValueType.TypeId)
			};
			AddIfNotNull(sql, sqlParameterValue.ExternalType);

			// Each constant from AsSqlConstantValues is visited like any other value node, so a
			// single-valued parameter still yields a one-element list.
			sql["List"] = ConvertList(sqlParameterValue.AsSqlConstantValues());

			return sql;
		}
	}
}
