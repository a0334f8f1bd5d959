/*
 * Fits the logistic curve on log-scale x, y = min + (max - min)/(1 + 10^(Hill*(LoggedX50 - x))),
 * with min, max, Hill and LoggedX50 at indices 0..3 and Marquardt parameters a[1]..a[4].
 * DoInitialEstimate(CurveFitData) uses HelperEvaluator to widen the y range and take the median x
 * as the first LoggedX50. It then alternately refines LoggedX50 and Hill from point-by-point
 * inversions while the squared error falls. LogisticRegressionOnLoggexX supplies the value and
 * gradient for the fit. DoFinalAdjustment(CurveFitData) refits the data with
 * LogisticRegressionCurveFitModel on 10^x; if that fit's R squared is higher, it reseeds and
 * re-solves this model, and it finally puts min below max.
 */
using System;
using System.Globalization;
using System.Text;
using Elteno.Dxp.Data.Computations.Internals.NR;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Computations.CurveFit
{
    internal sealed class LogisticRegressionLoggedXCurveFitModel : CurveFitModel
    {
        public const string VariableNameMin = "min";
        public const string VariableNameMax = "max";
        public const string VariableNameHill = "Hill";
        /// <summary>
        /// LoggedX50 is the log10 of the non-logged model's X50, since 10^(Hill*(LoggedX50 - log10
        /// x)) = (10^LoggedX50/x)^Hill.
        /// </summary>
        public const string VariableNameX50 = "LoggedX50";
        private readonly CurveFitVariable[] curveFitVariables;

        public LogisticRegressionLoggedXCurveFitModel()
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
                                                 Resources.LogisticRegressionVariableLoggedX50Description)
                                         };
        }

        #region CurveFitModel members

        internal override CurveFitVariable[] CurveFitVariables => this.curveFitVariables;

        /// <summary>
        /// Same contract as LogisticRegressionCurveFitModel.FixedMin: a value marks min constant,
        /// and null frees it.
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
        /// Runs on this model's fitted values. The comparison model receives fixed min and max as
        /// fixed values, and the free ones are seeded from this fit.
        /// </summary>
        internal override void DoFinalAdjustment(CurveFitData data)
        {
            //Check solution quality against logistic regression model before adjusting
            var logisticRegression = new LogisticRegressionCurveFitModel();
            logisticRegression.FixedMin = this.FixedMin;
            logisticRegression.FixedMax = this.FixedMax;

            if (!logisticRegression.FixedMin.HasValue)
            {
                logisticRegression.CurveFitVariables[0].InitialValue = this.CurveFitVariables[0].Value;
            }

            if (!logisticRegression.FixedMax.HasValue)
            {
                logisticRegression.CurveFitVariables[1].InitialValue = this.CurveFitVariables[1].Value;
            }

            logisticRegression.CurveFitVariables[2].InitialValue = this.CurveFitVariables[2].Value;
            // LoggedX50 2 becomes an X50 of 100; Hill carries over unchanged.
            logisticRegression.CurveFitVariables[3].InitialValue = Math.Pow(10.0, this.CurveFitVariables[3].Value);
            double[] xValues;
            double[] yValues;
            // Returns the count; the arrays are read at indices 1..count.
            var count = data.GetValidValues(out xValues, out yValues);
            var exponentResults = true;
            // The extra slot keeps exponentValues one-based like xValues and yValues.
            using (var alloc = new DoubleArrayFromPool(count + 1, false))
            {
                double[] exponentValues = alloc.Array;
                for (int i = 1; i <= count && exponentResults; i++)
                {
                    exponentValues[i] = Math.Pow(10.0, xValues[i]);
                    // 10^x underflows to 0 for very negative x, and a NaN x fails the test as
                    // well. Because the comparison model requires positive x, the comparison is
                    // then skipped.
                    exponentResults = exponentValues[i] > 0.0;
                }

                // The comparison fit is used only if it solves and its R squared beats this fit's.
                if (exponentResults
                    && logisticRegression.Solve(exponentValues, yValues, count)
                    && logisticRegression.RSquared > this.RSquared)
                {
                    if (!this.FixedMin.HasValue)
                    {
                        this.CurveFitVariables[0].InitialValue = logisticRegression.CurveFitVariables[0].Value;
                    }

                    if (!this.FixedMax.HasValue)
                    {
                        this.CurveFitVariables[1].InitialValue = logisticRegression.CurveFitVariables[1].Value;
                    }

                    this.CurveFitVariables[2].InitialValue = logisticRegression.CurveFitVariables[2].Value;
                    // Converts back to log scale: an X50 of 100 becomes a LoggedX50 of 2.
                    this.CurveFitVariables[3].InitialValue = Math.Log10(logisticRegression.CurveFitVariables[3].Value);
                    // The stored regression parameters are cleared before solving again on the
                    // original logged x, starting from the new initial values.
                    this.ClearRegressionParameters();
                    Solve(xValues, yValues, count);
                }
            }

            // We always want MinSignal to be smaller than MaxSignal
            var min = this.CurveFitVariables[0].Value;
            var max = this.CurveFitVariables[1].Value;
            // Swapping min and max and negating Hill gives the same curve, because negating Hill
            // inverts the power term. This runs whether or not the refit was taken.
            if (min > max)
            {
                var temp = this.CurveFitVariables[0].Value;
                this.CurveFitVariables[0].Value = this.CurveFitVariables[1].Value;
                this.CurveFitVariables[1].Value = temp;
                this.CurveFitVariables[2].Value = -this.CurveFitVariables[2].Value;
            }
        }

        /// <summary>
        /// Does nothing; this model adjusts in the CurveFitData overload.
        /// </summary>
        internal override void DoFinalAdjustment(double[] xValues, double[] yValues, int count)
        {
        }

        /// <summary>
        /// Records an error for flat y data or for an unscorable starting estimate. Otherwise it
        /// sets all four initial values, skipping fixed min and max.
        /// </summary>
        internal override bool DoInitialEstimate(CurveFitData data)
        {
            double[] xValues;
            double[] yValues;
            int count = data.GetValidValues(out xValues, out yValues);
            if (!this.AddErrorIfAllEqual(yValues, count))
            {
                return false;
            }

            // These NaN placeholders are filled by the helper. Min and max are set once, and only
            // LoggedX50 and Hill are refined afterwards.
            var minInit = DataValue.Create(double.NaN);
            var maxInit = DataValue.Create(double.NaN);
            var x50Init = DataValue.Create(double.NaN);
            var hillInit = DataValue.Create(double.NaN);

            // The order matters: CalculateHillEstimate reads x50Init, so CalculateX50Init must run
            // first.
            var helperEvaluator = new HelperEvaluator(count);
            helperEvaluator.CalculateAInit(minInit, yValues);
            helperEvaluator.CalculateBInit(maxInit, yValues);
            helperEvaluator.CalculateX50Init(x50Init, xValues);
            helperEvaluator.CalculateHillEstimate(hillInit, x50Init, xValues, yValues);
            //sum of square error for initial params
            var isseInit = DataValue.Create(double.NaN);

            helperEvaluator.CalculateSSQ(isseInit, xValues, yValues, minInit, maxInit, x50Init, hillInit);
            var converged = false;
            // The working copies are overwritten each round, while x50Init, hillInit and isseInit
            // keep the best pair so far.
            var x50ToUse = x50Init.Clone();
            var hillToUse = hillInit.Clone();
            var currIsse = DataValue.Create(double.NaN);

            //Update x50 and Hill est and only keep going while we improve our best fit...
            for (var i = 0; !converged && i < 100; i++)
            {
                // Each round, at most 100 in all, computes LoggedX50 from the current Hill, then
                // Hill from that new LoggedX50, and then scores the pair.
                helperEvaluator.CalculateX50(x50ToUse, xValues, yValues, minInit, maxInit, hillToUse);
                helperEvaluator.CalculateHillEstimate(hillToUse, x50ToUse, xValues, yValues);
                helperEvaluator.CalculateSSQ(currIsse, xValues, yValues, minInit, maxInit, x50ToUse, hillToUse);

                // Stops without updating when either sum has no valid value.
                if (!currIsse.HasValidValue || !isseInit.HasValidValue)
                {
                    break;
                }

                // A round without a strict improvement counts as converged, and the last better
                // pair remains in x50Init and hillInit.
                converged = Convert.ToDouble(currIsse.ValidValue, NumberFormatInfo.InvariantInfo) >= Convert.ToDouble(isseInit.ValidValue, NumberFormatInfo.InvariantInfo);

                if (!converged)
                {
                    x50Init = (DataValue<double>)x50ToUse.Clone();
                    hillInit = (DataValue<double>)hillToUse.Clone();
                    isseInit = (DataValue<double>)currIsse.Clone();
                }
            }

            // An invalid isseInit here means not even the starting estimate could be scored.
            if (!isseInit.HasValidValue)
            {
                base.AddError(new CurveFitError(Resources.CurveFitErrorCouldNotCalculate));
                return false;
            }

            if (!this.FixedMin.HasValue)
            {
                this.CurveFitVariables[0].InitialValue = Convert.ToDouble(minInit.ValidValue, NumberFormatInfo.InvariantInfo);
            }

            if (!this.FixedMax.HasValue)
            {
                this.CurveFitVariables[1].InitialValue = Convert.ToDouble(maxInit.ValidValue, NumberFormatInfo.InvariantInfo);
            }

            this.CurveFitVariables[2].InitialValue = (double?)hillInit.ValidValue;
            this.CurveFitVariables[3].InitialValue = (double?)x50Init.ValidValue;
            return this.HasErrors == false;
        }

        /// <summary>
        /// Performs no estimation and only reports whether errors are already recorded.
        /// </summary>
        internal override bool DoInitialEstimate(double[] xValues, double[] yValues, int count)
        {
            return this.HasErrors == false;
        }

        /// <summary>
        /// With the default names this yields min + (max - min)/(1 + Power(10, Hill*(LoggedX50 -
        /// x))).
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
                sb.Append(")/(1 + Power(10, " + ph + "*(");
                sb.Append(x50);
                sb.Append(" - x");
                sb.Append(")))");
                return sb.ToString();
            }
        }

        internal override NR.mrqcofFUNCS MarquardtCoefficientsFunctions => LogisticRegressionOnLoggexX;

        #endregion

        /// <summary>
        /// a is one-based: a[1] min, a[2] max, a[3] Hill, a[4] LoggedX50. With p =
        /// 10^(Hill*(LoggedX50 - x)), y = min + (max - min)/(1 + p). The min slot uses p/(1 + p),
        /// which equals 1 - 1/(1 + p).
        /// </summary>
        private static void LogisticRegressionOnLoggexX(double x, double[] a, out double yEstimate, double[] dyda, int ma)
        {
            var min = a[1];
            var max = a[2];
            var hill = a[3];
            var x50 = a[4];
            var pow = Math.Pow(10.0, hill * (x50 - x));
            var opow = 1 + pow;
            var oopow = 1 / opow;

            //eval
            yEstimate = min + (max - min) * oopow;

            //min Prime
            dyda[1] = pow * oopow;

            //max Prime
            dyda[2] = oopow;

            // dp/dHill = ln10*(LoggedX50 - x)*p and dp/dLoggedX50 = ln10*Hill*p. Both reach y
            // through -(max - min)/(1 + p)^2, which gives the two lines below.
            var temp = LN10 * pow / (opow * opow);

            //Hill Prime
            dyda[3] = (max - min) * temp * (x - x50);

            //LoggedX50 Prime
            dyda[4] = (min - max) * temp * hill;
        }

        /// <summary>
        /// ln 10, the factor from differentiating 10^u.
        /// </summary>
        private static readonly double LN10 = Math.Log(10.0);

        /// <summary>
        /// Helper class for estimating a Loggex X curve.
        /// To avoid heavy parameter overhead, store common calculation criteria in this class (like cnt)
        /// </summary>
        private class HelperEvaluator
        {
            /// <summary>
            /// Number of points; the arrays are read at indices 1..count.
            /// </summary>
            private readonly int count;
            /// <summary>
            /// These values are cached on first use, so every call on one helper must pass the same
            /// arrays.
            /// </summary>
            private double? yMin;
            private double? yMax;
            private double? x50Init;

            /// <summary>
            /// Setting up calculation
            /// </summary>
            /// <param name="count">Number of elements in xValues and yValues</param>
            public HelperEvaluator(int count)
            {
                this.count = count;
            }

            /// <summary>
            /// Logex X curve minimum estimate
            /// </summary>
            internal void CalculateAInit(DataValue aInit, double[] yValues)
            {
                aInit.ValidValue = GetMin(yValues);
            }

            /// <summary>
            /// Logex X curve maximum estimate
            /// </summary>
            internal void CalculateBInit(DataValue bInit, double[] yValues)
            {
                bInit.ValidValue = GetMax(yValues);
            }

            private double GetMin(double[] values)
            {
                if (!this.yMin.HasValue)
                {
                    PopulateMinAndMax(values);
                }

                return this.yMin.Value;
            }

            private double GetMax(double[] values)
            {
                if (!this.yMax.HasValue)
                {
                    PopulateMinAndMax(values);
                }

                return this.yMax.Value;
            }

            /// <summary>
            /// Scans y once for the extremes, then widens the range by 1% of the spread, min first
            /// and then max using the new min. For y from 0 to 100 this gives min -1 and max
            /// 101.01, so every y lies strictly inside the range.
            /// </summary>
            private void PopulateMinAndMax(double[] values)
            {
                //first use the min and (max) of the entire curve
                var min = double.PositiveInfinity;
                var max = double.NegativeInfinity;
                for (var i = 1; i < 1 + this.count; i++)
                {
                    //use unsorted points, it is not important here!
                    var ny = values[i];
                    if (ny < min)
                    {
                        min = ny;
                    }

                    if (ny > max)
                    {
                        max = ny;
                    }
                }

                //Don't choose the bottom of the up-curve (or Peek of the down curve) as yMin (yMax)
                min -= 0.01 * (max - min);
                max += 0.01 * (max - min);

                this.yMin = min;
                this.yMax = max;
            }

            /// <summary>
            /// X50 initial estimate
            /// </summary>
            internal void CalculateX50Init(DataValue x50Init, double[] xValues)
            {
                //use the median of x as Init_X50
                x50Init.ValidValue = GetX50Init(xValues);
            }

            /// <summary>
            /// Hill initial estimate
            /// </summary>
            internal void CalculateHillEstimate(DataValue hillInit, DataValue x50Estimate, double[] xValues, double[] yValues)
            {
                // Inverts the curve point by point: (max - y)/(y - min) = 10^(Hill*(x50 - x)), so
                // Hill = log10(ratio)/(x50 - x). For example, min 0, max 100, x50 1 and point x
                // 0.5, y 20 give log10(4)/0.5 ≈ 1.204.
                var min = GetMin(yValues);
                var max = GetMax(yValues);
                var x50 = (double)x50Estimate.ValidValue;

                //set up mediancalcualtor
                var gcMedian = new LogisticRegressionCurveFitModel.MedianCalculator(this.count, 0.0);
                for (var i = 1; i < 1 + this.count; i++)
                {
                    var nx = xValues[i];
                    var ny = yValues[i];
                    // A point with x equal to x50 divides by zero. The resulting infinity stays in
                    // the median, while a 0/0 NaN is dropped.
                    var new_x50 = Math.Log10((max - ny) / (ny - min)) / (x50 - nx);
                    gcMedian.AddValue(new_x50);
                }

                // Defaults to 0 when no value was added.
                hillInit.ValidValue = gcMedian.GetMedian();
            }

            /// <summary>
            /// The median of x, with a default of 0, is computed once and reused on later calls.
            /// </summary>
            private double GetX50Init(double[] xValues)
            {
                if (!this.x50Init.HasValue)
                {
                    //set up mediancalcualtor
                    var xmedian = new LogisticRegressionCurveFitModel.MedianCalculator(this.count, 0.0);
                    for (var i = 1; i < 1 + this.count; i++)
                    {
                        xmedian.AddValue(xValues[i]);
                    }

                    this.x50Init = xmedian.GetMedian();
                }

                return this.x50Init.Value;
            }

            /// <summary>
            /// Sum of squared errors
            /// </summary>
            internal void CalculateSSQ(DataValue ssq, double[] xValues, double[] yValues, DataValue aInit, DataValue bInit, DataValue x50Init, DataValue hillInit)
            {
                var a = (double)aInit.ValidValue;
                var b = (double)bInit.ValidValue;
                var hill = (double)hillInit.ValidValue;
                var x50 = (double)x50Init.ValidValue;
                double sumSquaredError = 0;

                for (var i = 1; i < 1 + this.count; i++)
                {
                    var nx = xValues[i];
                    var ny = yValues[i];
                    // Same curve as LogisticRegressionOnLoggexX, evaluated with the given
                    // parameters at each point.
                    var f = a + (b - a) / (1 + Math.Pow(10, hill * (x50 - nx)));
                    sumSquaredError += Math.Pow(ny - f, 2);
                }

                ssq.ValidValue = sumSquaredError;
            }

            /// <summary>
            /// X50 estimate
            /// </summary>
            internal void CalculateX50(DataValue x50, double[] xValues, double[] yValues, DataValue aInit, DataValue bInit, DataValue hillSuggested)
            {
                // Solves the curve for LoggedX50 at each point, x + log10((b - y)/(y - a))/Hill,
                // and takes the median. Continuing the Hill example, 0.5 + log10(4)/1.204 = 1.
                var a = (double)aInit.ValidValue;
                var b = (double)bInit.ValidValue;
                var hill = (double)hillSuggested.ValidValue;
                var gcMedian = new LogisticRegressionCurveFitModel.MedianCalculator(this.count, 0.0);
                for (var i = 1; i < 1 + this.count; i++)
                {
                    var ny = yValues[i];
                    var new_x50 = xValues[i] + Math.Log10((b - ny) / (ny - a)) / hill;
                    gcMedian.AddValue(new_x50);
                }

                x50.ValidValue = gcMedian.GetMedian();
            }
        }
    }
}
