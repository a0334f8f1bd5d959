/*
 * Fits a polynomial of a chosen degree to 1-based x/y samples. The constructor creates one
 * coefficient per power, starting from a0, and builds the matching expression text.
 * DoInitialEstimate seeds those coefficients with a direct least-squares solve through LAPACK, and
 * MarquardtCoefficientsFunctions supplies the evaluator that the base model's iterative solver
 * uses to refine them. After a fit, DoFinalAdjustment checks a straight line; when the line fits
 * at least as well, it restarts from that line with every higher coefficient at zero. Evaluators
 * exist only for degrees 2 to 5.
 */
using System;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Computations.Internals.NR;
using Elteno.Dxp.Data.Computations.Internals;

namespace Elteno.Dxp.Data.Computations.CurveFit
{
	/// <summary>
	/// Polynomial curve fitting model.
	/// Expression: "a0 + a1x + a2x^2 + a3x^3..."
	/// </summary>
	internal sealed class PolynomialCurveFitModel : CurveFitModel
	{
		private readonly string expression;
		private readonly CurveFitVariable[] curveFitVariables;

		internal PolynomialCurveFitModel(int degrees) 
		{
			// Index i holds the coefficient of x^i, so a degree-n polynomial has n + 1
			// coefficients.
			this.curveFitVariables = new CurveFitVariable[degrees + 1];

			for (int i = 0; i < degrees + 1; i++)
			{
				this.curveFitVariables[i] = new CurveFitVariable("a" + i.ToString());
			}

			// The first two terms are written up front, so degree 2 gives "a0 + a1*x + a2*x^2" and
			// degree 1 gives only "a0 + a1*x".
			StringBuilder str = new StringBuilder("a0 + a1*x");
			for (int i = 2; i <= degrees; i++) 
			{
				str.Append(" + ");
				str.Append(this.CurveFitVariables[i].Name);
				str.Append("*x^" + i.ToString());
			}

			this.expression = str.ToString();
		}

		internal override CurveFitVariable[] CurveFitVariables
		{
			get
			{
				return this.curveFitVariables;
			}
		}

		internal override void DoFinalAdjustment(double[] xValues, double[] yValues, int count)
		{
			LinearCurveFitModel model = new LinearCurveFitModel();
			// The comparison is reached only when both the linear estimate and the linear solve
			// succeed; it then compares the line's squared error with this model's current one.
			if(model.DoInitialEstimate(xValues, yValues, count) && model.Solve(xValues, yValues, count) && model.SumOfSquaredError <= this.SumOfSquaredError)
			{
				// The line's two variables map onto a0 and a1 because those are the constant and x
				// terms of the polynomial.
				this.CurveFitVariables[0].InitialValue = model.CurveFitVariables[0].Value;
				this.CurveFitVariables[1].InitialValue = model.CurveFitVariables[1].Value;
				for(int i = 2; i < this.CurveFitVariables.Length; i++)
				{
					this.CurveFitVariables[i].InitialValue = 0.0;
				}
	
				// Earlier regression results are cleared and the re-solve is limited to a single
				// iteration starting from the line's coefficients.
				this.ClearRegressionParameters();
				this.LimitIterations = 1;
				this.Solve(xValues, yValues, count);
			}
		}

		internal override string Expression
		{
			get
			{
				return this.expression;
			}
		}

		#region Initial parameter estimate methods

		internal override bool DoInitialEstimate(double[] xValues, double[] yValues, int count) 
		{
			if (!this.AddErrorIfNotFittingAllParameters())
				return false;

			// NR routines index parameters from 1, so a[0] is left unused and a[i + 1] holds the
			// coefficient of x^i.
			double[] a = new double[this.CurveFitVariables.Length + 1];
			if (!this.CallLapack(xValues, yValues, count, a.Length, a))
			{
				return false;
			}

			for (int i = 0; i < this.CurveFitVariables.Length; i++)
			{
				this.CurveFitVariables[i].InitialValue = a[i + 1];
			}

			return true;
		}

		#endregion

		#region Parameters methods

		internal override NR.mrqcofFUNCS MarquardtCoefficientsFunctions
		{
			get
			{
				// Length is degree + 1, so case 3 is quadratic and case 6 is quintic; any other
				// count throws.
				switch (this.CurveFitVariables.Length)
				{
					case 3:
						return Polynomial2;
					case 4:
						return Polynomial3;
					case 5:
						return Polynomial4;
					case 6:
						return Polynomial5;
					default:
						throw new NotImplementedException();
				}
			}
		}

		/// <summary>
		/// Each dyda entry is the partial derivative for one coefficient, which for a polynomial is
		/// just the matching power of x and does not depend on a.
		/// </summary>
		private static void Polynomial2(double x, double[] a, out double yEstimate, double[] dyda, int ma)
		{
			double A = a[1];
			double B = a[2];
			double C = a[3];
			double xx = x * x;

			yEstimate = A + B * x + C * xx;

			dyda[1] = 1.0;
			dyda[2] = x;
			dyda[3] = xx;
		}

		private static void Polynomial3(double x, double[] a, out double yEstimate, double[] dyda, int ma)
		{
			double A = a[1];
			double B = a[2];
			double C = a[3];
			double D = a[4];

			double xx = x * x;
			double xxx = Math.Pow(x, 3);

			yEstimate = A + B * x + C * xx + D * xxx;

			dyda[1] = 1.0;
			dyda[2] = x;
			dyda[3] = xx;
			dyda[4] = xxx;
		}

