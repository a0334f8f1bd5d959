/*
 * Types a subquery used as a scalar or row source. Its select-list expressions are kept in order,
 * and the named ones are also indexed by name so that LookupColumnType can resolve references to
 * them. TrySolve types the subquery by its first select-list entry. CompareTo orders query nodes
 * by their named columns and then by their WHERE, GROUP BY and HAVING nodes.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query.Visitors.Typing
{
	[DoNotUseOutsideAssembly]
	internal class SelectQueryNode : TableNode
	{
		internal override string TableName
		{
			get { return null; }
		}

		internal TypeExpressionNode WhereClauseNode { get; set; }
		internal SelectQueryNode GroupByClauseNode { get; set; }
		internal TypeExpressionNode HavingClauseNode { get; set; }

		private readonly List<TypeExpressionNode> selectList = new List<TypeExpressionNode>();

		/// <summary>
		/// Keyed by column name in sorted order. A repeated name replaces the earlier entry, while
		/// selectList still keeps both expressions.
		/// </summary>
		private readonly SortedDictionary<string, TypeExpressionNode> columns = new SortedDictionary<string, TypeExpressionNode>();

		/// <summary>
		/// Every expression is appended to the select list. Only non-blank names become addressable
		/// columns.
		/// </summary>
		internal void Add(string columnName, TypeExpressionNode type)
		{
			selectList.Add(type);

			if (!string.IsNullOrWhiteSpace(columnName))
			{
				columns[columnName] = type;
			}
		}

		/// <summary>
		/// Without a suggestion, unsolved select items are solved with no hint. Items that fail
		/// stay untyped, and the first item's type, possibly null, is returned. With a suggestion,
		/// the first item's type is converted to it. An empty select list makes First() throw
		/// InvalidOperationException.
		/// </summary>
		internal override bool TrySolve(ExternalTypeInfo suggestedType, ExternalTypeArbiter typeArbiter, out ExternalTypeInfo resultType, out string explicitCastDataType)
		{
			if (suggestedType == null)
			{
				foreach (TypeExpressionNode typeNode in this.selectList)
				{
					if (typeNode.ResultType == null)
					{
						ExternalTypeInfo solvedResultType;
						string solvedExplicitCastDataType;
						if (typeNode.TrySolve(null, typeArbiter, out solvedResultType, out solvedExplicitCastDataType))
						{
							typeNode.ResultType = solvedResultType;
							typeNode.ExplicitCastDataType = solvedExplicitCastDataType;
						}
					}
				}
				// "First" here means the first expression in the select list, named or not.
				resultType = selectList.First().ResultType;
				explicitCastDataType = null;
				return true;
			}

			if (typeArbiter.TryConvert(selectList.First().ResultType, suggestedType, out resultType, out explicitCastDataType))
			{
				ResultType = resultType;
				ExplicitCastDataType = explicitCastDataType;
				return true;
			}

			resultType = ResultType = null;
			explicitCastDataType = ExplicitCastDataType = null;
			return false;
		}

		internal override TypeExpressionNode LookupColumnType(string columnName)
		{
			TypeExpressionNode node;
			return columns.TryGetValue(columnName, out node) ? node : null;
		}

		internal override int CompareTo(TypeExpressionNode right)
		{
			int comparison = LexicalCompareTypeWith(right);
			if (comparison == 0)
			{
                return CompareTo((SelectQueryNode)right);
            }
			return comparison;
		}

		/// <summary>
		/// Compares column counts, then name/value pairs in sorted key order using ordinal name
		/// comparison. It then compares the WHERE, GROUP BY and HAVING nodes in turn, where a
		/// missing clause sorts before a present one. Unnamed select items take no part.
		/// </summary>
		private int CompareTo(SelectQueryNode right)
		{
			int comparison = columns.Count - right.columns.Count;
			if (comparison != 0)
				return comparison;

			var leftEnumerator = columns.GetEnumerator();
			var rightEnumerator = right.columns.GetEnumerator();
			while (leftEnumerator.MoveNext() && rightEnumerator.MoveNext())
			{
				comparison = string.CompareOrdinal(leftEnumerator.Current.Key, rightEnumerator.Current.Key);
				if (comparison != 0)
					return comparison;

				comparison = leftEnumerator.Current.Value.CompareTo(rightEnumerator.Current.Value);
				if (comparison != 0)
					return comparison;
			}

			if (WhereClauseNode == null)
			{
				if (right.WhereClauseNode != null)
				{
					return -1;
				}
			}
			else
			{
				if (right.WhereClauseNode == null)
				{
					return 1;
				}

				comparison = WhereClauseNode.CompareTo(right.WhereClauseNode);
				if (comparison != 0)
					return comparison;
			}

			if (GroupByClauseNode == null)
			{
				if (right.GroupByClauseNode != null)
				{
					return -1;
				}
			}
			else
			{
				if (right.GroupByClauseNode == null)
				{
					return 1;
				}

				comparison = GroupByClauseNode.CompareTo(right.GroupByClauseNode);
				if (comparison != 0)
					return comparison;
			}

			if (HavingClauseNode == null)
			{
				if (right.HavingClauseNode != null)
				{
					return -1;
				}
			}
			else
			{
				if (right.HavingClauseNode == null)
				{
					return 1;
				}

				comparison = HavingClauseNode.CompareTo(right.HavingClauseNode);
				if (comparison != 0)
					return comparison;
			}

			return 0;
		}
	}
}
