/*
 * Fits a four-parameter logistic curve, y = min + (max - min)/(1 + (X50/x)^Hill), to positive x
 * values. The four CurveFitVariables hold min, max, Hill and X50 in that order, and that position
 * maps to the one-based Marquardt parameters a[1]..a[4]. DoInitialEstimate rejects flat or
 * non-positive data. GetInitialEstimates then derives starting values from the widened y range and
 * from medians of point-by-point inversions of the curve, refining Hill and X50 while the sum of
 * squared errors falls. LogisticRegression supplies the value and gradient to the Marquardt step,
 * and DoFinalAdjustment afterwards puts min below max without changing the curve.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Data.Computations.Internals.NR;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Computations.CurveFit
{
    internal sealed class LogisticRegressionCurveFitModel : CurveFitModel
    {
        public const string VariableNameMin = "min";
        public const string VariableNameMax = "max";
        public const string VariableNameHill = "Hill";
        public const string VariableNameX50 = "X50";
        /// <summary>
        /// Index 0..3 is min, max, Hill, X50, and every member reads the variables by these
        /// positions; index k corresponds to Marquardt parameter a[k + 1].
        /// </summary>
        private readonly CurveFitVariable[] curveFitVariables;

        public LogisticRegressionCurveFitModel()
        {
            this.curveFitVariables = new[]
                                         {
                                             new CurveFitVariable(
                                                 VariableNameMin,
                                                 Resources.LogisticRegressionVariableMinDescription),
                                             new CurveFitVariable(
                                                 VariableNameMax,
                                                 Resources.LogisticRegressionVariableMaxDescription),
                                             new CurveFitVariable(
                                                 VariableNameHill,
                                                 Resources.LogisticRegressionVariableHillDescription),
                                             new CurveFitVariable(
                                                 VariableNameX50,
                                                 Resources.LogisticRegressionVariableX50Description)
                                         };
        }

        #region CurveFitModel members

        internal override CurveFitVariable[] CurveFitVariables => this.curveFitVariables;

        /// <summary>
        /// A value fixes min by marking the variable constant, and null frees it again; the getter
        /// returns null whenever min is free, even if an initial value is stored.
        /// </summary>
        public double? FixedMin
        {
            get { return this.CurveFitVariables[0].IsConstant ? this.CurveFitVariables[0].InitialValue : null; }
            set
            {
                this.CurveFitVariables[0].InitialValue = value;
                this.CurveFitVariables[0].IsConstant = value.HasValue;
            }
        }

        /// <summary>
        /// Same contract as FixedMin, applied to max at index 1.
        /// </summary>
        public double? FixedMax
        {
            get { return this.CurveFitVariables[1].IsConstant ? this.CurveFitVariables[1].InitialValue : null; }
            set
            {
                this.CurveFitVariables[1].InitialValue = value;
                this.CurveFitVariables[1].IsConstant = value.HasValue;
            }
        }

        /// <summary>
        /// Swapping min and max while negating Hill leaves the curve unchanged, since (X50/x)^-Hill
        /// inverts the power term. For example, min 100, max 0, Hill 1 at x = 2*X50 gives 100 -
        /// 100/1.5 = 33.3, and min 0, max 100, Hill -1 gives 100/3 = 33.3.
        /// </summary>
        internal override void DoFinalAdjustment(double[] xValues, double[] yValues, int count)
        {
            // We always want MinSignal to be smaller than MaxSignal
            var min = this.CurveFitVariables[0].Value;
            var max = this.CurveFitVariables[1].Value;
            if (min > max)
            {
                var temp = this.CurveFitVariables[0].Value;
                this.CurveFitVariables[0].Value = this.CurveFitVariables[1].Value;
                this.CurveFitVariables[1].Value = temp;
                this.CurveFitVariables[2].Value = -this.CurveFitVariables[2].Value;
            }
        }

        internal override bool DoInitialEstimate(double[] xValues, double[] yValues, int count)
        {
            // Stops when AddErrorIfAllEqual returns false.
            if (!this.AddErrorIfAllEqual(yValues, count))
            {
                return false;
            }

            // The input arrays are one-based (1..count). Every x must be positive because the
            // model divides by x and the estimator takes ln(c/x).
            for (int i = 1; i <= count; i++)
            {
                if (xValues[i] <= 0.0)
                {
                    this.AddError(new CurveFitError(Resources.CurveFitErrorValuesMustBePostive));
                    return false;
                }
            }

            // Both arrays are indexed 1..4. An isIncluded value of 0 makes GetInitialEstimates
            // keep the incoming min or max.
            var isIncluded = this.GetIsIncluded();
            var regParams = this.GetRegressionParameters();

            // The estimator works on zero-based copies in pooled buffers. These buffers are
            // released when the using blocks end, so no reference to locals or result may outlive
            // them.
            using (var alloc1 = new DoubleArrayFromPool(count, false))
            {
                double[] locals = alloc1.Array;
                using (var alloc2 = new DoubleArrayFromPool(count, false))
                {
                    double[] result = alloc2.Array;
                    for (int i = 1; i <= count; i++)
                    {
                        locals[i - 1] = xValues[i];
                    }

                    for (int i = 1; i <= count; i++)
                    {
                        result[i - 1] = yValues[i];
                    }

                    // Slot 0 is unused, so this array lines up with the one-based regParams. Min
                    // and max are seeded from regParams so that fixed values survive the ref
                    // calls.
                    var initEstimates = new double[5];
                    for (int i = 1; i <= 4; i++)
                    {
                        initEstimates[i] = regParams[i];
                    }

                    if (!GetInitialEstimates(locals, result, count, ref initEstimates[1], ref initEstimates[2], out initEstimates[3], out initEstimates[4], isIncluded))
                    {
                        return false;
                    }

                    // Only non-constant parameters receive the new estimate, both in regParams and
                    // as the variable's InitialValue.
                    for (int i = 1; i <= 4; i++)
                    {
                        //if 1 == isIncluded[i] (does not represent a constant value)
                        //then update the regParams estimation
                        if (1 == isIncluded[i])
                        {
                            regParams[i] = initEstimates[i];
                            this.CurveFitVariables[i - 1].InitialValue = regParams[i];
                        }
                    }

                    return true;
                }
            }
        }

        /// <summary>
        /// With the default names this yields min + (max - min)/(1 + (Power(X50/x, Hill))).
        /// </summary>
        internal override string Expression
        {
            get
            {
                var cfv = this.CurveFitVariables;
                var ls1 = cfv[0].Name;
                var ls2 = cfv[1].Name;
                var ph = cfv[2].Name;
                var x50 = cfv[3].Name;
                var sb = new StringBuilder();
                sb.Append(ls1);
                sb.Append(" + (");
                sb.Append(ls2);
                sb.Append(" - ");
                sb.Append(ls1);
                sb.Append(")/(1 + (Power(");
                sb.Append(x50);
                sb.Append("/x");
                sb.Append(", ");
                sb.Append(ph);
                sb.Append(")))");
                return sb.ToString();
            }
        }

        internal override NR.mrqcofFUNCS MarquardtCoefficientsFunctions => this.LogisticRegression;

        #endregion

        /// <summary>
        /// a is one-based: a[1] min, a[2] max, a[3] Hill, a[4] X50. With p = (X50/x)^Hill, y = min
        /// + (max - min)/(1 + p), and dyda receives the partial derivatives in the same slots.
        /// </summary>
        private void LogisticRegression(double x, double[] a, out double yEstimate, double[] dyda, int ma)
        {
            //ls1 = a[1]
            //ls2 = a[2]
            //ph = a[3]
            //x50 = a[4]
            var ls1 = a[1];
            var ls2 = a[2];
            var ph = a[3];
            // A non-positive X50 is overwritten with 1e-300 in the caller's own parameter array.
            // This keeps Math.Pow away from a negative base, which yields NaN for non-integer
            // Hill, and keeps Math.Log away from a non-positive argument.
            if (a[4] <= 0.0)
            {
                a[4] = 1e-300;
            }

            var temp1 = a[4];
            var pow = Math.Pow(temp1 / x, ph);
            var opow = 1 + pow;
            var oopow = 1 / opow;

            yEstimate = ls1 + (ls2 - ls1) * oopow;

            //ls1 deriv
            dyda[1] = 1 - oopow;

            //ls2 deriv
            dyda[2] = oopow;

            //ph (hill) deriv
            var temp = 1 / (opow * opow);

            var temp2 = 1 / temp1;

            // Because dp/dHill = p*ln(X50/x), dy/dHill = (max - min)*p*ln(x/X50)/(1 + p)^2. The
            // X50 line below uses dp/dX50 = Hill*p/X50.
            dyda[3] = (ls2 - ls1) * temp * Math.Log(x * temp2) * pow;

            //x50 deriv
            dyda[4] = (ls1 - ls2) * temp * ph * temp2 * pow;
        }

        /// <summary>
        /// The value arrays are zero-based and ia is one-based. For min a and max b, (b - y)/(y -
        /// a) = (X50/x)^Hill, so each point yields one Hill for a known X50 and one X50 for a known
        /// Hill; medians of these resist outliers.
        /// </summary>
        private static bool GetInitialEstimates(double[] xValuesZeroBased, double[] yValuesZeroBased, int count, ref double pdMinInit, ref double pdMaxInit, out double pdHillInit, out double pdX50Init, int[] ia)
        {
            double a, b, c, d;

            using (var alloc = new DoubleArrayFromPool(count, false))
            {
                var temporaryYValuesZeroBased = alloc.Array;
                for (long i = 0L; i < count; i++)
                {
                    temporaryYValuesZeroBased[i] = yValuesZeroBased[i];
                }

                // Sorting a copy keeps the caller's y order, which the loops below need to pair
                // each y with its x.
                MySort(temporaryYValuesZeroBased, 0, count);
                a = temporaryYValuesZeroBased[0];
                // The range is then widened by 1% of the spread, b first and then a using the new
                // b. For y from 0 to 100 this gives b = 101 and a = -1.01, so unless fixed values
                // replace them, every y lies strictly inside (a, b).
                b = temporaryYValuesZeroBased[count - 1];

                //Don't choose the bottom of the up-curve as LSigMinInit
                b += 0.01 * (b - a);

                //Don't choose the top of the down-curve as LSigMaxInit
                a -= 0.01 * (b - a);

                if (ia[1] == 0)
                {
                    a = pdMinInit;
                }

                if (ia[2] == 0)
                {
                    b = pdMaxInit;
                }
            }

            //use the median of x as Init_X50
            using (var xmedian = new MedianCalculator(count, 1.0))
            {
                // The first X50 guess is the median x, defaulting to 1.0; x values 1, 2, 4, 8 give
                // 4.
                for (long i = 0L; i < count; i++)
                {
                    xmedian.AddValue(xValuesZeroBased[i]);
                }

                c = xmedian.GetMedian();
            }

            // The Hill guess per point is ln((b - y)/(y - a))/ln(c/x). For example, a 0, b 100, c
            // 10 and point x 5, y 20 give ln(4)/ln(2) = 2.
            using (var hillMedianCalculator = new MedianCalculator(count, 0.0))
            {
                for (long nx = 0L; nx < count; nx++)
                {
                    var ny = yValuesZeroBased[nx];
                    var x = xValuesZeroBased[nx];
                    // A y outside (a, b), possible with fixed min or max, makes Math.Max clamp to
                    // 0 and the log infinite. Infinities enter the median, while NaN from 0/0 is
                    // dropped by AddValue.
                    var top = Math.Log(Math.Max(b - ny, 0.0) / Math.Max(ny - a, 0.0));
                    var bottom = Math.Log(c / x);
                    // A point with x equal to c gives ln(c/x) = 0 and is skipped rather than
                    // divided by.
                    if (bottom != 0.0)
                    {
                        hillMedianCalculator.AddValue(top / bottom);
                    }
                }

                d = hillMedianCalculator.GetMedian();
            }

            // The refined X50 is the median of x*((b - y)/(y - a))^(1/d); in the example,
            // 5*4^(1/2) = 10. If every term is NaN, the median x is kept.
            using (var x50MedianCalculator = new MedianCalculator(count, c))
            {
                for (long i = 0L; i < count; i++)
                {
                    var y = yValuesZeroBased[i];
                    var x = xValuesZeroBased[i] * Math.Pow(Math.Max(b - y, 0.0) / Math.Max(0.0, y - a), 1.0 / d);
                    x50MedianCalculator.AddValue(x);
                }

                c = x50MedianCalculator.GetMedian();
            }

            var args = new double[4];
            args[0] = a;
            args[1] = b;
            // Up to 100 rounds are run, with a and b fixed throughout. Each round scores the
            // current (d, c), recomputes Hill from the current c and X50 from the current d, and
            // keeps the new pair only if its squared error is strictly lower.
            for (long i = 0L; i < 100L; i++)
            {
                args[2] = d;
                args[3] = c;
                var functionEvaluator = GetEvaluator();
                var currentSumOfSquaredErrors = CalculateQSumError(functionEvaluator, xValuesZeroBased, yValuesZeroBased, count, args);
                double newHillEstimate;
                using (var hillMedianCalculator = new MedianCalculator(count, d))
                {
                    for (long nx = 0L; nx < count; nx++)
                    {
                        var ny = yValuesZeroBased[nx];
                        var nl = xValuesZeroBased[nx];
                        var lhs = Math.Log(Math.Max(b - ny, 0.0) / Math.Max(0.0, ny - a));
                        var rhs = Math.Log(c / nl);
                        if (rhs != 0.0)
                        {
                            hillMedianCalculator.AddValue(lhs / rhs);
                        }
                    }

                    newHillEstimate = hillMedianCalculator.GetMedian();
                }

                double newX50Estimate;
                using (var x50MedianCalculator = new MedianCalculator(count, c))
                {
                    for (long j = 0L; j < count; j++)
                    {
                        var y = yValuesZeroBased[j];
                        var x = xValuesZeroBased[j] * Math.Pow(Math.Max(b - y, 0.0) / Math.Max(y - a, 0.0), 1.0 / d);
                        x50MedianCalculator.AddValue(x);
                    }

                    newX50Estimate = x50MedianCalculator.GetMedian();
                }

                args[2] = newHillEstimate;
                args[3] = newX50Estimate;
                var newSumOfSquaredErrors = CalculateQSumError(functionEvaluator, xValuesZeroBased, yValuesZeroBased, count, args);
                // An equal or higher error ends the search with the previous pair, so the returned
                // Hill and X50 never fit worse than the first estimate.
                if (newSumOfSquaredErrors >= currentSumOfSquaredErrors)
                {
                    break;
                }

                d = newHillEstimate;
                c = newX50Estimate;
            }

            pdMinInit = a;
            pdMaxInit = b;
            pdHillInit = d;
            pdX50Init = c;
            return true;
        }

        /// <summary>
        /// Sorts count elements from index in place, in ascending order.
        /// </summary>
        internal static void MySort(double[] valuesZeroBased, int index, int count)
        {
            Sorter.Sort(valuesZeroBased, index, count, Comparer<double>.Default, default(SorterPolicy));
        }

        /// <summary>
        /// Get evaluation function
        /// </summary>
        private static FunctionEvaluator GetEvaluator()
        {
            // Evaluates the same curve as LogisticRegression, but with zero-based parameters [min,
            // max, Hill, X50]. Success is always reported.
            return (double[] parameters, double xValue, out double estimate, out bool success) =>
                       {
                           var min = parameters[0];
                           var max = parameters[1];
                           var hill = parameters[2];
                           var x50 = parameters[3];
                           estimate = min + (max - min) / (1.0 + Math.Pow(x50 / xValue, hill));
                           success = true;
                       };
        }

        /// <summary>
        /// Sums the squared residuals over the first count points, passing each evaluation's
        /// success flag to Robustness.Validate.
        /// </summary>
        private static double CalculateQSumError(FunctionEvaluator functionEvaluator, double[] xValuesZeroBased, double[] yValuesZeroBased, int count, double[] parametersZeroBased)
        {
            Robustness.ValidateArgumentNotNull(nameof(functionEvaluator), functionEvaluator);

            //use sum of the squared error to evaluate the curve
            double estimate = 0, sumSquaredError = 0;
            bool success;
            for (long i = 0L; i < count; i++)
            {
                double xVal = xValuesZeroBased[i];
                double yVal = yValuesZeroBased[i];

                functionEvaluator(parametersZeroBased, xVal, out estimate, out success);

                Robustness.Validate(success, "Could not evaluate logistic function");

                sumSquaredError += (estimate - yVal) * (estimate - yVal);
            }

            return sumSquaredError;
        }

        private delegate void FunctionEvaluator(double[] parameters, double x, out double estimate, out bool success);

        /// <summary>
        /// Median helper over a pooled buffer sized at construction; callers add at most one value
        /// per point and dispose it to release the buffer.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal class MedianCalculator : IDisposable
        {
            private readonly DoubleArrayFromPool valuesAlloc;
            private double[] valuesZeroBased;
            private int count;
            private readonly double defaultValue;
            private bool isDisposed;

            private MedianCalculator()
            {
                this.isDisposed = false;
                this.count = 0;
                this.valuesAlloc = null;
            }

            public MedianCalculator(int nReserve, double defaultValue) : this()
            {
                this.valuesAlloc = new DoubleArrayFromPool(nReserve, false);
                this.valuesZeroBased = this.valuesAlloc.Array;
                this.defaultValue = defaultValue;
            }

            public void AddValue(double value)
            {
                // NaN values are ignored and not counted, while infinities are kept and sort to
                // the ends.
                if (double.IsNaN(value))
                {
                    return;
                }

                this.valuesZeroBased[this.count++] = value;
            }

            /// <summary>
            /// Returns defaultValue when nothing was added, which lets callers fall back to an
            /// earlier estimate.
            /// </summary>
            public double GetMedian()
            {
                if (this.count == 0)
                {
                    return this.defaultValue;
                }

                LogisticRegressionCurveFitModel.MySort(this.valuesZeroBased, 0, this.count);
                // For an even count this takes the upper of the two middle values: 3, 1, 2, 5
                // sorts to 1, 2, 3, 5 and returns 3.
                return this.valuesZeroBased[this.count / 2];
            }

            /// <summary>
            /// Releases the buffer only once, no matter how often Dispose is called.
            /// </summary>
            public void Dispose()
            {
                if (!this.isDisposed && this.valuesAlloc != null)
                {
                    this.valuesAlloc.Dispose();
                    this.valuesZeroBased = null;
                    this.isDisposed = true;
                }
            }
        }
    }
}
