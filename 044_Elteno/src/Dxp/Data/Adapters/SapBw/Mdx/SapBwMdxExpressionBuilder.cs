using Elteno.Dxp.Data.Adapters.Mdolap.Mdx;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;

namespace Elteno.Dxp.Data.Adapters.SapBw.Mdx
{
	/// <summary>
	/// ExpressionBuilder for SapBw.
	/// </summary>
	internal class SapBwMdxExpressionBuilder : MdxExpressionBuilder
	{
		/// <summary>
		/// Suffix for current member name functions
		/// </summary>
		protected override string CurrentMemberNameSuffix
		{
			// The shared expression builder appends this suffix when it writes current member name
			// functions for this data source.
			get { return ".NAME"; }
		}

		/// <summary>
		/// Overrided visit function for SapBw
		/// </summary>
		public override void Visit(TruthValue node)
		{
			// A truth value becomes a constant comparison, "1 = 1" for true and "1 = 0" for false,
			// rather than a literal keyword.
			PushFormattedInvariant(node.Value ? "1 = 1" : "1 = 0");
		}
	}
}
