/*
 * Holds one pair's names, p-value, statistic, degrees of freedom and row count, and returns them
 * as arrays whose order matches the calculator's result columns.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.DataRelationships
{
	[DoNotUseOutsideAssembly]
	internal class ChiSquareResult : DataRelationshipsResultBase
	{
		string groupColumnName1;
		string groupColumnName2;
		double? pValue;
		double? chi2Stat;
		int? df;
		/// <summary>
		/// n is -1 when a column had over 1000 masked categories; null statistics mark a pair that
		/// was not tested.
		/// </summary>
		int n;

		public ChiSquareResult(string groupColumnName1, string groupColumnName2, double? pValue, double? chi2Stat, int? df, int n)
		{
			this.groupColumnName1 = groupColumnName1;
			this.groupColumnName2 = groupColumnName2;
			this.pValue = pValue;
			this.chi2Stat = chi2Stat;
			this.df = df;
			this.n = n;
		}

		public override double?[] GetNumericResults()
		{
			return new double?[] { pValue, chi2Stat};
		}

		public override int?[] GetIntegerResults()
		{
			return new int?[] { df, n };
		}

		public override string[] GetNames()
		{
			return new string[] { groupColumnName1, groupColumnName2 };
		}
	}
}
