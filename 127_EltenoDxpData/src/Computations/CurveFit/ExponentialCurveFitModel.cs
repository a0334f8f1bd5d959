/*
 * Fits y = a·e^(b·x). The initial estimate takes logs of y, fits a straight line to them with a
 * LinearCurveFitModel, and turns that line's intercept and slope back into a and b. CurveFitModel
 * then refines both parameters with the Marquardt solver through the Exponential delegate.
 */
using Elteno.Dxp.Data.Computations.Internals.NR;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CurveFit {
	internal sealed class ExponentialCurveFitModel : CurveFitModel {
		public const string VariableNameA = "a";
		public const string VariableNameB = "b";

		private readonly CurveFitVariable[] curveFitVariables;

		public ExponentialCurveFitModel() {
			curveFitVariables = new CurveFitVariable[] {
				new CurveFitVariable(VariableNameA),
				new CurveFitVariable(VariableNameB)
			};
		}
		internal override NR.mrqcofFUNCS MarquardtCoefficientsFunctions {
			get {
				return Exponential;
			}
		}

		internal override string Expression {
			get {
				return CurveFitVariables[0].Name + "*Exp(" + CurveFitVariables[1].Name + "*x)";
			}
		}

		internal override CurveFitVariable[] CurveFitVariables {
			get {
				return curveFitVariables;
			}
		}

		internal override bool DoInitialEstimate(double[] xValues, double[] yValues, int count) {
			if (!AddErrorIfNotFittingAllParameters()) {
				return false;
			}
			bool negative;
			// HasMixedSigns also returns true on any zero y, so only data whose y are all positive
			// or all negative pass; negative then says which, and the log below is taken of |y|.
			if (HasMixedSigns(yValues, count, out negative)) {
				AddError(new CurveFitError(Resources.CurveFitErrorValueNotAllowed));
				return false;
			}
			using (var logYValues = new DoubleArrayFromPool(count + 1, false)) {
				var yValuesLn = logYValues.Array;
				for (int i = 1; i <= count; i++) {
					double y = yValues[i];
					yValuesLn[i] = negative ? System.Math.Log(-y) : System.Math.Log(y);
				}

				// Do an initial linear regression

				// Create a new list
				var linearRegress = new LinearCurveFitModel();
				linearRegress.DoInitialEstimate(xValues, yValuesLn, count);

				CurveFitVariables[1].InitialValue = linearRegress.CurveFitVariables[1].InitialValue;
				// ln|y| = ln|a| + b·x, so b is the line's slope and a is e^intercept with y's sign
				// restored; e.g. y = 2, 4, 8 at x = 1, 2, 3 gives slope 0.693 and intercept 0, so
				// a = 1 and b ≈ 0.693.
				CurveFitVariables[0].InitialValue = negative ? -System.Math.Exp((double)linearRegress.CurveFitVariables[0].InitialValue) : System.Math.Exp((double)linearRegress.CurveFitVariables[0].InitialValue);
				return true;
			}
		}

		/// <summary>
		/// Fills dyda with ∂y/∂a = e^(b·x) and ∂y/∂b = a·x·e^(b·x), indexed one-based like a.
		/// </summary>
		private void Exponential(double x, double[] a, out double yEstimate, double[] dyda, int ma) {

			double e = System.Math.Exp(a[2] * x);
			yEstimate = a[1] * e;
			dyda[1] = e;
			dyda[2] = a[1] * x * e;
		}
	}
}
