using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.DataRelationships {
	/// <summary>
	/// Encapsulates the result of a linear regression analysis comparing two
	/// columns.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class LinearRegressionResult : DataRelationshipsResultBase {
		private string xName;
		private string yName;
		private double? pValue;
		private double? fStat;
		private double? rSq;
		private double? r;
		private double? a;
		private double? b;
		private int? df;
		private int n;
		private bool includeSlopeAndIntercept;

		/// <summary>
		/// Initializes a new instance of the <see cref="LinearRegressionResult"/>
		/// class.
		/// </summary>
		/// <param name="xName">Name of the independent field.</param>
		/// <param name="yName">Name of the dependent field.</param>
		/// <param name="pValue">The p value.</param>
		/// <param name="fStat">The F statistic.</param>
		/// <param name="rSq">The r squared.</param>
		/// <param name="r">The r.</param>
		/// <param name="a">a in y = ax + b.</param>
		/// <param name="b">b in y = ax + b.</param>
		/// <param name="df">The degrees of freedom.</param>
		/// <param name="n">The number of rows used in calculation.</param>
		/// <param name="includeSlopeAndIntercept">if set to <c>true</c> include
		/// the slope and intercept results.</param>
		public LinearRegressionResult(string xName, string yName, double? pValue,
			double? fStat, double? rSq, double? r, double? a, double? b, int? df,
			int n, bool includeSlopeAndIntercept) {
			this.xName = xName;
			this.yName = yName;
			this.pValue = pValue;
			this.fStat = fStat;
			this.rSq = rSq;
			this.r = r;
			this.a = a;
			this.b = b;
			this.df = df;
			this.n = n;
			this.includeSlopeAndIntercept = includeSlopeAndIntercept;
		}

		/// <summary>
		/// The numeric results are positional and must match the result column order: p-value, F
		/// statistic, r squared, r, then slope and intercept only when requested.
		/// </summary>
		public override double?[] GetNumericResults() {
			if(includeSlopeAndIntercept) {
				return new double?[] { pValue, fStat, rSq, r, a, b };
			}
			return new double?[] { pValue, fStat, rSq, r };
		}

		/// <summary>
		/// Names come back as x then y, matching the first two name columns of the result table.
		/// </summary>
		public override string[] GetNames() {
			return new string[] { xName, yName };
		}

		/// <summary>
		/// Degrees of freedom may be null when no statistic was computed, but the row count is
		/// always present.
		/// </summary>
		public override int?[] GetIntegerResults() {
			return new int?[] { df, n };
		}
	}
}
