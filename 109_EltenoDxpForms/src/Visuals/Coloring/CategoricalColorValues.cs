using System.Drawing;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Coloring
{
	/// <summary>
	/// The values of a list of categories and their colors, read from a categorical color rule.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class CategoricalColorValues : SingeSelectCategoricalValues<Color>
	{
		/// <summary>
		/// Gets the categorical color rule that holds the colors.
		/// </summary>
		public abstract CategoricalColorRule Rule { get; }
	}
}
