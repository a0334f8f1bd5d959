/*
 * Scores a column by how many of its distinct values appear in a fixed list of strings read from
 * XML. Integer values are compared by their invariant text, and the scan gives up after a bounded
 * number of misses.
 */
namespace Elteno.Dxp.Application.Visuals.MapComponents.ColumnClassification
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Collections;
	using System.Linq;
	using System.Xml;
	using Elteno.Dxp.Data.Columns;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// <see cref="ColumnClassificationRuleNode"/> that matches the values of a column.
	/// </summary>
	[DoNotUseOutsideAssembly]
    internal class ColumnClassificationRuleValuesNode : ColumnClassificationRuleNode
	{
		private readonly PageableList<string> values;

		/// <summary>
		/// Cap on misses before the scan stops; it is static, so all instances share it.
		/// </summary>
		private static int numberOfMismatchesToAbortValueMatch = 100;

		/// <summary>
		/// Constructs a <see cref="ColumnClassificationRuleValuesNode"/>
		/// </summary>
		internal ColumnClassificationRuleValuesNode(IEnumerable<string> values)
		{
			this.values = new PageableList<string>(new PageableListSettings(), values).AsReadOnly();
			this.values.Sort(StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The values.
		/// </summary>
		public IEnumerable<string> Values
		{
			get
			{
				return this.values;
			}
		}
		internal static ColumnClassificationRuleNode FromXml(XmlNode nodeNode)
		{
			Robustness.ValidateArgumentNotNull("nodeNode", nodeNode);

			// Every child node of the element contributes its InnerText as one value.
			return new ColumnClassificationRuleValuesNode(nodeNode.ChildNodes.Cast<XmlNode>().Select(node => node.InnerText));
		}

		internal override bool CanBeAppliedTo(DataColumn column, out double match)
		{
			// The score is the count of matching distinct values, so the node applies when at
			// least one of them matches.
			match = MatchValues(column);
			return match > 0;
		}

		internal override double MatchValues(DataColumn column)
		{
			bool isString = column.Properties.DataType == DataType.String;
			bool isInt = column.Properties.DataType == DataType.Integer;
			bool isCubeMeasure = column.Values.IsCubeMeasure;

			// Only string and integer columns that are not cube measures are scored; calculated,
			// result and hierarchy columns and continuously streaming tables also score 0.
			if ((!isString && !isInt) || isCubeMeasure)
			{
				return 0;
			}

			DataColumnType columnType = column.Properties.ColumnType;
			if (columnType == DataColumnType.Calculated ||
				columnType == DataColumnType.Result ||
				columnType == DataColumnType.Hierarchy)
			{
				return 0;
			}
			DataTable dataTable = ((DocumentNode)column).Context.GetAncestor<DataTable>();
			if (dataTable.IsContinuousStreaming)
			{
				return 0;
			}

			int matches = 0;
			int mismatches = 0;
			int numberOfDistinctValuesInRule = this.values.Count;
			// The limit is the smaller of the cap and the rule's value count: 20 values give 20,
			// so the scan stops at the 21st miss; 500 values give 100.
			int earlyAbortLimit = Math.Min(numberOfMismatchesToAbortValueMatch, numberOfDistinctValuesInRule);

			if (dataTable.IsExternal)
			{
				// External tables are read from a snapshot of distinct keys, using each pair's
				// value as the column value.
				foreach (KeyValuePair<object, object> kvp in column.Values.DistinctKeysSnapshot.GetKeyValuePairs(null))
				{
					string text;
					if (isString)
					{
						text = kvp.Value as string;
					}
					else
					{
						// Integers become invariant text, so 1234 becomes "1234" and is compared
						// with the rule's strings.
						int i = (int)kvp.Value;
						text = i.ToString(NumberFormatInfo.InvariantInfo);
					}

					if (text != null && this.values.Contains(text))
					{
						matches++;
					}
					else
					{
						mismatches++;
					}

					if (mismatches > earlyAbortLimit)
					{
						// Stopping early keeps the matches already counted instead of dropping the
						// score to 0.
						return matches;
					}
				}
				return matches;
			}

			CxxDataColumn implColumn = DataColumn.GetImplementationColumn(column);
			if (implColumn == null)
			{
				return 0;
			}

			// Columns with too many distinct values are rejected before scanning: with 20 rule
			// values and a limit of 20, the column needs fewer than 40 distinct values.
			if (!implColumn.DistinctValues.HasCountLessThan(numberOfDistinctValuesInRule + earlyAbortLimit))
			{
				return 0;
			}

			foreach (var distinctValue in implColumn.DistinctValues)
			{
				string text;
				if (isString)
				{
					text = distinctValue as string;
				}
				else
				{
				    int i = (int)distinctValue;
					text = i.ToString(NumberFormatInfo.InvariantInfo);
				}

				if (text != null && this.values.Contains(text))
				{
					matches++;
				}
				else
				{
					mismatches++;
				}

				if (mismatches > earlyAbortLimit)
				{
					return matches;
				}
			}
			return matches;
		}
	}
}
