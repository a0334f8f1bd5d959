namespace Elteno.Dxp.Data.Computations.Internals.ProbabilityDistributions
{
	/// <summary>
	/// The normal distribution
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal class NormalDistribution : ProbabilityDistribution
	{
		private double mu;
		private double sigma;

		/// <summary>
		/// Constructor. mu = 0, sigma = 1
		/// </summary>
		public NormalDistribution()
			: this(0, 1)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="mu">Mean</param>
		/// <param name="sigma">Standard deviation</param>
		public NormalDistribution(double mu, double sigma)
			: base(new Domain(double.NegativeInfinity, double.PositiveInfinity), sigma >= 0)
		{
			this.mu = mu;
			this.sigma = sigma;
		}

		protected override double CalculatePValueFunction(double x)
		{
			try
			{
				// A point mass has no density, so the tail is a step: 0 at or above mu, 1 below.
				if (sigma == 0)
				{
					if (x >= mu)
					{
						return 0;
					}

					return 1;
				}
				// Standardize so the tail is computed for N(0,1).
				x = (x - mu) / sigma;
				// Far tails are clamped before calling erffc to avoid calling it with extreme
				// arguments.
				if (x >= 64.0)
				{
					return 0.0;
				}

				if (x <= -16.0)
				{
					return 1.0;
				}

				// Each side uses erffc of a non-negative argument; the negative side is mirrored
				// as 1 minus the upper tail.
				if (x >= 0.0)
				{
					return 0.5 * NR.NR.erffc((x) / System.Math.Sqrt(2.0));
				}

				return 1.0 - 0.5 * NR.NR.erffc((-x) / System.Math.Sqrt(2.0));
			}
			catch (Elteno.Dxp.Data.Exceptions.InternalCalculationException e)
			{
				throw new Elteno.Dxp.Data.Exceptions.PValueFunctionException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Failed to calculate p-value for normal distribution({0}, {1}).", mu, sigma), e);
			}
		}

		protected internal sealed override bool TryLookupLeftAndRight(double pValue, out double right, out double left)
		{
			right = double.NaN;
			left = double.NaN;
			/* Max and min x-values are picked for selected p-values and then used for binary search */
			var pValues = new double[]{1e-9, 1e-6, 0.001, 0.02, 0.15, 0.5, 0.85, 0.98, 0.999, 0.999999, 0.999999999 };
			var xValues = new double[] { 5.997807, 4.753424, 3.090232, 2.053749, 1.036433, 0.0, -1.036433, -2.053749, -3.090232, -4.753424, -5.997807 };
			for (var i = 0; i < pValues.Length - 1; i++)
			{
				if (pValue >= pValues[i] && pValue <= pValues[i + 1])
				{
					// Higher p-values map to smaller x, so index i+1 is the left end; scaled back
					// to the original mu and sigma.
					left = xValues[i + 1] * sigma + mu;
					right = xValues[i] * sigma + mu;
					/* Epsilon is set to make sure that the correct x-value is found.
                     * Since binary search will not find exact x-values due to factor 1/2 used repeatedly, we give it some more space. */
					left = left * (1 - 0.001 * System.Math.Sign(left));
					right = right * (1 + 0.001 * System.Math.Sign(right));
					return true;
				}
			}

			// Only pValue outside [1e-9, 0.999999999] reaches here, so the caller falls back to
			// its general search.
			return false;
		}
	}
}
