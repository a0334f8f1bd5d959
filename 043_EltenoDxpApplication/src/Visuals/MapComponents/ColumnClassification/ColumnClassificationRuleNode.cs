/*
 * Base of the rule node tree. FromXml picks a subclass by element name, compared
 * case-insensitively, and each subclass scores a column through CanBeAppliedTo and MatchValues.
 */
namespace Elteno.Dxp.Application.Visuals.MapComponents.ColumnClassification
{
	using System;
	using System.Xml;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Represents a node in the tree of classification rules.
	/// </summary>
	[DoNotUseOutsideAssembly]
    internal abstract class ColumnClassificationRuleNode
	{
		protected ColumnClassificationRuleNode()
		{
		}

		/// <summary>
		/// Returns whether the node applies and sets match to the node's score for the column.
		/// </summary>
		internal abstract bool CanBeAppliedTo(DataColumn column, out double match);
		internal abstract double MatchValues(DataColumn column);

		internal static ColumnClassificationRuleNode FromXml(XmlNode ruleNodeNode)
		{
			if (ruleNodeNode.Name.Equals("and", StringComparison.OrdinalIgnoreCase))
			{
				return ColumnClassificationRuleAndNode.FromXml(ruleNodeNode);
			}

			if (ruleNodeNode.Name.Equals("columnsearch", StringComparison.OrdinalIgnoreCase))
			{
				return ColumnClassificationRuleColumnSearchNode.FromXml(ruleNodeNode);
			}

			if (ruleNodeNode.Name.Equals("values", StringComparison.OrdinalIgnoreCase))
			{
				return ColumnClassificationRuleValuesNode.FromXml(ruleNodeNode);
			}

			// Any other element name stops parsing with an exception instead of being skipped.
			throw new InvalidOperationException("Unknown rule node type.");
		}
	}
}
