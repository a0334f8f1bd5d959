/*
 * Defines the running-total snippet, where each aggregated value becomes a Sum over AllPrevious
 * along the axis. It overrides neither variable assignment nor matching, so the base class handles
 * both.
 */
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Snippets
{
	/// <summary>
	/// Snippet that adds a cumulative sum step
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CumulativeSum : ExpressionSnippet
	{
		public override string DisplayName
		{
			get { return Data.Properties.Resources.CumulativeSumDisplayName; }
		}

		public override string Pattern
		{
			get { return "_::AggMethodName(_.ColumnName) THEN Sum([Value]) OVER AllPrevious(_.AxisName)";  }
		}

		public override string AdditionalSearchWords
		{
			get { return "running total"; }
		}
	}
}
