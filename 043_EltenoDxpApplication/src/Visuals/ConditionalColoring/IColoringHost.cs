using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	/// <summary>
	/// Represents settings for a colorable visual.
	/// </summary>
	internal interface IColoringHost
	{
		/// <summary>
		/// Fallback colors for values that no rule matches and for empty values.
		/// </summary>
		Color DefaultColor { get; }

		Color DefaultEmptyColor { get; }

		/// <summary>
		/// Replaces the coloring with the given rules; enforce is passed on to the implementation.
		/// </summary>
		void ResetColoring(Coloring rules, bool enforce);

		void ResetColoring();

		/// <summary>
		/// Pairs each coloring with the key its rule results are stored under.
		/// </summary>
		List<Pair<Coloring, RuleResultKey>> GetColoringsAndKeys();

		/// <summary>
		/// Resets background coloring using the given rule mode.
		/// </summary>
		void ResetBackgroundColoring(Coloring rules, RuleMode ruleMode);

		/// <summary>
		/// Applies the default gradient in the given interval mode.
		/// </summary>
		void SetDefaultGradient(Coloring rules, IntervalMode intervalMode);

		/// <summary>
		/// Returns the datatype of a category from the assoicated axis.
		/// </summary>
		/// <param name="category"></param>
		/// <returns>Type of the axis column that matches the category.</returns>
		DataType GetTypeForCategory(ICategoryKey category);

		/// <summary>
		/// Formatter used to show values of this coloring.
		/// </summary>
		IDataFormatter GetFormatterForColoring(Coloring coloring);

		/// <summary>
		/// Imports a coloring; categorical rules may be applied as a palette instead.
		/// </summary>
		void ImportColoring(Coloring coloring, bool applyCategoricalAsPalette);
	}
}
