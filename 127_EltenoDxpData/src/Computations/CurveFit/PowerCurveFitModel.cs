/*
 * Fits y = a*x^b. DoInitialEstimate validates the data, then takes logarithms so the curve becomes
 * the line ln|y| = ln|a| + b·ln x, and uses a linear fit of that line for starting values. The
 * base model then refines a and b with the Power evaluator. Every x must be positive and all y
 * must share one sign.
 */
using System;
using Elteno.Dxp.Data.Computations.Internals.NR;

namespace Elteno.Dxp.Data.Computations.CurveFit
{
	/// <summary>
	/// Power curve fitting model.
	/// Expression: "a * [x]^b"
	/// </summary>
	internal sealed class PowerCurveFitModel : CurveFitModel
	{
		public const string VariableNameA = "a";
		public const string VariableNameB = "b";

		private readonly CurveFitVariable[] curveFitVariables;

		public PowerCurveFitModel() 
		{
			this.curveFitVariables = new CurveFitVariable[2];
			this.curveFitVariables[0] = new CurveFitVariable(VariableNameA);
			this.curveFitVariables[1] = new CurveFitVariable(VariableNameB);
		}

		internal override CurveFitVariable[] CurveFitVariables
		{
			get
			{
				return this.curveFitVariables;
			}
		}

		internal override NR.mrqcofFUNCS MarquardtCoefficientsFunctions
		{
			get
			{
				return Power;
			}
		}

		internal override string Expression
		{
			get
			{
				return this.CurveFitVariables[0].Name + "*x^" + this.CurveFitVariables[1].Name;
			}
		}

		private static void Power(double x, double[] a, out double yEstimate, double[] dyda, int ma)
		{
			// dyda[1] is x^b and dyda[2] is a·x^b·ln x, reusing yEstimate; ln x needs x > 0.
			double xb = Math.Pow(x, a[2]);
			yEstimate = a[1] * xb;
			dyda[1] = xb;
			dyda[2] = yEstimate * Math.Log(x);
		}

		#region Initial parameter estimate methods

		internal override bool DoInitialEstimate(double[] xValues, double[] yValues, int count)
		{
			if (!this.AddErrorIfNotFittingAllParameters())
				return false;

			for (int i = 1; i <= count; i++)
			{
				// The data is 1-based, and this check runs before any logarithm, since ln x is
				// undefined for x <= 0.
				if (xValues[i] <= 0)
				{
					this.AddError(new CurveFitError(Elteno.Dxp.Data.Properties.Resources.CurveFitErrorValuesMustBePostive));
					return false;
				}
			}

			bool isNegative;
			// A curve a*x^b keeps the sign of a for every positive x, so data whose sign changes
			// cannot be matched.
			if(HasMixedSigns(yValues, count, out isNegative))
			{
				this.AddError(new CurveFitError(Elteno.Dxp.Data.Properties.Resources.CurveFitErrorValueNotAllowed));
				return false;
			}

			using (var xValuesLogPoolObj = new DoubleArrayFromPool(count + 1, false))
			{
				double[] xValuesLog = xValuesLogPoolObj.Array;
				using (var yValuesLogPoolObj = new DoubleArrayFromPool(count + 1, false))
				{
					double[] yValuesLog = yValuesLogPoolObj.Array;

					for (int i = 1; i <= count; i++)
					{
						xValuesLog[i] = Math.Log(xValues[i]);
						// For negative data the logarithm is taken of -y, and the sign is restored
						// on a further down.
						if (!isNegative)
						{
							if (yValues[i] == 0)
							{
								this.AddError(new CurveFitError(Elteno.Dxp.Data.Properties.Resources.CurveFitErrorValueNotAllowed));
								return false;
							}

							yValuesLog[i] = Math.Log(yValues[i]);
						}
						else
						{
							yValuesLog[i] = Math.Log(-yValues[i]);
						}
					}
					LinearCurveFitModel model = new LinearCurveFitModel();
					model.DoInitialEstimate(xValuesLog, yValuesLog, count);

					// The line's variable 1 is the slope of ln y against ln x, which is b
					// directly; for example, points (1, 2) and (2, 8) give slope 2 and intercept
					// ln 2, so b = 2 and a = exp(ln 2) = 2.
					this.CurveFitVariables[1].InitialValue = model.CurveFitVariables[1].InitialValue;
					if (isNegative)
					{
						// Without an intercept estimate, a starts at -1 or 1 so that it keeps the
						// data's sign.
						this.CurveFitVariables[0].InitialValue = model.CurveFitVariables[0].InitialValue.HasValue ? -Math.Exp(model.CurveFitVariables[0].InitialValue.Value) : -1.0;
					}
					else
					{
						this.CurveFitVariables[0].InitialValue = model.CurveFitVariables[0].InitialValue.HasValue ? Math.Exp(model.CurveFitVariables[0].InitialValue.Value) : 1.0;
					}

					return true;
				}
			}
		}

		#endregion
	}
}
