/*
 * Turns a JSON tree that describes a SQL query into SQL tree nodes by dispatching on each object's
 * NodeType string. The constructor fills a table that maps each node type name to a builder. Each
 * builder pulls its named children out of the bundle and recurses through DeserializeNode and
 * Deserialize. It checks each child's runtime type against what the parent expects, then hands the
 * parts to SqlQueryFactory. Scalar fields are read by static helpers that parse booleans, numbers,
 * type names, sort orders and epoch-millisecond timestamps with invariant culture. Required parts
 * throw ArgumentException when absent, while the Try-prefixed helpers return null or false
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// Deserializes the SQL query parts from a JSON structure.
	/// </summary>
	internal class JsonDeserializer
	{
		/// <summary>
		/// Builds one tree node from the bundle whose NodeType selected it; the builder reads that
		/// node's children from the same bundle.
		/// </summary>
		private delegate SqlTreeNode JsonCreator(JsonBundle bundle);

		/// <summary>
		/// Keyed by the exact NodeType string, case-sensitive because the default string comparer
		/// is ordinal. Filled once in the constructor; Dictionary.Add throws on a repeated name, so
		/// registering the same node type twice fails at construction.
		/// </summary>
		private readonly Dictionary<string, JsonCreator> creators = new Dictionary<string, JsonCreator>();
		/// <summary>
		/// Base for every date, time and date-time value: stored values are milliseconds since the
		/// Unix epoch, and adding them to this UTC instant yields a UTC DateTime.
		/// </summary>
		private readonly DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Initializes a new instance of the <see cref="JsonDeserializer"/> class.
		/// </summary>
		public JsonDeserializer()
		{
			// Select and From are required and throw when missing; the other five clauses are
			// optional and come through as null. C# evaluates arguments left to right, so children
			// are built in the listed order and the first missing required part is the one
			// reported.
			this.creators.Add("SqlQuery", (bundle =>
				SqlQueryFactory.CreateQuery(
					(SqlSelectClause)this.DeserializeNode(bundle, "Select", typeof(SqlSelectClause)),
					(SqlFromClause)this.DeserializeNode(bundle, "From", typeof(SqlFromClause)),
					(SqlWhereClause)this.TryDeserializeNode(bundle, "Where", typeof(SqlWhereClause)),
					(SqlGroupByClause)this.TryDeserializeNode(bundle, "GroupBy", typeof(SqlGroupByClause)),
					(SqlHavingClause)this.TryDeserializeNode(bundle, "Having", typeof(SqlHavingClause)),
					(SqlOrderByClause)this.TryDeserializeNode(bundle, "OrderBy", typeof(SqlOrderByClause)),
					(SqlParameterCollection)this.TryDeserializeNode(bundle, "Parameters", typeof(SqlParameterCollection))
				)));

			// The single TableReference child is required and may be any node whose runtime type
			// passes the SqlTableReference check.
			this.creators.Add("SqlFromClause", (bundle =>
				SqlQueryFactory.CreateFromClause(
					(SqlTableReference)this.DeserializeNode(bundle, "TableReference", typeof(SqlTableReference))
				)));

			// The single Expression child is required, so a Where bundle without it throws rather
			// than producing a clause with no condition.
			this.creators.Add("SqlWhereClause", (bundle =>
				SqlQueryFactory.CreateWhereClause((SqlExpression)this.DeserializeNode(bundle, "Expression", typeof(SqlExpression)))));

			this.creators.Add("SqlHavingClause", (node =>
				SqlQueryFactory.CreateHavingClause(
					(SqlExpression)this.DeserializeNode(node, "Expression", typeof(SqlExpression)))));

			// The inner and outer join kinds read the same three required children, Left, Right
			// and Condition, and differ only in the factory method. Left and Right recurse, so
			// joins can nest to any depth.
			this.creators.Add("SqlInnerJoinOperation", (node =>
				SqlQueryFactory.CreateInnerJoin(
					(SqlTableReference)this.DeserializeNode(node, "Left", typeof(SqlTableReference)),
					(SqlTableReference)this.DeserializeNode(node, "Right", typeof(SqlTableReference)),
					(SqlExpression)this.DeserializeNode(node, "Condition", typeof(SqlExpression)))));

			this.creators.Add("SqlLeftOuterJoinOperation", (node =>
				SqlQueryFactory.CreateLeftOuterJoin(
					(SqlTableReference)this.DeserializeNode(node, "Left", typeof(SqlTableReference)),
					(SqlTableReference)this.DeserializeNode(node, "Right", typeof(SqlTableReference)),
					(SqlExpression)this.DeserializeNode(node, "Condition", typeof(SqlExpression)))));

			this.creators.Add("SqlRightOuterJoinOperation", (node =>
				SqlQueryFactory.CreateRightOuterJoin(
					(SqlTableReference)this.DeserializeNode(node, "Left", typeof(SqlTableReference)),
					(SqlTableReference)this.DeserializeNode(node, "Right", typeof(SqlTableReference)),
					(SqlExpression)this.DeserializeNode(node, "Condition", typeof(SqlExpression)))));

			this.creators.Add("SqlFullOuterJoinOperation", (node =>
				SqlQueryFactory.CreateFullOuterJoin(
					(SqlTableReference)this.DeserializeNode(node, "Left", typeof(SqlTableReference)),
					(SqlTableReference)this.DeserializeNode(node, "Right", typeof(SqlTableReference)),
					(SqlExpression)this.DeserializeNode(node, "Condition", typeof(SqlExpression)))));

			// Unlike the joins, Distinct is a required boolean string and Condition must be a
			// corresponding specification, not a plain expression.
			this.creators.Add("SqlUnionOperation", (node =>
				SqlQueryFactory.CreateUnion(
					(SqlTableReference)this.DeserializeNode(node, "Left", typeof(SqlTableReference)),
					(SqlTableReference)this.DeserializeNode(node, "Right", typeof(SqlTableReference)),
					DeserializeBool(node, "Distinct"),
					(SqlCorrespondingOnSpecification)this.DeserializeNode(node, "Condition", typeof(SqlCorrespondingOnSpecification)))));

			// The CorrespondingColumns array must exist; an empty array yields a specification
			// with no columns.
			this.creators.Add("SqlCorrespondingOnSpecification", (node =>
			{
				List<SqlCorrespondingColumnSpecification> columns = new List<SqlCorrespondingColumnSpecification>();
				this.DeserializeList(node, "CorrespondingColumns", typeof(SqlCorrespondingColumnSpecification), ref columns);
				return SqlQueryFactory.CreateCorrespondingOnSpecification(columns);
			}));

			// A cross join has no condition: none is read from JSON and null is passed in its
			// place.
			this.creators.Add("SqlCrossJoinOperation", (node =>
				SqlQueryFactory.CreateCrossJoin(
					(SqlTableReference)this.DeserializeNode(node, "Left", typeof(SqlTableReference)),
					(SqlTableReference)this.DeserializeNode(node, "Right", typeof(SqlTableReference)),
					null)));

			// FirstColumnName and SecondColumnName are full column-name nodes, each needing its
			// own Metadata bundle, while ResultColumnName is a plain required string.
			this.creators.Add("SqlCorrespondingColumnSpecification", (node =>
				SqlQueryFactory.CreateCorrespondingColumnSpecification(
					(SqlColumnName)this.DeserializeNode(node, "FirstColumnName", typeof(SqlColumnName)),
					(SqlColumnName)this.DeserializeNode(node, "SecondColumnName", typeof(SqlColumnName)),
					DeserializeString(node, "ResultColumnName"))));

			// The NarrowedColumns list is built before the other children, so a missing list is
			// reported before a missing InputTable.
			this.creators.Add("SqlUnpivotExpression", (node =>
			{
				List<SqlColumnReference> columns = new List<SqlColumnReference>();
				this.DeserializeList(node, "NarrowedColumns", typeof(SqlColumnReference), ref columns);
				return SqlQueryFactory.CreateUnpivotExpression((SqlTableReference)this.DeserializeNode(node, "InputTable", typeof(SqlTableReference)),
					(SqlColumnName)this.DeserializeNode(node, "ValueColumn", typeof(SqlColumnName)),
					(SqlColumnName)this.DeserializeNode(node, "PivotColumn", typeof(SqlColumnName)),
					columns,
					DeserializeString(node, "Alias"));
			}));


			// Each OrderedColumns entry must be a SqlOrderBySpecification node, whose column is
			// named by a string rather than by an expression.
			this.creators.Add("SqlOrderByClause", (node =>
			{
				List<SqlOrderBySpecification> parts = new List<SqlOrderBySpecification>();
				this.DeserializeList(node, "OrderedColumns", typeof(SqlOrderBySpecification), ref parts);
				return SqlQueryFactory.CreateOrderByClause(parts);
			}));

			// Query must deserialize to a SqlQuery; the expected type is optional and is null when
			// absent.
			this.creators.Add("SqlSubquery", (node =>
				SqlQueryFactory.CreateSubquery(
					(SqlQuery)this.DeserializeNode(node, "Query", typeof(SqlQuery)),
					DeserializeExpectedType(node)
				)));

			// Both Subquery and Alias are required keys; Alias is read as a plain string.
			this.creators.Add("SqlSubqueryTableReference", (node =>
				SqlQueryFactory.CreateSubqueryTableReference(
					(SqlTableReference)this.DeserializeNode(node, "Subquery", typeof(SqlTableReference)),
					DeserializeString(node, "Alias"))));

			this.creators.Add("SqlSelectTableReference", (node =>
				SqlQueryFactory.CreateSelectTableReference(
					(SqlQuery)this.DeserializeNode(node, "Query", typeof(SqlQuery)))));

			// Data type markers carry no fields: the bundle is ignored and only its NodeType
			// matters.
			this.creators.Add("SqlBitType", (node => SqlQueryFactory.CreateBitType()));
			this.creators.Add("SqlVarcharType", (node => SqlQueryFactory.CreateVarcharType()));
			this.creators.Add("SqlIntegerType", (node => SqlQueryFactory.CreateIntegerType()));
			this.creators.Add("SqlLongType", (node => SqlQueryFactory.CreateLongType()));
			this.creators.Add("SqlFloatType", (node => SqlQueryFactory.CreateFloatType()));
			this.creators.Add("SqlDecimalType", (node => SqlQueryFactory.CreateDecimalType()));
			this.creators.Add("SqlDateTimeType", (node => SqlQueryFactory.CreateDateTimeType()));
			this.creators.Add("SqlDateType", (node => SqlQueryFactory.CreateDateType()));
			this.creators.Add("SqlTimeType", (node => SqlQueryFactory.CreateTimeType()));
			this.creators.Add("SqlTimeSpanType", (node => SqlQueryFactory.CreateTimeSpanType()));

			// OperatorName is passed on as read, with no check in this class; both operands are
			// required expressions.
			this.creators.Add("SqlBinaryExpression", (node =>
				SqlQueryFactory.CreateBinaryOperatorExpression(
					DeserializeString(node, "OperatorName"),
					(SqlExpression)this.DeserializeNode(node, "Left", typeof(SqlExpression)),
					(SqlExpression)this.DeserializeNode(node, "Right", typeof(SqlExpression)),
					DeserializeExpectedType(node))));

			this.creators.Add("SqlNumericType", (node => SqlQueryFactory.CreateNumericType()));
			this.creators.Add("SqlDoubleType", (node => SqlQueryFactory.CreateDoubleType()));
			this.creators.Add("SqlCharType", (node => SqlQueryFactory.CreateCharacterType()));

			// TableName is a nested SqlTableName node that holds the Name string; Alias is
			// required as a key.
			this.creators.Add("SqlTableNameReference", (node =>
				SqlQueryFactory.CreateTableNameReference(
					(SqlTableName)this.DeserializeNode(node, "TableName", typeof(SqlTableName)),
					DeserializeString(node, "Alias"))));

			this.creators.Add("SqlNotExpression", (node =>
				SqlQueryFactory.CreateNotExpression(
					(SqlExpression)this.DeserializeNode(node, "Expression", typeof(SqlExpression)),
					DeserializeExpectedType(node))));

			this.creators.Add("SqlUnaryMinusExpression", (node =>
					SqlQueryFactory.CreateUnaryMinusExpression(
						(SqlExpression)this.DeserializeNode(node, "Expression", typeof(SqlExpression)),
						DeserializeExpectedType(node))));

			// Right must be a SqlTruthValue node, whose own Value may be absent and then reads as
			// false.
			this.creators.Add("SqlIsExpression", (node =>
					SqlQueryFactory.CreateIsExpression(
						(SqlExpression)this.DeserializeNode(node, "Left", typeof(SqlExpression)),
						(SqlTruthValue)this.DeserializeNode(node, "Right", typeof(SqlTruthValue)),
						DeserializeExpectedType(node))));

			this.creators.Add("SqlIsNotExpression", (node =>
					SqlQueryFactory.CreateIsNotExpression(
						(SqlExpression)this.DeserializeNode(node, "Left", typeof(SqlExpression)),
						(SqlTruthValue)this.DeserializeNode(node, "Right", typeof(SqlTruthValue)),
						DeserializeExpectedType(node))));

			this.creators.Add("SqlIsNullExpression", (node =>
				SqlQueryFactory.CreateIsNullExpression(
					(SqlExpression)this.DeserializeNode(node, "Expression", typeof(SqlExpression)),
					DeserializeExpectedType(node))));

			this.creators.Add("SqlIsNotNullExpression", (node =>
				SqlQueryFactory.CreateIsNotNullExpression(
					(SqlExpression)this.DeserializeNode(node, "Expression", typeof(SqlExpression)),
					DeserializeExpectedType(node))));

			// DataType here is a nested node that must pass the SqlDataType check;
			// SqlSystemSpecificCastExpression instead takes the type as a raw string.
			this.creators.Add("SqlCastExpression", (node =>
				SqlQueryFactory.CreateCast(
					(SqlExpression)this.DeserializeNode(node, "Expression", typeof(SqlExpression)),
					(SqlDataType)this.DeserializeNode(node, "DataType", typeof(SqlDataType)),
					DeserializeExpectedType(node)
				)));

			// A simple CASE needs its Condition operand and an ElseClause; both use the required
			// form, so a CASE without an ElseClause key throws.
			this.creators.Add("SqlSimpleCaseExpression", (node =>
			{
				List<SqlWhenClause> parts = new List<SqlWhenClause>();
				this.DeserializeList(node, "WhenClauses", typeof(SqlWhenClause), ref parts);

				return SqlQueryFactory.CreateCaseExpression(
					(SqlExpression)this.DeserializeNode(node, "Condition", typeof(SqlExpression)),
					parts,
					(SqlExpression)this.DeserializeNode(node, "ElseClause", typeof(SqlExpression)),
					DeserializeExpectedType(node));
			}));

			// Same shape as the simple form but without an operand; each SqlWhenClause supplies
			// its own Condition.
			this.creators.Add("SqlSearchedCaseExpression", (node =>
			{
				List<SqlWhenClause> parts = new List<SqlWhenClause>();
				this.DeserializeList(node, "WhenClauses", typeof(SqlWhenClause), ref parts);

				return SqlQueryFactory.CreateCaseExpression(
					parts,
					(SqlExpression)this.DeserializeNode(node, "ElseClause", typeof(SqlExpression)),
					DeserializeExpectedType(node));
			}));

			this.creators.Add("SqlWhenClause", (node =>
				SqlQueryFactory.CreateWhenClause(
					(SqlExpression)this.DeserializeNode(node, "Condition", typeof(SqlExpression)),
					(SqlExpression)this.DeserializeNode(node, "Result", typeof(SqlExpression)))));

			// TableName, ColumnName and the Metadata bundle are all required, while ExpectedType
			// may be absent.
			this.creators.Add("SqlColumnName", (node =>
				SqlQueryFactory.CreateQualifiedColumnName(
					DeserializeString(node, "TableName"),
					DeserializeString(node, "ColumnName"),
					DeserializeExpectedType(node),
					DeserializeExternalColumnMetadata(node))));

			this.creators.Add("SqlColumnReference", (node =>
				SqlQueryFactory.CreateAliasColumnReference(
					(SqlExpression)this.DeserializeNode(node, "Expression", typeof(SqlExpression)),
					DeserializeString(node, "Alias"))));

			// Constant values share one shape: a required Value, an optional ExpectedType and an
			// optional ExpectedExternalType. String and literal values both read Value as text and
			// differ only in which factory method receives it.
			this.creators.Add("SqlStringValue", (node => SqlQueryFactory.CreateValue(
							DeserializeString(node, "Value"), DeserializeExpectedType(node), TryDeserializeExpectedExternalType(node))));

			this.creators.Add("SqlLiteralValue", (node => SqlQueryFactory.CreateLiteralValue(
							DeserializeString(node, "Value"), DeserializeExpectedType(node), TryDeserializeExpectedExternalType(node))));

			// Integer values are read as 64-bit longs through GetLong, so their range is that of
			// long.
			this.creators.Add("SqlIntegerValue", (node => SqlQueryFactory.CreateValue(
							DeserializeLong(node, "Value"), DeserializeExpectedType(node), TryDeserializeExpectedExternalType(node))));

			// The decimal text is parsed with invariant culture, so "12.5" means twelve and a half
			// whatever the machine's locale.
			this.creators.Add("SqlDecimalValue", (node => SqlQueryFactory.CreateValue(
							DeserializeBigDecimal(node, "Value"), DeserializeExpectedType(node), TryDeserializeExpectedExternalType(node))));

			// Value is epoch milliseconds, not text: 86400000 gives midnight UTC one day after the
			// epoch.
			this.creators.Add("SqlDateValue", (node => SqlQueryFactory.CreateDateValue(
				DeserializeCalendar(node, "Value"), DeserializeExpectedType(node), TryDeserializeExpectedExternalType(node))));

			// Times use the same epoch offset, so a Value of 5400000 gives 01:30 UTC on the epoch
			// day.
			this.creators.Add("SqlTimeValue", (node => SqlQueryFactory.CreateTimeValue(
				DeserializeCalendar(node, "Value"), DeserializeExpectedType(node), TryDeserializeExpectedExternalType(node))));

			// The key is registered so that this type fails with NotSupportedException, which
			// differs from the ArgumentException that Deserialize raises for unknown types.
			this.creators.Add("SqlTimeSpanValue", (node => { throw new NotSupportedException("Time Spans are not yet supported."); }));

			// Value is optional here: absent or empty reads as false, and "true" in any letter
			// case reads as true.
			this.creators.Add("SqlTruthValue", (node =>
				SqlQueryFactory.CreateTruthValue(
					TryDeserializeBool(node, "Value"),
					DeserializeExpectedType(node),
					TryDeserializeExpectedExternalType(node))));

			this.creators.Add("SqlDateTimeValue", (node => SqlQueryFactory.CreateDateTimeValue(
				DeserializeCalendar(node, "Value"), DeserializeExpectedType(node), TryDeserializeExpectedExternalType(node))));

			// Parsed with invariant culture; a bad number throws FormatException that names the
			// offending text.
			this.creators.Add("SqlFloatingPointValue", (node => SqlQueryFactory.CreateValue(
							DeserializeDouble(node, "Value"), DeserializeExpectedType(node), TryDeserializeExpectedExternalType(node))));

			// Only the expected type is read; there is no Value.
			this.creators.Add("SqlNull", (node => SqlQueryFactory.CreateNull(DeserializeExpectedType(node))));

			this.creators.Add(
							"SqlTableName", (node => SqlQueryFactory.CreateTableName(
							DeserializeString(node, "Name"))));

			// DataType is a raw string handed on as written, in contrast to the nested type node
			// of SqlCastExpression.
			this.creators.Add(
							"SqlSystemSpecificCastExpression", (node => SqlQueryFactory.CreateCast(
							(SqlExpression)this.DeserializeNode(node, "Expression", typeof(SqlExpression)), DeserializeString(node, "DataType"),
							DeserializeExpectedType(node))));

			// The Parameters array must exist even for a call with no arguments; an empty array
			// gives an empty argument list.
			this.creators.Add(
							"SqlFunctionCall", (node =>
							{
								List<SqlExpression> parts = new List<SqlExpression>();
								this.DeserializeList(node, "Parameters", typeof(SqlExpression), ref parts);

								return SqlQueryFactory.CreateFunctionCall(
									DeserializeString(node, "Name"), parts, DeserializeExpectedType(node));
							}));

			// Set function calls also need a required Distinct boolean string alongside the Name
			// and Parameters.
			this.creators.Add(
							"SqlSetFunctionCall", (node =>
							{
								List<SqlExpression> parts = new List<SqlExpression>();
								this.DeserializeList(node, "Parameters", typeof(SqlExpression), ref parts);

								return SqlQueryFactory.CreateMultipleArgumentSetFunctionCall(
									DeserializeString(node, "Name"), parts,
									DeserializeBool(node, "Distinct"), DeserializeExpectedType(node));
							}));

			this.creators.Add(
							"SqlCoalesceExpression", (node =>
							{
								List<SqlExpression> parts = new List<SqlExpression>();
								this.DeserializeList(node, "Parameters", typeof(SqlExpression), ref parts);

								return SqlQueryFactory.CreateCoalesceFunction(parts, DeserializeExpectedType(node));
							}));

			// All three operands are required expressions, built in the order Expression,
			// LowerBound, UpperBound.
			this.creators.Add("SqlBetweenExpression", (node => SqlQueryFactory.CreateBetweenExpression(
							(SqlExpression)this.DeserializeNode(node, "Expression", typeof(SqlExpression)),
							(SqlExpression)this.DeserializeNode(node, "LowerBound", typeof(SqlExpression)),
							(SqlExpression)this.DeserializeNode(node, "UpperBound", typeof(SqlExpression)),
							DeserializeExpectedType(node))));

			// Right holds a full SqlQuery here; Negated is a required boolean string.
			this.creators.Add("SqlInQueryExpression", (node => SqlQueryFactory.CreateInExpression(
							(SqlExpression)this.DeserializeNode(node, "Left", typeof(SqlExpression)),
							(SqlQuery)this.DeserializeNode(node, "Right", typeof(SqlQuery)),
							DeserializeBool(node, "Negated"),
							DeserializeExpectedType(node))));

			// The element list is read from the key Right, the same key the value-list IN form
			// uses.
			this.creators.Add("SqlRowValueExpression", (node =>
			{
				List<SqlExpression> parts = new List<SqlExpression>();
				this.DeserializeList(node, "Right", typeof(SqlExpression), ref parts);

				return SqlQueryFactory.CreateRowValueExpression(parts);
			}));

			// Right here is an array of expressions, unlike the query-valued Right of
			// SqlInQueryExpression; the list is read before Left.
			this.creators.Add("SqlInValuesExpression", (node =>
			{
				List<SqlExpression> parts = new List<SqlExpression>();
				this.DeserializeList(node, "Right", typeof(SqlExpression), ref parts);

				return SqlQueryFactory.CreateInExpression(
					(SqlExpression)this.DeserializeNode(node, "Left", typeof(SqlExpression)), parts,
					DeserializeBool(node, "Negated"),
					DeserializeExpectedType(node));
			}));

			// Column is a plain string, and SortOrder must be Ascending or Descending in any
			// letter case.
			this.creators.Add("SqlOrderBySpecification", (node => SqlQueryFactory.CreateOrderBySpecification(
							DeserializeString(node, "Column"), DeserializeSortOrdering(node, "SortOrder"))));

			// Columns must exist; each entry must be a SqlColumnReference node.
			this.creators.Add("SqlGroupByClause", (node =>
			{
				List<SqlColumnReference> columns = new List<SqlColumnReference>();
				this.DeserializeList(node, "Columns", typeof(SqlColumnReference), ref columns);
				return SqlQueryFactory.CreateGroupByClause(columns);
			}));

			this.creators.Add("SqlSelectClause", (node =>
			{
				List<SqlColumnReference> columns = new List<SqlColumnReference>();
				this.DeserializeList(node, "Columns", typeof(SqlColumnReference), ref columns);

				// Distinct is required and must parse as a boolean; Top is optional, so "10" gives
				// 10 and an absent key gives null.
				bool distinct = DeserializeBool(node, "Distinct");
				int? top = TryDeserializeInteger(node, "Top");

				return SqlQueryFactory.CreateSelectClause(columns, distinct, top);
			}));

			this.creators.Add("SqlParameterCollection", (node =>
			{
				// The Parameters bundle is optional: when GetBundle returns null, the result is an
				// empty collection. Each key of the bundle is a parameter name, and its value
				// bundle is read by DeserializeSqlParameterValue.
				JsonBundle parameters = node.GetBundle("Parameters");

				Dictionary<string, SqlParameterValue> collection = new Dictionary<string, SqlParameterValue>();
				if (parameters != null)
				{
					foreach (string parameterName in parameters.GetKeys())
					{
						SqlParameterValue parameter = this.DeserializeSqlParameterValue(parameters.GetBundle(parameterName));
						// Add is used rather than the indexer, so a name met twice throws
						// ArgumentException instead of overwriting.
						collection.Add(parameterName, parameter);
					}
				}

				return new SqlParameterCollection(collection);
			}));
		}

		/// <summary>
		/// Deserializes a JSON structure into a SQL tree node.
		/// </summary>
		/// <param name="rootNode">The JSON bundle describing the node.</param>
		/// <returns>The deserialized node.</returns>
		public SqlTreeNode Deserialize(JsonBundle rootNode)
		{
			// NodeType is the discriminator for every node; a missing or empty value throws before
			// any lookup.
			string nodeType = rootNode.GetString("NodeType", null);

			if (string.IsNullOrEmpty(nodeType))
			{
				throw new ArgumentException("Could not find node type.");
			}

			if (!this.creators.ContainsKey(nodeType))
			{
				throw new ArgumentException("Could not find creator for node type: " + nodeType);
			}

			// Creators call back into DeserializeNode and so into this method, so recursion depth
			// follows the nesting depth of the JSON tree.
			return this.creators[nodeType].Invoke(rootNode);
		}

		/// <summary>
		/// Presence check used before required reads: a name counts as missing when GetObject
		/// returns null for it, and the error names the key.
		/// </summary>
		private static void AssertExists(JsonBundle bundle, string name)
		{
			object node = bundle.GetObject(name);
			if (node == null)
			{
				throw new ArgumentException("Could not find node: " + name);
			}
		}

		/// <summary>
		/// Metadata is required for every column name. Its Name is passed in both the first and
		/// fourth constructor positions, with null in the second and third. ValueType may be absent
		/// and is then null.
		/// </summary>
		private static DataColumnSchema DeserializeExternalColumnMetadata(JsonBundle root)
		{
			JsonBundle child = root.GetBundle("Metadata");
			if (child == null)
			{
				throw new ArgumentException("Could not find external column metadata node.");
			}

			Dictionary<string, string> attributes = DeserializeDictionary(child, "Attributes");
			Dictionary<string, string> userdefinedAttributes = DeserializeDictionary(child, "UserDefinedAttributes");
			DataValueType valueType = DeserializeValueType(child, "ValueType");

			string name = DeserializeString(child, "Name");
			return new DataColumnSchema(name, null, null, name, valueType, attributes, userdefinedAttributes);
		}

		/// <summary>
		/// Reads an array of Key/Value objects into a dictionary; a missing array gives an empty
		/// dictionary rather than an error.
		/// </summary>
		private static Dictionary<string, string> DeserializeDictionary(JsonBundle node, string path)
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
			IEnumerable<JsonBundle> bundles = node.GetBundles(path);

			if (bundles != null)
			{
				foreach (JsonBundle bundle in bundles)
				{
					string key = bundle.GetString("Key", null);
					string value = bundle.GetString("Value", null);
					// Entries are read with a capitalised "Key" and "Value", as written. A null
					// key makes Dictionary.Add throw ArgumentNullException, and a repeated key
					// throws ArgumentException, so duplicates are rejected rather than
					// overwritten.
					result.Add(key, value);
				}
			}

			return result;
		}

		/// <summary>
		/// AssertExists runs first, so an absent key throws instead of reading as the 0 fallback.
		/// </summary>
		private static long DeserializeLong(JsonBundle bundle, string name)
		{
			AssertExists(bundle, name);
			return bundle.GetLong(name, 0);
		}

		/// <summary>
		/// Booleans travel as strings: bool.Parse accepts "true" or "false" in any case and throws
		/// FormatException on anything else, such as "1".
		/// </summary>
		private static bool DeserializeBool(JsonBundle bundle, string name)
		{
			AssertExists(bundle, name);
			return bool.Parse(bundle.GetString(name, null));
		}

		/// <summary>
		/// Required string: absence throws; otherwise the value is returned as GetString gives it.
		/// </summary>
		private static string DeserializeString(JsonBundle bundle, string name)
		{
			AssertExists(bundle, name);
			return bundle.GetString(name, null);
		}

		private static DataValueType DeserializeExpectedType(JsonBundle root) => DeserializeValueType(root, "ExpectedType");

		private static DataValueType DeserializeValueType(JsonBundle root, string nodeName)
		{
			// May be null for things like IS NULL expressions
			string expectedTypeString = root.GetString(nodeName, null);

			if (string.IsNullOrEmpty(expectedTypeString))
			{
				return null;
			}

			// Matching is exact and case-sensitive: "Int" maps to DataValueType.Int, while "int"
			// or an unknown name throws ArgumentException.
			switch (expectedTypeString)
			{
				case "Bool":
					return DataValueType.Bool;
				case "Int":
					return DataValueType.Int;
				case "Long":
					return DataValueType.Long;
				case "Float":
					return DataValueType.Float;
				case "Double":
					return DataValueType.Double;
				case "DateTime":
					return DataValueType.DateTime;
				case "Date":
					return DataValueType.Date;
				case "Time":
					return DataValueType.Time;
				case "TimeSpan":
					return DataValueType.TimeSpan;
				case "String":
					return DataValueType.String;
				case "Binary":
					return DataValueType.Binary;
				case "Decimal":
					return DataValueType.Decimal;
				default:
					throw new ArgumentException("Unexpected value type: " + expectedTypeString);
			}
		}

		/// <summary>
		/// Invariant culture keeps the decimal separator as '.', so "1234.56" parses the same on
		/// every machine, and decimal keeps exact base-10 digits.
		/// </summary>
		private static decimal DeserializeBigDecimal(JsonBundle bundle, string name)
		{
			AssertExists(bundle, name);
			return decimal.Parse(bundle.GetString(name, null), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Optional counterpart of DeserializeBool: a missing or empty string returns false without
		/// parsing, while any other text still goes through bool.Parse and can throw.
		/// </summary>
		private static bool TryDeserializeBool(JsonBundle bundle, string name)
		{
			return !string.IsNullOrEmpty(bundle.GetString(name, null)) && bool.Parse(bundle.GetString(name, null));
		}

		/// <summary>
		/// Only FormatException is wrapped to add the text; the ArgumentException from AssertExists
		/// passes through unchanged.
		/// </summary>
		private static double DeserializeDouble(JsonBundle bundle, string name)
		{
			try
			{
				AssertExists(bundle, name);
				return double.Parse(bundle.GetString(name, null), CultureInfo.InvariantCulture);
			}
			catch (FormatException e)
			{
				throw new FormatException("Offending string: " + bundle.GetString(name, null), e);
			}
		}

		/// <summary>
		/// This reader checks emptiness itself, so an empty string is rejected as well as a missing
		/// key; abbreviations such as "ASC" throw.
		/// </summary>
		private static SqlOrderBySpecification.SortOrdering DeserializeSortOrdering(JsonBundle root, string name)
		{
			string sortOrderString = root.GetString(name, null);

			if (string.IsNullOrEmpty(sortOrderString))
			{
				throw new ArgumentException("No or empty sort order");
			}

			if ("Ascending".Equals(sortOrderString, StringComparison.OrdinalIgnoreCase))
			{
				return SqlOrderBySpecification.SortOrdering.Ascending;
			}

			if ("Descending".Equals(sortOrderString, StringComparison.OrdinalIgnoreCase))
			{
				return SqlOrderBySpecification.SortOrdering.Descending;
			}

			throw new ArgumentException("Unexpected sort ordering: " + sortOrderString);
		}

		/// <summary>
		/// Returns null only when the key is absent; a present value must parse as an int with
		/// invariant culture, so "5" gives 5 and "5.0" throws FormatException.
		/// </summary>
		private static int? TryDeserializeInteger(JsonBundle bundle, string name)
		{
			object node = bundle.GetObject(name);

			if (node == null)
			{
				return null;
			}

			return int.Parse(bundle.GetString(name, null), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// ExpectedExternalType is an optional nested bundle. When it is present, TypeName is read
		/// without a presence check, and Precision and Scale are each optional integers.
		/// </summary>
		private static ExternalTypeInfo TryDeserializeExpectedExternalType(JsonBundle bundle)
		{
			JsonBundle child = bundle.GetBundle("ExpectedExternalType");

			if (child == null)
			{
				return null;
			}

			string typeName = child.GetString("TypeName", null);

			int? precision = TryDeserializeInteger(child, "Precision");
			int? scale = TryDeserializeInteger(child, "Scale");

			return new ExternalTypeInfo(typeName, precision, scale);
		}

		/// <summary>
		/// A parameter's values arrive as a List of constant nodes, each of which must pass the
		/// SqlConstantValue check and contributes its BoxedValue. Select is deferred, so BoxedValue
		/// is read when the resulting sequence is enumerated, not here.
		/// </summary>
		private SqlParameterValue DeserializeSqlParameterValue(JsonBundle bundle)
		{
			DataValueType valueType = DeserializeValueType(bundle, "ValueType");
			ExternalTypeInfo externalType = TryDeserializeExpectedExternalType(bundle);

			List<SqlConstantValue> collection = new List<SqlConstantValue>();
			this.DeserializeList(bundle, "List", typeof(SqlConstantValue), ref collection);

			return new SqlParameterValue(valueType, externalType, collection.Select(s => s.BoxedValue));
		}

		/// <summary>
		/// Appends to the caller's list; the ref parameter is never reassigned. A missing array
		/// throws, and an empty one adds nothing. AddRange enumerates the Select at once, so a bad
		/// element throws during this call. Each element passes the check against type before the
		/// cast to T, which throws InvalidCastException if the node is not also a T.
		/// </summary>
		private void DeserializeList<T>(JsonBundle root, string name, Type type, ref List<T> list) where T : SqlTreeNode
		{
			IEnumerable<JsonBundle> bundles = root.GetBundles(name);

			if (bundles == null)
			{
				throw new ArgumentException("Could not find " + name);
			}

			list.AddRange(bundles.Select(bundle => (T)this.DeserializeNode(bundle, type)));
		}

		/// <summary>
		/// Required child: a missing bundle throws and names the key; otherwise the child is built
		/// and type-checked.
		/// </summary>
		private SqlTreeNode DeserializeNode(JsonBundle root, string name, Type classType)
		{
			JsonBundle child = root.GetBundle(name);

			if (child == null)
			{
				throw new ArgumentException("Could not find bundle: " + name);
			}
			return this.DeserializeNode(child, classType);
		}

		/// <summary>
		/// IsInstanceOfType accepts classType itself or any subtype of it; a mismatch throws and
		/// names both the actual and the expected type.
		/// </summary>
		private SqlTreeNode DeserializeNode(JsonBundle rootNode, Type classType)
		{
			SqlTreeNode node = this.Deserialize(rootNode);

			if (!classType.IsInstanceOfType(node))
			{
				throw new ArgumentException("Unexpected class type : " + node.GetType().Name + " expected " + classType.Name);
			}

			return node;
		}

		/// <summary>
		/// AssertExists guards the read, so a missing timestamp throws instead of becoming the
		/// epoch itself. Negative values move before the epoch: -1000 gives one second before it.
		/// </summary>
		private DateTime DeserializeCalendar(JsonBundle bundle, string name)
		{
			AssertExists(bundle, name);
			long value = bundle.GetLong(name, 0);

			return this.unixEpoch.AddMilliseconds(value);
		}

		/// <summary>
		/// Optional child: a missing bundle returns null, but a present one must still deserialize
		/// and pass the type check, so a malformed optional clause throws rather than being
		/// skipped.
		/// </summary>
		private SqlTreeNode TryDeserializeNode(JsonBundle root, string name, Type type)
		{
			JsonBundle node = root.GetBundle(name);

			if (node == null)
			{
				return null;
			}

			return this.DeserializeNode(node, type);
		}
	}
}
