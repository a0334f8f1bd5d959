/*
 * Gives the chi-square distribution's p-value for a value x, and a bracketing interval that the
 * base class bisects to invert that p-value. The instance is marked invalid unless the degrees of
 * freedom are positive.
 */
namespace Elteno.Dxp.Data.Computations.Internals.ProbabilityDistributions
{
	internal class Chi2Distribution : ProbabilityDistribution
	{
		private double df;

		private Chi2Distribution(bool valid)
			: base(new Domain(0, double.PositiveInfinity), valid)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="df">Degrees of freedom</param>
		public Chi2Distribution(double df)
			: this(df > 0)
		{
			this.df = df;
		}

		protected override double CalculatePValueFunction(double x)
		{
			try
			{
				// Negative x returns 1 because the domain starts at 0; otherwise the degrees of
				// freedom and x are both passed halved.
				if (x < 0)
				{
					return 1;
				}

				return NR.NR.gammq(df / 2, x / 2);
			}
			catch (Elteno.Dxp.Data.Exceptions.InternalCalculationException e)
			{
				throw new Elteno.Dxp.Data.Exceptions.PValueFunctionException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Failed to calculate p-value for chi-square distribution({0}).", df), e);
			}
		}

		protected internal sealed override bool TryLookupLeftAndRight(double pValue, out double right, out double left)
		{
			left = Domain.Left;
			// The expression -2·ln(p)·df/2 reduces to -ln(p)·df. For example, p = 0.05 and df = 4
			// start right at about 12.0, which is then doubled until the p-value there is at most
			// p.
			right = -2 * System.Math.Log(pValue) * df / 2;
			if (right == double.PositiveInfinity)
			{
				return false;
			}

			if (right == left)
			{
				return true;
			}

			while (CalculatePValue(right) > pValue && right < double.PositiveInfinity)
			{
				right *= 2;
			}

			if (right == double.PositiveInfinity)
			{
				return false;
			}

			return true;
		}
	}
}
