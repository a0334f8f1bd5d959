using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Calculations.DataRelationships
{
	/// <summary>
	/// A result column of a <see cref="DataRelationshipsCalculation"/>; see
	/// <see cref="DataRelationshipsCalculationResults.TryGetColumn"/>. Which columns exist depends
	/// on the <see cref="ComparisonMethod"/>.
	/// </summary>
	[ApiVersion("2.1.0")]
	public enum Measure
	{
		/// <summary>The name of the Y column compared.</summary>
		Y,
		/// <summary>The name of the X column compared.</summary>
		X,
		/// <summary>The p-value of the test.</summary>
		PValue,
		/// <summary>The F statistic (Anova, linear regression, Spearman).</summary>
		FStat,
		/// <summary>The variance between groups (Anova).</summary>
		S2Btwn,
		/// <summary>The variance within groups (Anova).</summary>
		S2Wthn,
		/// <summary>The degrees of freedom between groups (Anova).</summary>
		DfBtwn,
		/// <summary>The degrees of freedom within groups (Anova).</summary>
		DfWthn,
		/// <summary>The chi-square statistic (chi-square).</summary>
		Chi2Stat,
		/// <summary>The degrees of freedom.</summary>
		Df,
		/// <summary>The H statistic (Kruskal-Wallis).</summary>
		HStat,
		/// <summary>The coefficient of determination.</summary>
		RSq,
		/// <summary>The correlation coefficient (linear regression).</summary>
		R,
		/// <summary>The number of values used.</summary>
		N,
		/// <summary>The intercept (linear regression with intercept and slope).</summary>
		a,
		/// <summary>The slope (linear regression with intercept and slope).</summary>
		b
	}
}
