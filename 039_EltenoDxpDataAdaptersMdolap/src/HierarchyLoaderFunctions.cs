/*
 * Helpers for building hierarchy trees and import-size estimates, where every schema lookup reads
 * only the first table of the data schema. Nodes are found breadth-first by value and created
 * under a given root when absent. Requested columns are split into measures, non-measures and
 * hierarchies by the schema's entity-type attribute and hierarchy keys. A select query is built
 * over chosen columns with all filters joined by AND. Row, column, hierarchy and cell counts are
 * rendered as localized exact, upper or lower estimates, with -1 shown as not available.
 */
using System.Collections.Generic;
using System.Linq;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.Mdolap
{
	internal static class HierarchyLoaderFunctions
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(HierarchyLoaderFunctions));

		/// <summary>
		/// Returns the node to hang children on. When nothing matches, the new node is appended
		/// directly under startRootNode, not under any deeper node, and returned.
		/// </summary>
		public static MutableHierarchyNode FindOrCreateNode(MutableHierarchyNode startRootNode, string nodeName, string nodeValue, CubeViewHierarchyLoader.Icon icon, string nodeType)
		{
			// A blank or whitespace value yields startRootNode itself and never creates a node;
			// nodeValue must be non-null because it is trimmed before the check.
			MutableHierarchyNode node = string.IsNullOrEmpty(nodeValue.Trim()) ? startRootNode : FindBreadthFirst(startRootNode, nodeValue);

			if (node == null)
			{
				node = new MutableHierarchyNode { Value = nodeValue, Text = nodeName, IsSelectable = true, IsFilterable = false, IconId = icon, NodeType = nodeType };
				startRootNode.Children.Add(node);
			}

			return node;
		}

		/// <summary>
		/// Searches the subtree rooted at node level by level, so the shallowest match wins and,
		/// within a level, the earliest in Children order. Comparison is ordinal and
		/// case-sensitive. Nodes with a null Value are skipped but their children are still
		/// searched. Returns null when no node matches.
		/// </summary>
		public static MutableHierarchyNode FindBreadthFirst(MutableHierarchyNode node, string value)
		{
			Queue<MutableHierarchyNode> q = new Queue<MutableHierarchyNode>();
			q.Enqueue(node);

			while (q.Count > 0)
			{
				MutableHierarchyNode loopNode = q.Dequeue();
				if (loopNode.Value != null && loopNode.Value.Equals(value))
				{
					return loopNode;
				}

				foreach (MutableHierarchyNode n in loopNode.Children)
				{
					q.Enqueue(n);
				}
			}

			return null;
		}

		/// <summary>
		/// Keeps the requested columns that the first table marks as measures; columns absent from
		/// the schema are dropped.
		/// </summary>
		public static ICollection<string> SelectMeasures(AdapterDataSchema schema, ICollection<string> columns)
		{
			return GetColumnsByType(schema, columns, true);
		}

		/// <summary>
		/// Keeps, in input order, the requested columns that are keys of the first table's
		/// Hierarchies map.
		/// </summary>
		public static ICollection<string> SelectHierarchies(AdapterDataSchema schema, ICollection<string> columns)
		{
			DataTableSchema tableSchema = schema.DataSchema.Tables[0];

			return columns.Where(tableSchema.Hierarchies.ContainsKey).ToList();
		}

		public static ICollection<string> SelectColumnsExceptMeasures(AdapterDataSchema schema, ICollection<string> columns)
		{
			ICollection<string> ret = GetColumnsByType(schema, columns, false);

			if (Logger.IsDebugEnabled)
			{
				// Columns unknown to the schema are kept, so the difference counts only known
				// measures: 10 requested and 7 returned logs 3 measures.
				Logger.DebugFormat("Received {0} columns for estimation, including {1} measures", columns.Count, columns.Count - ret.Count);
			}

			return ret;
		}

		/// <summary>
		/// Selects the requested columns from the first table, qualified by the table name; names
		/// unknown to the schema are silently skipped. A WHERE clause is added only when at least
		/// one filter expression exists, and parameters only when the dictionary is non-null.
		/// </summary>
		public static SqlQuery CreateCountQuery(AdapterDataSchema schema, IEnumerable<string> selectedColumns,
			IDictionary<string, SqlExpression> filters, IDictionary<string, SqlParameterValue> parameters)
		{
			List<SqlColumnReference> selectColumns = new List<SqlColumnReference>();
			DataTableSchema tableSchema = schema.DataSchema.Tables[0];

			foreach (string column in selectedColumns)
			{
				if (tableSchema.Columns.TryGet(column, out DataColumnSchema columnSchema))
				{
					selectColumns.Add(SqlQueryFactory.CreateColumnReference(
						SqlQueryFactory.CreateQualifiedColumnName(tableSchema.Name, columnSchema.Name, columnSchema.ValueType)));
				}
			}

			SqlSelectClause select = SqlQueryFactory.CreateSelectClause(selectColumns);
			SqlFromClause from = SqlQueryFactory.CreateFromClause(SqlQueryFactory.CreateTableNameReference(SqlQueryFactory.CreateTableName(tableSchema.Name), tableSchema.Name));
			SqlWhereClause where = null;
			SqlExpression expression = ConcatFilters(filters);
			if (expression != null)
			{
				where = SqlQueryFactory.CreateWhereClause(expression);
			}

			SqlParameterCollection ps = parameters != null
				? SqlQueryFactory.CreateParameterCollection(parameters)
				: null;

			return SqlQueryFactory.CreateQuery(select, from, where, null, null, null, ps);
		}

		/// <summary>
		/// Returns the text between the first '[' and the last ']': "[Amount]" gives start 1, end 7
		/// and "Amount". With no ']' found, everything after the first '[' is returned.
		/// </summary>
		public static string StripDisplayName(string s)
		{
			int start = s.IndexOfOrdinal('[');
			start++; // skip the [
			int end = s.LastIndexOf(']');
			if (end <= 0)
			{
				return s.Substring(start);
			}

			return s.Substring(start, end - start);
		}

		/// <summary>
		/// Adds columns, then hierarchies only when there are any, then rows; columns and
		/// hierarchies are always formatted as exact counts while rows follow isExact.
		/// </summary>
		public static IList<LocalizedKeyValuePair> CreateImportSizeTable(long rows, int columns, int hierarchies, bool isExact)
		{
			IList<LocalizedKeyValuePair> ret = new List<LocalizedKeyValuePair>();
			ret.Add(new LocalizedKeyValuePair(Mdolap.Properties.Resources.ImportSize_ColumnsHeader, GetEstimatedValue(columns, true)));
			if (hierarchies > 0)
			{
				ret.Add(new LocalizedKeyValuePair(Mdolap.Properties.Resources.ImportSize_HierarchiesHeader, GetEstimatedValue(hierarchies, true))); //Exact as we never consider the underlying measures as hierarchies
			}

			ret.Add(new LocalizedKeyValuePair(Mdolap.Properties.Resources.ImportSize_RowsHeader, GetEstimatedValue(rows, isExact)));

			return ret;
		}

		/// <summary>
		/// Same table with the cell count appended last, formatted by the same isExact flag as
		/// rows.
		/// </summary>
		public static IList<LocalizedKeyValuePair> CreateImportSizeTable(long rows, int columns, int hierarchies, long cells, bool isExact)
		{
			IList<LocalizedKeyValuePair> ret = CreateImportSizeTable(rows, columns, hierarchies, isExact);
			ret.Add(new LocalizedKeyValuePair(Mdolap.Properties.Resources.ImportSize_CellsHeader, GetEstimatedValue(cells, isExact)));

			return ret;
		}

		public static string GetImportSizeDetailedMessage(bool excludedMeasures)
		{
			if (!excludedMeasures)
			{
				return string.Empty;
			}

			return Mdolap.Properties.Resources.ImportSize_ExcludedMeasures;
		}

		/// <summary>
		/// -1 is the not-available marker; any other value, including 0, goes into the
		/// lower-estimate template.
		/// </summary>
		public static string GetLowerEstimation(long value)
		{
			if (value == -1)
			{
				return Mdolap.Properties.Resources.ImportSize_NA;
			}

			return string.Format(System.Globalization.CultureInfo.CurrentCulture, Mdolap.Properties.Resources.ImportSize_LowerEstimate, value);
		}

		/// <summary>
		/// Compares the column's entity-type attribute with "Measure" against getMeasures: with
		/// getMeasures false, a "Measure" column gives true == false and is dropped. Columns
		/// missing from the schema land only in the non-measure group.
		/// </summary>
		private static ICollection<string> GetColumnsByType(AdapterDataSchema schema, ICollection<string> columns, bool getMeasures)
		{
			List<string> ret = new List<string>();
			DataColumnSchemaCollection schemaColumns = schema.DataSchema.Tables[0].Columns;
			foreach (string column in columns)
			{
				if (schemaColumns.TryGet(column, out DataColumnSchema columnSchema))
				{
					string type = columnSchema.Attributes[CubeViewHierarchyLoader.EntityType];
					if ("Measure".Equals(type) == getMeasures)
					{
						ret.Add(column);
					}
				}//else it is a new column that should be added to the final count
				else if (!getMeasures)
				{
					ret.Add(column);
				}
			}

			return ret;
		}

		/// <summary>
		/// -1 yields the not-available text. Zero is always formatted as exact: 500 with isExact
		/// false uses the upper-estimate template, 0 with isExact false the exact one.
		/// </summary>
		private static string GetEstimatedValue(long value, bool isExact)
		{
			if (value == -1)
			{
				return Mdolap.Properties.Resources.ImportSize_NA;
			}

			string messageTemplate = isExact || value == 0 ? Mdolap.Properties.Resources.ImportSize_ExactEstimate : Mdolap.Properties.Resources.ImportSize_UpperEstimate;

			return string.Format(System.Globalization.CultureInfo.CurrentCulture, messageTemplate, value);
		}

		/// <summary>
		/// Folds the filter expressions left to right into nested ANDs, ignoring the keys: a, b, c
		/// become And(And(a, b), c). Null or empty filters return null, so no WHERE clause is
		/// built.
		/// </summary>
		private static SqlExpression ConcatFilters(IDictionary<string, SqlExpression> filters)
		{
			if (filters == null)
			{
				return null;
			}

			SqlExpression ret = null;
			foreach (SqlExpression exp in filters.Values)
			{
				ret = ret == null ? exp : SqlQueryFactory.CreateAndExpression(ret, exp, DataValueType.Bool);
			}

			return ret;
		}
	}
}