		private static void Polynomial4(double x, double[] a, out double yEstimate, double[] dyda, int ma)
		{
			double A = a[1];
			double B = a[2];
			double C = a[3];
			double D = a[4];
			double E = a[5];

			double xx = x * x;
			double xxx = Math.Pow(x, 3);
			double xxxx = Math.Pow(x, 4);

			yEstimate = A + B * x + C * xx + D * xxx + E * xxxx;

			dyda[1] = 1.0;
			dyda[2] = x;
			dyda[3] = xx;
			dyda[4] = xxx;
			dyda[5] = xxxx;
		}

		private static void Polynomial5(double x, double[] a, out double yEstimate, double[] dyda, int ma)
		{
			double A = a[1];
			double B = a[2];
			double C = a[3];
			double D = a[4];
			double E = a[5];
			double F = a[6];

			double xx = x * x;
			double xxx = Math.Pow(x, 3);
			double xxxx = Math.Pow(x, 4);
			double xxxxx = Math.Pow(x, 5);

			yEstimate = A + B * x + C * xx + D * xxx + E * xxxx + F * xxxxx;

			dyda[1] = 1.0;
			dyda[2] = x;
			dyda[3] = xx;
			dyda[4] = xxx;
			dyda[5] = xxxx;
			dyda[6] = xxxxx;
		}


		#endregion

		/// <summary>
		/// Solves the overdetermined system V·c = y by least squares, where V holds the powers of
		/// the 1-based ax values, and writes c into a[1..ma-1].
		/// </summary>
		private bool CallLapack(double[] ax, double[] ay, int count, int ma, double[] a)
		{
			int m = count;
			// ma counts the unused slot a[0], so n is the number of coefficients.
			int n = ma - 1;
			int nrhs = 1;
			int lda = Math.Max(1, m);
			// Dgelsy uses the b buffer both for the m right-hand values and for the n solution
			// values, so it needs the larger of the two.
			int ldb = Math.Max(n, m);
			bool foundInvalidNumber = false;

			using (var aPool = new DoubleArrayFromPool(n * m, false))
			{
				var A = aPool.Array;

				// The fill is column-major: row j-1, column i sits at j-1 + i*m; with m = 4, point
				// 2 squared goes to index 1 + 2*4 = 9.
				for (int i = 0; i < n; i++)
				{
					if (foundInvalidNumber)
						break;

					for (int j = 1; j <= m; j++)
					{
						// A power that overflows or is NaN stops the fill, and the method then
						// falls through to zeroed coefficients.
						double tmp = Math.Pow(ax[j], i);
						if (Double.IsInfinity(tmp) || Double.IsNaN(tmp))
						{
							foundInvalidNumber = true;
							break;
						}
						else
						{
							A[j - 1 + i * m] = tmp;
						}
					}
				}

				if (!foundInvalidNumber)
				{
					using (var bPool = new DoubleArrayFromPool(ldb, false))
					{
						var x = bPool.Array;
						int info;

						// Iput the y values
						for (var i = 1; i <= m; i++)
						{
							x[i - 1] = ay[i];
						}

						// Variables to make lapack work... just defaults
						int lwork = -1;
						int[] jpvt = new int[n];

						for (int i = 0; i < n; i++)
						{
							// Zero marks every column as free to be pivoted.
							jpvt[i] = 0;              // init jpvt to zero
						}

						// Columns judged dependent below this threshold reduce the effective rank,
						// so repeated x values do not make the solve fail.
						var rcond = 1e-14;            // is machine dependent, anything below is treated as a zero
						int rank = -1;

						// Compute optimal size of work space.
						// Only runs step.
						double[] tmp1 = new double[1];
						// With lwork = -1, LAPACK only writes the optimal workspace size into
						// tmp1[0] and does not solve.
						Lapack.Dgelsy(m, n, nrhs, A, lda, x, ldb, jpvt,
							rcond, out rank, tmp1, lwork, out info);

						if (info != 0)
						{
							this.AddError(new CurveFitError(Elteno.Dxp.Data.Properties.Resources.CurveFitErrorCouldNotCalculate));
							return false;
						}

						lwork = (int)tmp1[0];  // Get optimal workspace size

						using (var workPool = new DoubleArrayFromPool(lwork, false))
						{
							var work = workPool.Array;

							// Solves the least equare
							Lapack.Dgelsy(m, n, nrhs, A, lda, x, ldb, jpvt,
								rcond, out rank, work, lwork, out info);

							// Solved OK
							if (info == 0)
							{
								for (int i = 0; i < n; i++)
								{
									// After the solve, the first n entries of x hold the
									// coefficients.
									a[i + 1] = x[i];
								}

								return true;
							}

							// A failed solve takes the same path as an invalid power.
							foundInvalidNumber = true;
						}
					}
				}
			}
				
			// In both cases the coefficients are set to zero and true is still returned, so only a
			// failed workspace query reports an error.
			if (foundInvalidNumber)
			{
				for (int i = 0; i < n; i++)
				{
					a[i + 1] = 0.0;
				}
			}

			return true;
		}
	}
}
