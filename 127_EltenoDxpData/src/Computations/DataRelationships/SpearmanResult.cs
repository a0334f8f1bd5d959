using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.DataRelationships {
	/// <summary>
	/// Encapsulates the result of a Spearman analysis comparing two
	/// columns.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SpearmanResult : DataRelationshipsResultBase {
		private string xName;
		private string yName;
		private double? pValue;
		private double? fStat;
		private double? rSq;
		private double? r;
		private int? df;
		private int n;

		/// <summary>
		/// Initializes a new instance of the <see cref="SpearmanResult" />
		/// class.
		/// </summary>
		/// <param name="xName">Name of the x field.</param>
		/// <param name="yName">Name of the y field.</param>
		/// <param name="pValue">The p value.</param>
		/// <param name="fStat">The f stat.</param>
		/// <param name="rSq">The r sq.</param>
		/// <param name="r">The r statistic.</param>
		/// <param name="df">The degrees of freedom.</param>
		/// <param name="n">The number of rows used in the calculation.</param>
		public SpearmanResult(string xName, string yName, double? pValue,
			double? fStat, double? rSq, double? r, int? df, int n) {
			this.xName = xName;
			this.yName = yName;
			this.pValue = pValue;
			this.fStat = fStat;
			this.rSq = rSq;
			this.r = r;
			this.df = df;
			this.n = n;
		}

		/// <summary>
		/// The order must match the numeric result columns: p-value, F statistic, rank R squared,
		/// rank R.
		/// </summary>
		public override double?[] GetNumericResults() {
				return new double?[] { pValue, fStat, rSq, r };
		}

		/// <summary>
		/// Df is null when the pair had too few rows or a constant column.
		/// </summary>
		public override int?[] GetIntegerResults() {
			return new int?[] { df, n };
		}

		/// <summary>
		/// The order is x then y; the caller swaps them to produce the mirrored row.
		/// </summary>
		public override string[] GetNames() {
			return new string[] { xName, yName };
		}

	}
}
