using System;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Calculations.DataRelationships
{
	/// <summary>
	/// The statistical test a <see cref="DataRelationshipsCalculation"/> uses to compare the Y
	/// columns with the X columns. The kind of the columns decides which tests fit.
	/// </summary>
	[PersistenceVersion(3, 0)]
	[Serializable]
	[ApiVersion("2.1.0")]
	public enum ComparisonMethod
	{
		/// <summary>
		/// Linear regression of a numerical Y on a numerical X.
		/// </summary>
		[ApiVersion("2.1.0")]
		LinearRegression,

		/// <summary>
		/// Analysis of variance of a numerical Y over a categorical X.
		/// </summary>
		[ApiVersion("2.1.0")]
		Anova,

		/// <summary>
		/// Kruskal-Wallis test of a numerical Y over a categorical X.
		/// </summary>
		[ApiVersion("2.1.0")]
		KruskalWallis,

		/// <summary>
		/// Chi-square test of two categorical columns.
		/// </summary>
		[ApiVersion("2.1.0")]
		ChiSquare,

		/// <summary>
		/// Spearman rank correlation of two numerical columns.
		/// </summary>
		[ApiVersion("2.1.0")]
		Spearman,

		/// <summary>
		/// Linear regression that also gives the intercept and slope columns. Added in file
		/// version 56; older versions save it as <see cref="LinearRegression"/>.
		/// </summary>
		LinearRegressionWithInterceptAndSlope
	}
}
