/*
 * Fits the straight line y = a + b·x. Its initial estimate is the closed-form least-squares line,
 * which the exponential and logarithmic models also reuse on transformed data.
 */
using System;
using Elteno.Dxp.Data.Computations.Internals.NR;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Computations.CurveFit {
	internal sealed class LinearCurveFitModel : CurveFitModel {
		private readonly CurveFitVariable[] curveFitVariables;

		public LinearCurveFitModel() {
			curveFitVariables = new CurveFitVariable[] {
				new CurveFitVariable("a"),
				new CurveFitVariable("b")
			};
			// Makes SolveWithWeights leave its Marquardt loop once the loop counter reaches 1, as
			// the starting estimate is already the least-squares line.
			LimitIterations = 1;
		}

		internal override CurveFitVariable[] CurveFitVariables {
			get {
				return this.curveFitVariables;
			}
		}

		internal override NR.mrqcofFUNCS MarquardtCoefficientsFunctions {
			get {
				return Linear;
			}
		}

		internal override string Expression {
			get {
				return this.curveFitVariables[0].Name + " + " + this.curveFitVariables[1].Name + "*x";
			}
		}

		internal override bool DoInitialEstimate(double[] xValues, double[] yValues, int count) {
			if (!AddErrorIfNotFittingAllParameters()) {
				return false;
			}
			//To calculate a line fit, the algorithm is not iterative, so we need to manually calculate.
			double sumOfProducts = 0.0;
			double sumOfSquaresX = 0.0;
			double sumX = 0.0;
			double sumY = 0.0;
			using (var xArray = new DoubleArrayFromPool(count, false))
			using (var yArray = new DoubleArrayFromPool(count, false)) {
				double[] xtemp = xArray.Array;
				double[] ytemp = yArray.Array;
				double[] outputParams = new double[this.curveFitVariables.Length + 1];
				outputParams[1] = 0.0;
				outputParams[2] = 0.0;
				for (int i = 1; i <= count; i++) {
					double tempX = xValues[i];
					double tempY = yValues[i];

					sumX += tempX;
					sumY += tempY;

					xtemp[i - 1] = tempX;
					ytemp[i - 1] = tempY;
				}
				double meanX = sumX / (double)count;
				double meanY = sumY / (double)count;
				for (int j = 0; j < count; j++) {
					double deltaX = xtemp[j] - meanX;
					double deltaY = ytemp[j] - meanY;
					sumOfProducts += deltaX * deltaY;
					sumOfSquaresX += deltaX * deltaX;
					xtemp[j] = deltaX;
					ytemp[j] = deltaY;
				}
				int index = count;
				double numerator = (double)index * sumOfProducts;
				double denominator = (double)index * sumOfSquaresX;
				// The denominator is zero when every x is equal or count is zero, since then no
				// slope exists.
				if (double.IsNaN(denominator) || denominator == 0.0) {
					AddError(new CurveFitError(Resources.CurveFitErrorCouldNotCalculate));
					return false;
				}
				// count cancels, so slope = Σ(dx·dy)/Σdx² and intercept = mean y − slope·mean x;
				// e.g. x = 1, 2, 3 and y = 2, 4, 6 give 4/2 = 2 and 4 − 2·2 = 0.
				outputParams[2] = numerator / denominator;
				outputParams[1] = sumY / (double)index - outputParams[2] * sumX / (double)index;
				this.curveFitVariables[0].InitialValue = outputParams[1];
				this.curveFitVariables[1].InitialValue = outputParams[2];
				return true;
			}
		}

		/// <summary>
		/// The derivatives are 1 for a and x for b, so the model is linear in its parameters.
		/// </summary>
		private static void Linear(double x, double[] a, out double yEstimate, double[] dyda, int ma) {
			yEstimate = a[1] + a[2] * x;
			dyda[1] = 1.0;
			dyda[2] = x;
		}
	}
}
