/*
 * Gives the F distribution's p-value from the numerator and denominator degrees of freedom, both
 * of which must be positive for the instance to be valid. Inversion uses the base class's
 * positive-domain bracket.
 */
namespace Elteno.Dxp.Data.Computations.Internals.ProbabilityDistributions
{
	/// <summary>
	/// The F distribution
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal class FDistribution : ProbabilityDistribution
	{
		private double dfNominator;
		private double dfDenominator;

		private FDistribution(bool valid) : base(new Domain(0,double.PositiveInfinity), valid)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="dfNominator">Degrees of freedom of nominator</param>
		/// <param name="dfDenominator">Degrees of freedom of denominator</param>
		public FDistribution(double dfNominator, double dfDenominator)
			: this(dfNominator > 0 && dfDenominator > 0)
		{
			this.dfNominator = dfNominator;
			this.dfDenominator = dfDenominator;
		}

		protected override double CalculatePValueFunction(double x)
		{
			try
			{
				if (x < 0)
				{
					return 1;
				}

				// The third argument maps x into (0, 1]. For example, numerator df 2, denominator
				// df 2 and x = 1 give 2/(2+2) = 0.5, while x = 0 gives 1.
				return NR.NR.betai(dfDenominator / 2,dfNominator/2, dfDenominator / (dfDenominator + dfNominator*x));
			}
			catch (Elteno.Dxp.Data.Exceptions.InternalCalculationException e)
			{
				// Rewrapping as PValueFunctionException lets the base class catch the failure and
				// fall back or return null.
				throw new Elteno.Dxp.Data.Exceptions.PValueFunctionException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Failed to calculate p-value for F distribution({0}, {1}).", dfNominator, dfDenominator), e);
			}
		}

		protected internal sealed override bool TryLookupLeftAndRight(double pValue, out double right, out double left)
		{
			return TryLookupLeftAndRightForPositiveDomain(pValue, out right, out left);
		}
	}
}
