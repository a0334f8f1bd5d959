/*
 * Scores a column against a list of child rule nodes with AND logic. The column passes only if
 * every child passes, and its match is the product of the child matches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.MapComponents.ColumnClassification
{
	/// <summary>
	/// <para>Do not use.</para>
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ColumnClassificationRuleAndNode : ColumnClassificationRuleNode
	{
		private readonly List<ColumnClassificationRuleNode> nodes;

		internal ColumnClassificationRuleAndNode(IEnumerable<ColumnClassificationRuleNode> nodes)
		{
			this.nodes = new List<ColumnClassificationRuleNode>(nodes);
		}

		/// <summary>
		/// <para>Do not use.</para>
		/// </summary>
		public IEnumerable<ColumnClassificationRuleNode> Nodes
		{
			get { return nodes; }
		}

		/// <summary>
		/// <para>Do not use.</para>
		/// </summary>
		internal static ColumnClassificationRuleNode FromXml(XmlNode nodeNode)
		{
			Robustness.ValidateArgumentNotNull(@"nodeNode", nodeNode);
			return new ColumnClassificationRuleAndNode(ColumnClassificationRule.CreateNodesFromXml(nodeNode.ChildNodes));
		}

		/// <summary>
		/// <para>Do not use.</para>
		/// </summary>
		internal override bool CanBeAppliedTo(DataColumn column, out double match)
		{
			// Starts at 1.0, so an empty node list passes with match 1.0. The loop stops at the
			// first failing child and reports match 0.0. For example, children matching 0.5 and
			// 0.8 give 0.4.
			var m = 1.0;
			foreach (var node in Nodes)
			{
				double childMatch;
				if (!node.CanBeAppliedTo(column, out childMatch))
				{
					match = 0.0;
					return false;
				}

				m *= childMatch;
			}
			match = m;
			return true;
		}

		/// <summary>
		/// <para>Do not use.</para>
		/// </summary>
		internal override double MatchValues(DataColumn column)
		{
			// Computes the same product without the pass check. An empty list yields 1.0, and any
			// child returning 0 makes the result 0.
			return Nodes.Aggregate(1.0, (current, node) => current * node.MatchValues(column));
		}
	}
}
