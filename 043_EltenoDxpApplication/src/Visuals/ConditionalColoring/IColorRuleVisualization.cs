using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	/// <summary>
	/// Represents a visual that can store a <see cref="Coloring"/>.
	/// </summary>
	internal interface IColorRuleVisualization
	{
		/// <summary>
		/// Returns whether a visual supports an evaluation of color coloring rule per column.
		/// </summary>
		bool SupportsRuleEvaluationPerColumn { get; }

		/// <summary>
		/// Returns whether a visual supports an evaluation of color coloring rule per trellis cell.
		/// </summary>
		bool SupportsRuleEvaluationPerTrellis { get; }

		/// <summary>
		/// Returns whether a visual supports setting a color on the underlying text.
		/// </summary>
		bool SupportsSetColorOnText { get; }

		/// <summary>
		/// Returns whether a visual supports more than one color scale. For example, color coloring and marker size.
		/// </summary>
		bool SupportsMultipleColorScales { get; }

		/// <summary>
		/// Returns every coloring the visual holds, which may be more than one.
		/// </summary>
		IEnumerable<Coloring> GetColoring();
	}
}
