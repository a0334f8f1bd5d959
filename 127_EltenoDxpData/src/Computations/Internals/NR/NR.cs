/*
 * Fits model parameters by Levenberg-Marquardt and evaluates the regularized incomplete gamma and
 * beta functions and erfc. mrqmin drives each step: mrqcof builds the curvature matrix, gradient
 * and chi-square from the model delegate, gaussj solves the damped system, and covsrt spreads the
 * result back over all ma parameters on the final call. Callers keep one MrqMinMemory across calls
 * and must start with a negative alamda. gammq and gammp choose between the series gser and the
 * continued fraction gcf, betai picks betacf on x or 1 - x, and erffc maps onto the gamma
 * functions with a = 0.5.
 */
using System;
using Elteno.Dxp.Data.Exceptions;

namespace Elteno.Dxp.Data.Computations.Internals.NR
{
	/// <summary>
	/// Numerical routines used by curve fitting and the probability distributions: the
	/// Levenberg-Marquardt minimisation (mrqmin), the regularized incomplete gamma and beta
	/// functions and the complementary error function. Vectors and matrices are one-based, as
	/// the callers build them: index 0 is not used.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal static class NR
	{
		/// <summary>
		/// Caps every series and continued-fraction loop; running out of iterations throws
		/// InternalCalculationException instead of returning an unconverged value.
		/// </summary>
		private const int MaxIterations = 1000;
		/// <summary>
		/// Relative tolerance: gser stops when a term falls below Epsilon times the sum, while gcf
		/// and betacf stop when the update factor is within Epsilon of 1.
		/// </summary>
		private const double Epsilon = 3.0e-12;
		/// <summary>
		/// Replaces near-zero denominators in the continued fractions so they never divide by zero.
		/// </summary>
		private const double FloatingPointMinimum = 1.0e-300;

		/// <summary>
		/// Computes the model value <paramref name="y"/> at <paramref name="x"/> for the
		/// parameters <paramref name="a"/>, and its derivatives by each parameter in
		/// <paramref name="dyda"/>; <paramref name="ma"/> is the number of parameters.
		/// </summary>
		internal delegate void mrqcofFUNCS(double x, double[] a, out double y, double[] dyda, int ma);

		/// <summary>
		/// The state that mrqmin keeps from one call to the next.
		/// </summary>
		internal struct MrqMinMemory
		{
			/// <summary>
			/// Count of parameters whose ia flag is nonzero; only these are varied and only the
			/// leading mfit rows and columns of the matrices are used during steps.
			/// </summary>
			internal int mfit;
			/// <summary>
			/// Chi-square of the accepted parameters; a trial step is kept only if it beats this.
			/// </summary>
			internal double ochisq;
			internal double[] atry;
			/// <summary>
			/// Gradient vector belonging to the accepted parameters, refreshed only when a step is
			/// accepted.
			/// </summary>
			internal double[] beta;
			internal double[] da;
			/// <summary>
			/// One-column right-hand side for gaussj (column 1, one-based), holding beta on entry
			/// and the step on return.
			/// </summary>
			internal double[][] oneda;
		}

		/// <summary>
		/// One Levenberg-Marquardt step. The first call is made with a negative
		/// <paramref name="alamda"/> and sets up the state; each following call tries one step and
		/// keeps it when chi-square fell. A call with <paramref name="alamda"/> zero puts the
		/// covariance matrix in <paramref name="covar"/> and the curvature matrix in
		/// <paramref name="alpha"/>.
		/// </summary>
		internal static void mrqmin(double[] x, double[] y, double[] sig, int ndata, double[] a, int[] ia, int ma,
			double[][] covar, double[][] alpha, ref double chisq, mrqcofFUNCS funcs, ref double alamda, ref MrqMinMemory mem)
		{
			int j, k, l;
			// Negative alamda is the setup call: it sizes the state, counts the fitted parameters
			// and evaluates the starting chi-square before the first step.
			if (alamda < 0.0)
			{
				mem.atry = new double[ma + 1];
				mem.beta = new double[ma + 1];
				mem.da = new double[ma + 1];
				mem.mfit = 0;
				for (j = 1; j <= ma; j++)
				{
					if (ia[j] != 0)
					{
						mem.mfit++;
					}
				}

				mem.oneda = new double[mem.mfit + 1][];
				for (j = 0; j <= mem.mfit; j++)
				{
					mem.oneda[j] = new double[2];
				}

				alamda = 0.001;
				mrqcof(x, y, sig, ndata, a, ia, ma, alpha, mem.beta, ref chisq, funcs);
				mem.ochisq = chisq;
				for (j = 1; j <= ma; j++)
				{
					mem.atry[j] = a[j];
				}
			}

			int mfit = mem.mfit;
			for (j = 1; j <= mfit; j++)
			{
				for (k = 1; k <= mfit; k++)
				{
					covar[j][k] = alpha[j][k];
				}

				// Damping: the diagonal grows by (1 + alamda), so a large alamda gives short steps
				// and a small one nearly undamped steps; with alamda 0.001 a diagonal of 4 becomes
				// 4.004.
				covar[j][j] = alpha[j][j] * (1.0 + alamda);
				mem.oneda[j][1] = mem.beta[j];
			}

			// covar is replaced by its inverse and oneda by the step da.
			gaussj(covar, mfit, mem.oneda, 1);
			for (j = 1; j <= mfit; j++)
			{
				mem.da[j] = mem.oneda[j][1];
			}

			// With alamda zero the diagonal was not damped, so covar now holds the inverse
			// curvature matrix; no step is taken.
			if (alamda == 0.0)
			{
				covsrt(covar, ma, ia, mfit);
				covsrt(alpha, ma, ia, mfit);
				return;
			}

			// j counts only fitted parameters so da[j] lands on the right parameter; for ia = 1,
			// 0, 1, da[1] goes to a[1] and da[2] to a[3].
			for (j = 0, l = 1; l <= ma; l++)
			{
				if (ia[l] != 0)
				{
					mem.atry[l] = a[l] + mem.da[++j];
				}
			}

			// The trial writes into covar and da, so the accepted alpha and beta stay intact if
			// the step is rejected.
			mrqcof(x, y, sig, ndata, mem.atry, ia, ma, covar, mem.da, ref chisq, funcs);
			if (chisq < mem.ochisq)
			{
				alamda *= 0.1;
				mem.ochisq = chisq;
				for (j = 1; j <= mfit; j++)
				{
					for (k = 1; k <= mfit; k++)
					{
						alpha[j][k] = covar[j][k];
					}

					mem.beta[j] = mem.da[j];
				}

				for (l = 1; l <= ma; l++)
				{
					a[l] = mem.atry[l];
				}
			}
			else
			{
				// Rejected: damping grows tenfold, a is left unchanged and chisq is reset so the
				// caller sees the accepted value.
				alamda *= 10.0;
				chisq = mem.ochisq;
			}
		}

		private static void mrqcof(double[] x, double[] y, double[] sig, int ndata, double[] a, int[] ia, int ma,
			double[][] alpha, double[] beta, ref double chisq, mrqcofFUNCS funcs)
		{
			int i, j, k, l, m, mfit = 0;
			double[] dyda = new double[ma + 1];
			for (j = 1; j <= ma; j++)
			{
				if (ia[j] != 0)
				{
					mfit++;
				}
			}

			// Only the lower triangle is cleared and accumulated; it is mirrored to the upper
			// triangle at the end.
			for (j = 1; j <= mfit; j++)
			{
				for (k = 1; k <= j; k++)
				{
					alpha[j][k] = 0.0;
				}

				beta[j] = 0.0;
			}

			chisq = 0.0;
			for (i = 1; i <= ndata; i++)
			{
				double ymod;
				funcs(x[i], a, out ymod, dyda, ma);
				double sig2i = 1.0 / (sig[i] * sig[i]);
				double dy = y[i] - ymod;
				for (j = 0, l = 1; l <= ma; l++)
				{
					if (ia[l] != 0)
					{
						double wt = dyda[l] * sig2i;
						// m runs only up to l, so k fills just the lower-triangle entries of
						// fitted row j.
						for (j++, k = 0, m = 1; m <= l; m++)
						{
							if (ia[m] != 0)
							{
								alpha[j][++k] += wt * dyda[m];
							}
						}

						beta[j] += dy * wt;
					}
				}

				// Chi-square is the sum of squared residuals, each weighted by 1 / sig squared.
				chisq += dy * dy * sig2i;
			}

			for (j = 2; j <= mfit; j++)
			{
				for (k = 1; k < j; k++)
				{
					alpha[k][j] = alpha[j][k];
				}
			}
		}

		private static void covsrt(double[][] covar, int ma, int[] ia, int mfit)
		{
			int i, j, k;
			// Rows and columns past mfit are cleared so fixed parameters end with zero variance.
			for (i = mfit + 1; i <= ma; i++)
			{
				for (j = 1; j <= i; j++)
				{
					covar[i][j] = covar[j][i] = 0.0;
				}
			}

			k = mfit;
			// Walks parameters from the last down, swapping compact row and column k into position
			// j; for ma = 3 and ia = 1, 0, 1, index 2 moves to 3 and the zeroed index 3 ends at 2.
			for (j = ma; j >= 1; j--)
			{
				if (ia[j] != 0)
				{
					for (i = 1; i <= ma; i++)
					{
						double swap = covar[i][k];
						covar[i][k] = covar[i][j];
						covar[i][j] = swap;
					}

					for (i = 1; i <= ma; i++)
					{
						double swap = covar[k][i];
						covar[k][i] = covar[j][i];
						covar[j][i] = swap;
					}

					k--;
				}
			}
		}

		/// <summary>
		/// Gauss-Jordan elimination with full pivoting: inverts <paramref name="a"/> in place and
		/// replaces <paramref name="b"/> by the solutions. A singular matrix throws.
		/// </summary>
		private static void gaussj(double[][] a, int n, double[][] b, int m)
		{
			int[] indxc = new int[n + 1];
			int[] indxr = new int[n + 1];
			int[] ipiv = new int[n + 1];
			int i, icol = 0, irow = 0, j, k, l, ll;
			// Each pass picks the largest element among rows and columns not yet pivoted, which
			// limits rounding error.
			for (i = 1; i <= n; i++)
			{
				double big = 0.0;
				for (j = 1; j <= n; j++)
				{
					if (ipiv[j] != 1)
					{
						for (k = 1; k <= n; k++)
						{
							if (ipiv[k] == 0)
							{
								if (Math.Abs(a[j][k]) >= big)
								{
									big = Math.Abs(a[j][k]);
									irow = j;
									icol = k;
								}
							}
						}
					}
				}

				++ipiv[icol];
				// A row swap puts the pivot on the diagonal; indxr and indxc record it so the
				// columns can be unscrambled afterwards.
				if (irow != icol)
				{
					for (l = 1; l <= n; l++)
					{
						double swap = a[irow][l];
						a[irow][l] = a[icol][l];
						a[icol][l] = swap;
					}

					for (l = 1; l <= m; l++)
					{
						double swap = b[irow][l];
						b[irow][l] = b[icol][l];
						b[icol][l] = swap;
					}
				}

				indxr[i] = irow;
				indxc[i] = icol;
				if (a[icol][icol] == 0.0)
				{
					throw new InternalCalculationException("gaussj: Singular Matrix");
				}

				double pivinv = 1.0 / a[icol][icol];
				// Setting the pivot to 1 before scaling leaves 1/pivot there, building the inverse
				// in place.
				a[icol][icol] = 1.0;
				for (l = 1; l <= n; l++)
				{
					a[icol][l] *= pivinv;
				}

				for (l = 1; l <= m; l++)
				{
					b[icol][l] *= pivinv;
				}

				for (ll = 1; ll <= n; ll++)
				{
					if (ll != icol)
					{
						double dum = a[ll][icol];
						// Zeroing before subtracting leaves -dum/pivot in this column, the
						// matching inverse entry.
						a[ll][icol] = 0.0;
						for (l = 1; l <= n; l++)
						{
							a[ll][l] -= a[icol][l] * dum;
						}

						for (l = 1; l <= m; l++)
						{
							b[ll][l] -= b[icol][l] * dum;
						}
					}
				}
			}

			// Column swaps are undone in reverse order of the row swaps made during elimination.
			for (l = n; l >= 1; l--)
			{
				if (indxr[l] != indxc[l])
				{
					for (k = 1; k <= n; k++)
					{
						double swap = a[k][indxr[l]];
						a[k][indxr[l]] = a[k][indxc[l]];
						a[k][indxc[l]] = swap;
					}
				}
			}
		}

		/// <summary>
		/// The logarithm of the gamma function, for <paramref name="xx"/> greater than zero.
		/// </summary>
		internal static double gammln(double xx)
		{
			double[] cof = { 76.18009172947146, -86.50532032941677, 24.01409824083091, -1.231739572450155, 0.1208650973866179e-2, -0.5395239384953e-5 };
			double x = xx, y = xx;
			double tmp = x + 5.5;
			tmp -= (x + 0.5) * Math.Log(tmp);
			double ser = 1.000000000190015;
			for (int j = 0; j <= 5; j++)
			{
				ser += cof[j] / ++y;
			}

			return -tmp + Math.Log(2.5066282746310005 * ser / x);
		}

		/// <summary>
		/// The regularized upper incomplete gamma function Q(a, x) = 1 - P(a, x).
		/// </summary>
		internal static double gammq(double a, double x)
		{
			if (x < 0.0 || a <= 0.0)
			{
				throw new InternalCalculationException("Invalid arguments in routine gammq");
			}

			// The series converges quickly below a + 1 and the continued fraction above; for a = 2
			// and x = 1 this returns 1 - gser(2, 1).
			if (x < a + 1.0)
			{
				return 1.0 - gser(a, x);
			}

			return gcf(a, x);
		}

		private static double gser(double a, double x)
		{
			if (x <= 0.0)
			{
				return 0.0;
			}

			double gln = gammln(a);
			double ap = a;
			double del = 1.0 / a;
			double sum = del;
			for (int n = 1; n <= MaxIterations; n++)
			{
				++ap;
				del *= x / ap;
				sum += del;
				if (Math.Abs(del) < Math.Abs(sum) * Epsilon)
				{
					// Scales the series sum by exp(-x + a ln x - ln gamma(a)).
					return sum * Math.Exp(-x + a * Math.Log(x) - gln);
				}
			}

			throw new InternalCalculationException("a too large, ITMAX too small in routine gser");
		}

		private static double gcf(double a, double x)
		{
			double gln = gammln(a);
			double b = x + 1.0 - a;
			// A very large starting c stands in for the infinite first term of the continued
			// fraction.
			double c = 1.0 / FloatingPointMinimum;
			double d = 1.0 / b;
			double h = d;
			for (int i = 1; i <= MaxIterations; i++)
			{
				double an = -i * (i - a);
				b += 2.0;
				d = an * d + b;
				if (Math.Abs(d) < FloatingPointMinimum)
				{
					d = FloatingPointMinimum;
				}

				c = b + an / c;
				if (Math.Abs(c) < FloatingPointMinimum)
				{
					c = FloatingPointMinimum;
				}

				d = 1.0 / d;
				double del = d * c;
				h *= del;
				if (Math.Abs(del - 1.0) < Epsilon)
				{
					return Math.Exp(-x + a * Math.Log(x) - gln) * h;
				}
			}

			throw new InternalCalculationException("a too large, ITMAX too small in gcf");
		}

		/// <summary>
		/// The regularized incomplete beta function I_x(a, b), for x in [0, 1].
		/// </summary>
		internal static double betai(double a, double b, double x)
		{
			if (x < 0.0 || x > 1.0)
			{
				throw new InternalCalculationException("Bad x in routine betai");
			}

			// The prefactor is set to zero at the endpoints to avoid log(0), so x = 0 yields 0 and
			// x = 1 yields 1.
			double bt = (x == 0.0 || x == 1.0)
				? 0.0
				: Math.Exp(gammln(a + b) - gammln(a) - gammln(b) + a * Math.Log(x) + b * Math.Log(1.0 - x));
			// Uses the symmetry I_x(a, b) = 1 - I_(1-x)(b, a) to evaluate the continued fraction
			// on whichever side it converges fast.
			if (x < (a + 1.0) / (a + b + 2.0))
			{
				return bt * betacf(a, b, x) / a;
			}

			return 1.0 - bt * betacf(b, a, 1.0 - x) / b;
		}

		private static double betacf(double a, double b, double x)
		{
			double qab = a + b;
			double qap = a + 1.0;
			double qam = a - 1.0;
			double c = 1.0;
			double d = 1.0 - qab * x / qap;
			if (Math.Abs(d) < FloatingPointMinimum)
			{
				d = FloatingPointMinimum;
			}

			d = 1.0 / d;
			double h = d;
			for (int m = 1; m <= MaxIterations; m++)
			{
				int m2 = 2 * m;
				// Each iteration applies one even and one odd term of the fraction.
				double aa = m * (b - m) * x / ((qam + m2) * (a + m2));
				d = 1.0 + aa * d;
				if (Math.Abs(d) < FloatingPointMinimum)
				{
					d = FloatingPointMinimum;
				}

				c = 1.0 + aa / c;
				if (Math.Abs(c) < FloatingPointMinimum)
				{
					c = FloatingPointMinimum;
				}

				d = 1.0 / d;
				h *= d * c;
				aa = -(a + m) * (qab + m) * x / ((a + m2) * (qap + m2));
				d = 1.0 + aa * d;
				if (Math.Abs(d) < FloatingPointMinimum)
				{
					d = FloatingPointMinimum;
				}

				c = 1.0 + aa / c;
				if (Math.Abs(c) < FloatingPointMinimum)
				{
					c = FloatingPointMinimum;
				}

				d = 1.0 / d;
				double del = d * c;
				h *= del;
				if (Math.Abs(del - 1.0) < Epsilon)
				{
					return h;
				}
			}

			throw new InternalCalculationException("a or b too big, or MAXIT too small in betacf");
		}

		/// <summary>
		/// The complementary error function erfc(x) = 1 - erf(x).
		/// </summary>
		internal static double erffc(double x)
		{
			// Negative x gives 1 + P(0.5, x squared); x = 0 gives gammq(0.5, 0) = 1 - gser = 1.
			return x < 0.0 ? 1.0 + gammp(0.5, x * x) : gammq(0.5, x * x);
		}

		private static double gammp(double a, double x)
		{
			if (x < 0.0 || a <= 0.0)
			{
				throw new InternalCalculationException("Invalid arguments in routine gammp");
			}

			return x < a + 1.0 ? gser(a, x) : 1.0 - gcf(a, x);
		}
	}
}
