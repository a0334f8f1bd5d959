using System;

namespace Elteno.Dxp.Data.Computations.Internals.ProbabilityDistributions
{
	/// <summary>
	/// The studentized range distribution: the range of <c>groups</c> normal sample means divided
	/// by the pooled standard deviation with <c>observations - groups</c> degrees of freedom, as
	/// used by the Tukey-Kramer comparison of means. The p-value is the upper tail P(Q &gt; q).
	/// The probability is computed with the Gauss-Legendre quadrature of Copenhaver and Holland
	/// (1988).
	/// </summary>
	internal class StudentRangeDistribution : ProbabilityDistribution
	{
		private static readonly double[] OuterNodes =
		{
			0.989400934991649932596154173450, 0.944575023073232576077988415535,
			0.865631202387831743880467897712, 0.755404408355003033895101194847,
			0.617876244402643748446671764049, 0.458016777657227386342419442984,
			0.281603550779258913230460501460, 0.950125098376374401853193354250e-1
		};

		private static readonly double[] OuterWeights =
		{
			0.271524594117540948517805724560e-1, 0.622535239386478928628438369944e-1,
			0.951585116824927848099251076022e-1, 0.124628971255533872052476282192,
			0.149595988816576732081501730547, 0.169156519395002538189312079030,
			0.182603415044923588866763667969, 0.189450610455068496285396723208
		};

		private static readonly double[] InnerNodes =
		{
			0.981560634246719250690549090149, 0.904117256370474856678465866119,
			0.769902674194304687036893833213, 0.587317954286617447296702418941,
			0.367831498998180193752691536644, 0.125233408511468915472441369464
		};

		private static readonly double[] InnerWeights =
		{
			0.047175336386511827194615961485, 0.106939325995318430960254718194,
			0.160078328543346226334652529543, 0.203167426723065921749064455810,
			0.233492536538354808760849898925, 0.249147045813402785000562436043
		};

		private readonly double groups;
		private readonly double ranges;
		private readonly double df;

		private StudentRangeDistribution(bool valid)
			: base(new Domain(0, double.PositiveInfinity), valid)
		{
		}

		/// <summary>
		/// Creates the distribution of the range of <paramref name="groups"/> means from
		/// <paramref name="observations"/> observations in all, taken over
		/// <paramref name="ranges"/> independent ranges (1 for a single comparison).
		/// </summary>
		public StudentRangeDistribution(double observations, double groups, double ranges)
			: this(groups >= 2 && ranges >= 1 && observations - groups >= 1)
		{
			this.groups = groups;
			this.ranges = ranges;
			this.df = observations - groups;
		}

		/// <summary>
		/// Upper tail probability P(Q &gt; x).
		/// </summary>
		protected override double CalculatePValueFunction(double x)
		{
			if (x <= 0)
			{
				return 1;
			}

			return Math.Max(0, 1 - CumulativeProbability(x));
		}

		/// <summary>
		/// P(Q &lt;= q), by integrating the probability for a known standard deviation over the
		/// chi distribution of the pooled standard deviation.
		/// </summary>
		private double CumulativeProbability(double q)
		{
			// With very many degrees of freedom the standard deviation is known.
			if (df > 25000)
			{
				return ProbabilityWithKnownDeviation(q);
			}

			double f2 = df * 0.5;
			double f2lf = f2 * Math.Log(df) - df * Math.Log(2) - NR.NR.gammln(f2);
			double f21 = f2 - 1.0;
			double ff4 = df * 0.25;
			double ulen = df <= 100 ? 1.0 : df <= 800 ? 0.5 : df <= 5000 ? 0.25 : 0.125;
			f2lf += Math.Log(ulen);

			double answer = 0;
			for (int i = 1; i <= 50; i++)
			{
				double otsum = 0;
				double twa1 = (2 * i - 1) * ulen;
				for (int jj = 1; jj <= 2 * OuterNodes.Length; jj++)
				{
					bool upper = jj > OuterNodes.Length;
					int j = upper ? jj - OuterNodes.Length - 1 : jj - 1;
					double offset = OuterNodes[j] * ulen;
					double t1 = upper
						? f2lf + f21 * Math.Log(twa1 + offset) - (offset + twa1) * ff4
						: f2lf + f21 * Math.Log(twa1 - offset) + (offset - twa1) * ff4;
					if (t1 >= -30)
					{
						double qsqz = q * Math.Sqrt((upper ? twa1 + offset : twa1 - offset) * 0.5);
						otsum += ProbabilityWithKnownDeviation(qsqz) * OuterWeights[j] * Math.Exp(t1);
					}
				}

				if (i * ulen >= 1.0 && otsum <= 1.0e-14)
				{
					break;
				}

				answer += otsum;
			}

			return Math.Min(answer, 1);
		}

		/// <summary>
		/// P(range &lt;= w) for the range of <see cref="groups"/> standard normal values, raised
		/// to the power of the number of ranges.
		/// </summary>
		private double ProbabilityWithKnownDeviation(double w)
		{
			double qsqz = w * 0.5;
			if (qsqz >= 8)
			{
				return 1;
			}

			double probability = 2 * NormalCdf(qsqz) - 1;
			probability = probability >= 1 ? 1 : Math.Pow(probability, groups);

			int steps = w > 3 ? 2 : 3;
			double lower = qsqz;
			double increment = (8 - qsqz) / steps;
			double upperBound = lower + increment;
			double integral = 0;
			double groupsLessOne = groups - 1;
			for (int step = 1; step <= steps; step++)
			{
				double sum = 0;
				double a = 0.5 * (upperBound + lower);
				double b = 0.5 * (upperBound - lower);
				for (int jj = 1; jj <= 2 * InnerNodes.Length; jj++)
				{
					int j;
					double xx;
					if (jj > InnerNodes.Length)
					{
						j = 2 * InnerNodes.Length - jj;
						xx = InnerNodes[j];
					}
					else
					{
						j = jj - 1;
						xx = -InnerNodes[j];
					}

					double ac = a + b * xx;
					double qexpo = ac * ac;
					if (qexpo > 60)
					{
						break;
					}

					double inner = NormalCdf(ac) - NormalCdf(ac - w);
					if (inner >= Math.Exp(-30 / groupsLessOne))
					{
						sum += InnerWeights[j] * Math.Exp(-0.5 * qexpo) * Math.Pow(inner, groupsLessOne);
					}
				}

				integral += sum * 2.0 * b * groups / Math.Sqrt(2 * Math.PI);
				lower = upperBound;
				upperBound += increment;
			}

			probability += integral;
			if (probability <= Math.Exp(-30 / ranges))
			{
				return 0;
			}

			probability = Math.Pow(probability, ranges);
			return probability >= 1 ? 1 : probability;
		}

		private static double NormalCdf(double x)
		{
			return 0.5 * NR.NR.erffc(-x / Math.Sqrt(2));
		}
	}
}
