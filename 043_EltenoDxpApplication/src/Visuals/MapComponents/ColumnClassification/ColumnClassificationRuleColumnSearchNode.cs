/*
 * Matches a column by evaluating a column search expression against the column's properties,
 * scoring 1 for a match and 0 otherwise.
 */
namespace Elteno.Dxp.Application.Visuals.MapComponents.ColumnClassification
{
	using System.Xml;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Search;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// <see cref="ColumnClassificationRuleNode"/> that matches a column using a <see cref="SearchExpression"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
    internal class ColumnClassificationRuleColumnSearchNode : ColumnClassificationRuleNode
	{
		private readonly string expression;
		private readonly SearchExpression searchExpression;

		/// <summary>
		/// Constructs a <see cref="ColumnClassificationRuleColumnSearchNode"/>
		/// </summary>
		internal ColumnClassificationRuleColumnSearchNode(string expression)
		{
			this.expression = expression;
			// Parsed once here and reused for every column; a null or invalid result makes
			// CanBeAppliedTo report no match.
			this.searchExpression = ExpressionParser.ParseColumnSearchExpression(this.expression);
		}

		/// <summary>
		/// The expression.
		/// </summary>
		public string Expression
		{
			get
			{
				return this.expression;
			}
		}

		internal static ColumnClassificationRuleNode FromXml(XmlNode nodeNode)
		{
			Robustness.ValidateArgumentNotNull("nodeNode", nodeNode);
			// A missing expression attribute becomes an empty string.
			return new ColumnClassificationRuleColumnSearchNode(Geocoder.GetAttributeValueOrDefault(nodeNode, "expression", string.Empty));
		}

		internal override bool CanBeAppliedTo(DataColumn column, out double match)
		{
			if (this.searchExpression == null || !this.searchExpression.IsValid)
			{
				match = 0;
				return false;
			}

			// Names in the expression are looked up as properties of the column through
			// TryGetProperty.
			bool matches = this.searchExpression.Match(column, (DataColumn item, string name, out object value) => item.Properties.TryGetProperty(name, out value));
			match = matches ? 1d : 0d;
			return matches;
		}

		internal override double MatchValues(DataColumn column)
		{
			// Returns 1 for every column without looking at its values.
			return 1;
		}
	}
}
