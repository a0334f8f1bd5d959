namespace Elteno.Dxp.Data.Computations.Internals.ProbabilityDistributions
{
	/// <summary>
	/// Student's t distribution
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal class TDistribution : ProbabilityDistribution
	{
		private double df;

		/// <summary>
		/// Domain is the whole real line; the degrees of freedom must be positive to be valid.
		/// </summary>
		private TDistribution(bool valid)
			: base(new Domain(double.NegativeInfinity, double.PositiveInfinity), valid)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="df">Degrees of freedom</param>
		public TDistribution(double df)
			: this(df > 0)
		{
			this.df = df;
		}

		/// <summary>
		/// Upper tail probability P(T &gt; x), from the regularized incomplete beta
		/// I_w(df/2, 1/2) with w = df/(df + x*x), which is the two-sided tail.
		/// </summary>
		protected override double CalculatePValueFunction(double x)
		{
			try
			{
				double twoSided = NR.NR.betai(df / 2, 0.5, df / (df + x * x));
				return x >= 0 ? 0.5 * twoSided : 1.0 - 0.5 * twoSided;
			}
			catch (Elteno.Dxp.Data.Exceptions.InternalCalculationException e)
			{
				throw new Elteno.Dxp.Data.Exceptions.PValueFunctionException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Failed to calculate p-value for t distribution({0}).", df), e);
			}
		}
	}
}
