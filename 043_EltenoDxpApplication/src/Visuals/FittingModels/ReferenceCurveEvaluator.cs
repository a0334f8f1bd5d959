/*
 * Turns a reference curve's expression into polylines in device coordinates for a 2D plot panel.
 * Evaluate first narrows the device sample range using the curve's begin and end expressions, each
 * run as a one-row query. It then replaces every result value except x with a constant and samples
 * x across the range, with the samples pulled lazily through a CxxEvaluator.
 * CreateSegmentsFromSamples walks the evaluated points with a small state machine over
 * PointPlacement. It clips lines where they cross the panel's value range and splits them at gaps.
 * If the begin or end expression fails, the failure is reported to the view context's plot issues
 * and no lines are produced.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.DataProperties;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// Evaluates the expression curve.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ReferenceCurveEvaluator : ICurveEvaluator
    {
        /// <summary>
        /// Used both to build the CxxEvaluator for the curve and to run the single-row queries for
        /// the begin and end expressions.
        /// </summary>
        private readonly DataManager dataManager;

        private readonly ReferenceCurve curve;

        /// <summary>
        /// Maps between x data values and device coordinates in both directions: MapFromDevice when
        /// generating samples, MapToRawDevice when placing results and bounds.
        /// </summary>
        private readonly DeviceMapper sampleMapper;

        /// <summary>
        /// Maps evaluated y values to raw device coordinates, which are then compared against the
        /// panel's value range.
        /// </summary>
        private readonly DeviceMapper valueMapper;

        private readonly ColumnExpressionParsed columnExpression;

        private readonly ColumnExpressionParsed beginExpression;

        private readonly ColumnExpressionParsed endExpression;

        /// <summary>
        /// Default device x range, which the begin and end expressions can only narrow, never
        /// widen.
        /// </summary>
        private readonly RangeF sampleRange;

        /// <summary>
        /// Minimum distance to next x-value.
        /// </summary>
        private const float MinimumDistance = 0.125f;

        /// <summary>
        /// Name of variable.
        /// </summary>
        private const string VariableName = "x";

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceCurveEvaluator"/> class.
        /// </summary>
        /// <param name="curve">
        /// Curve to evaluate.
        /// </param>
        /// <param name="dataManager">
        /// Data manager for evaluating the expression.
        /// </param>
        /// <param name="sampleMapper">
        /// Device mapper for samples.
        /// </param>
        /// <param name="sampleRange">
        /// Range of samples.
        /// </param>
        /// <param name="valueMapper">
        /// Device mapper for the value dimension.
        /// </param>
        public ReferenceCurveEvaluator(ReferenceCurve curve, DataManager dataManager, DeviceMapper sampleMapper, RangeF sampleRange, DeviceMapper valueMapper)
        {
            this.dataManager = dataManager;
            this.curve = curve;
            this.sampleMapper = sampleMapper;
            this.valueMapper = valueMapper;
            this.sampleRange = sampleRange;

            // The three parsed expressions are read from the curve once, here, and all later
            // evaluation uses these fields.
            this.columnExpression = curve.ParsedExpression;
            this.beginExpression = curve.ParsedBeginExpression;
            this.endExpression = curve.ParsedEndExpression;
        }

        /// <summary>
        /// Evaluates the curve and generates a set of points in device coordinates.
        /// </summary>
        /// <param name="resultValues">
        /// Result values to use when the curve is evaluated.
        /// </param>
        /// <param name="context">
        /// Context to register plot issues to.
        /// </param>
        /// <param name="panel">
        /// Plot2d panel to draw this curve in.
        /// </param>
        /// <returns>
        /// A list of lines as collections of PointF for each line.
        /// </returns>
        public IList<IList<PointF>> Evaluate(ResultValueCollection resultValues, Plot2dViewContext context, Plot2dPanel panel)
        {
            float xLow, xHigh;

            // When a begin or end expression fails, the issue has already been reported and an
            // empty read-only list is returned.
            if (!this.TryGetXDeviceSampleRange(resultValues, context, out xLow, out xHigh))
            {
                return new List<IList<PointF>>().AsReadOnly();
            }

            // Expressions with an OVER method are not drawn; an empty list is returned without
            // reporting an issue.
            if (this.columnExpression.HasOverMethod)
            {
                return new List<IList<PointF>>().AsReadOnly();
            }

            // Every result value except x becomes a constant, so at most the free variable should
            // remain as a column.
            var columnExpressionWithConstants = ReplaceVariablesWithConstants(this.columnExpression, resultValues, VariableName);
            // More than one remaining column means something besides x is still unbound and cannot
            // be evaluated per sample; binary result values are never substituted, so they also
            // count here.
            if (columnExpressionWithConstants.ColumnNamesQualified.Count > 1)
            {
                throw new ExpressionException("Invalid expression. Cannot evaluate reference curve.");
            }

            // Renames the column "X" to "x", so the expression refers to the variable by the
            // lower-case name.
            columnExpressionWithConstants = columnExpressionWithConstants.RenameColumn(VariableName.ToUpperInvariant(), VariableName);

            // The generated samples are lazy, so the evaluator pulls them as it runs;
            // CreateSegmentsFromSamples consumes it fully before the using block disposes it.
            using (var evaluator = new CxxEvaluator(this.dataManager, this.GenerateXSampleValues(columnExpressionWithConstants, xLow, xHigh), columnExpressionWithConstants, ColumnOrigin.Temporary))
            {
                // The value range is the panel's vertical extent, or its horizontal extent when
                // transposed; Min and Max keep Low <= High whichever edge has the larger device
                // coordinate.
                var yRangeDevice = !panel.IsTransposed ? new RangeF(
                                                           Math.Min(panel.OuterBounds.Bottom, panel.OuterBounds.Top),
                                                           Math.Max(panel.OuterBounds.Bottom, panel.OuterBounds.Top))
                                                       : new RangeF(
                                                           Math.Min(panel.OuterBounds.Left, panel.OuterBounds.Right),
                                                           Math.Max(panel.OuterBounds.Left, panel.OuterBounds.Right));

                return this.CreateSegmentsFromSamples(yRangeDevice, evaluator);
            }
        }

        /// <summary>
        /// Returns true with a null value for an empty expression and true with a number when
        /// evaluation gives a numeric result. Returns false on a type error or a null or
        /// non-numeric result. Any other invalid expression, or a valid one with an OVER method,
        /// succeeds only if its error message matches the empty-expression text.
        /// </summary>
        internal static bool TryParseExpressionToValue(DataManager dataManager, ColumnExpressionParsed expression, ResultValueCollection resultValues, out double? value)
        {
            value = null;
            if (expression.IsValid && !expression.HasOverMethod)
            {
                var session = dataManager.Context.GetService<CxxSession>();
                // All result values are substituted (no names skipped), and the expression is
                // wrapped in a SELECT over a one-row inline table so it yields exactly one value.
                var queryExpression = QueryExpressionParsed.Create("SELECT " + ReplaceVariablesWithConstants(expression, resultValues).PrettyPrint(PrettyPrintContext.Default) + " FROM INLINETABLE({1} as [__DummyColumn__]) as [__DummyTable__]");
                var globalMethodRegistry = dataManager.Context.GetService<GlobalMethodRegistry>();
                var dataPropertyRegistry = dataManager.Properties;
                var typecheckingContext = new QualifiedTypeCheckContext(globalMethodRegistry, dataPropertyRegistry, session);
                var success = true;
                QueryExpressionTypeChecked qe = null;
                try
                {
                    // Only ExpressionTypeException is turned into a false result; other exceptions
                    // propagate to the caller.
                    qe = queryExpression.CreateTypecheckedExpression(typecheckingContext, "__DummyTable__");
                }
                catch (ExpressionTypeException)
                {
                    success = false;
                }

                if (success)
                {
                    using (var queryExecutionContext = new CxxQueryExecutionContext(session))
                    {
                        var select = qe.CreateLowLevelQuery(session, MetadataBuilder.Create(dataManager).Build(), queryExecutionContext);
                        var val = CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(session, select, queryExecutionContext);
                        // A null or non-convertible result, such as a text value, makes the call
                        // return false with value left null.
                        if (val != null && DataType.TryConvertToNumeric(val, out var convertedValue))
                        {
                            value = convertedValue;
                        }
                        else
                        {
                            success = false;
                        }
                    }
                }

                return success;
            }

            // An empty expression means "no bound", so it counts as success with a null value.
            return expression.ErrorMessage == "The expression is empty.";
        }

        /// <summary>
        /// Replaces each column named after a result value with that value as a constant, except
        /// for the names in variablesToSkip. Null values become null constants, and binary values
        /// are left as column references.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static ColumnExpressionParsed ReplaceVariablesWithConstants(ColumnExpressionParsed expression, ResultValueCollection resultValues, params string[] variablesToSkip)
        {
            var variablesList = new List<string>(variablesToSkip.Length);
            foreach (var variable in variablesToSkip)
            {
                // Skip names are trimmed and upper-cased and result names upper-cased, so a skip
                // entry " X " or "x" matches a result value named "x".
                variablesList.Add(variable.Trim().ToUpperInvariant());
            }

            foreach (var resultValue in resultValues)
            {
                if (!variablesList.Contains(resultValue.VariableName.ToUpperInvariant()))
                {
                    var distinctResultValue = resultValue.Value;
                    // The constant's data type is derived from the runtime type of the stored
                    // value.
                    var dataValue = distinctResultValue.Value != null ? DataValue.Create(DataType.FromImportType(distinctResultValue.Value.GetType()), distinctResultValue.Value) : DataValue.CreateNullValue();
                    if (dataValue.DataType != DataType.Binary)
                    {
                        expression = expression.ReplaceColumnWithConstant(resultValue.VariableName, dataValue);
                    }
                }
            }

            return expression;
        }

        /// <summary>
        /// Appends the points where the straight line from left to right crosses the range edges,
        /// in travel order. For example, a.Y=150, b.Y=50 and range 80..120 add the crossing at 120,
        /// then the one at 80. Both points must have values, and callers only pass pairs whose
        /// states differ and are not NoValue.
        /// </summary>
        private static void AddSegmentIntersectionPoints(List<PointF> segments, RangeF deviceValueRange, KeyValuePair<float, float?> left, KeyValuePair<float, float?> right)
        {
            var a = new PointF(left.Key, left.Value.Value);
            var b = new PointF(right.Key, right.Value.Value);
            if (a.Y > b.Y)
            {
                if (a.Y > deviceValueRange.High)
                {
                    segments.Add(GetPointOnLineGivenY(a, b, deviceValueRange.High));
                }

                if (b.Y < deviceValueRange.Low)
                {
                    segments.Add(GetPointOnLineGivenY(a, b, deviceValueRange.Low));
                }
            }
            else
            {
                if (a.Y < deviceValueRange.Low)
                {
                    segments.Add(GetPointOnLineGivenY(a, b, deviceValueRange.Low));
                }

                if (b.Y > deviceValueRange.High)
                {
                    segments.Add(GetPointOnLineGivenY(a, b, deviceValueRange.High));
                }
            }
        }

        private static PointF GetPointOnLineGivenY(PointF one, PointF two, float y)
        {
            // Linear interpolation along the segment; for one=(0,150), two=(10,50), y=120:
            // (120-150)*10/(50-150)+0 = 3. Callers reach it only when the points lie on opposite
            // sides of an edge, so the Y values differ.
            float x = (y - one.Y) * (two.X - one.X) / (two.Y - one.Y) + one.X;

            return new PointF(x, y);
        }

        /// <summary>
        /// Classifies each evaluated point against deviceValueRange and appends in-range points to
        /// the current polyline. Crossings between states add clipped edge points. Leaving the
        /// range or hitting a missing value closes the polyline, which is kept only if it has at
        /// least two points.
        /// </summary>
        private IList<IList<PointF>> CreateSegmentsFromSamples(RangeF deviceValueRange, CxxEvaluator evaluator)
        {
            var segmentList = new List<IList<PointF>>();
            // Starts as NoValue so the first in-range point opens a segment without interpolating
            // from the placeholder previous point.
            var currentSegmentState = PointPlacement.NoValue;
            var previousPoint = new KeyValuePair<float, float?>(0.0f, null);
            var currentSegment = new List<PointF>();
            while (evaluator.MoveNext())
            {
                var result = evaluator.Current;
                // Each evaluator result is a batch of parallel arrays: sampled x inputs and the
                // matching y outputs.
                var xValues = result.First;
                var yValues = result.Second;
                var sampleValueCount = xValues.Length;
                for (var i = 0; i < sampleValueCount; i++)
                {
                    var sample = this.sampleMapper.MapToRawDevice(xValues[i]);
                    float? value = null;

                    var pointState = PointPlacement.NoValue;

                    var currValue = this.valueMapper.MapToRawDevice(yValues[i]);

                    // A NaN or infinite mapped value leaves the point as NoValue, which breaks the
                    // line.
                    if (!float.IsNaN(currValue) && !float.IsInfinity(currValue))
                    {
                        if (currValue > deviceValueRange.High)
                        {
                            pointState = PointPlacement.High;
                        }
                        else if (currValue < deviceValueRange.Low)
                        {
                            pointState = PointPlacement.Low;
                        }
                        else
                        {
                            pointState = PointPlacement.InRange;
                        }

                        value = currValue;
                    }

                    // Skips a point in the same whole device column with exactly the same value as
                    // the last kept point; previousPoint is not updated, so repeated flat samples
                    // collapse onto the first.
                    if (Math.Floor(previousPoint.Key) == Math.Floor(sample) && previousPoint.Value == value)
                    {
                        continue;
                    }

                    var activePoint = new KeyValuePair<float, float?>(sample, value);
                    switch (pointState)
                    {
                        case PointPlacement.InRange:
                            switch (currentSegmentState)
                            {
                                case PointPlacement.High:
                                case PointPlacement.Low:
                                    // Re-entering from above or below first adds the edge
                                    // crossing, then falls through to add the point itself.
                                    AddSegmentIntersectionPoints(currentSegment, deviceValueRange, previousPoint, activePoint);
                                    goto case PointPlacement.InRange;
                                case PointPlacement.InRange:
                                case PointPlacement.NoValue:
                                    // Value is non-null here because InRange is only assigned when
                                    // a value was set.
                                    currentSegment.Add(new PointF(activePoint.Key, activePoint.Value.Value));
                                    break;
                                default:
                                    throw new EnumNotImplementedException<PointPlacement>(currentSegmentState);
                            }

                            break;

                        case PointPlacement.High:
                            switch (currentSegmentState)
                            {
                                case PointPlacement.InRange:
                                case PointPlacement.Low:
                                    // Going from in range to high adds the exit point before
                                    // closing. Jumping from low to high adds both crossings to the
                                    // empty segment, and closing then keeps it as a two-point line
                                    // through the whole range.
                                    AddSegmentIntersectionPoints(currentSegment, deviceValueRange, previousPoint, activePoint);
                                    goto case PointPlacement.High;
                                case PointPlacement.High:
                                case PointPlacement.NoValue:
                                    // Closing a segment drops it if it holds a single point, and
                                    // always starts a fresh list.
                                    if (currentSegment.Count > 0)
                                    {
                                        if (currentSegment.Count >= 2)
                                        {
                                            segmentList.Add(currentSegment);
                                        }

                                        currentSegment = new List<PointF>();
                                    }

                                    break;
                                default:
                                    throw new EnumNotImplementedException<PointPlacement>(currentSegmentState);
                            }
                            break;

                        case PointPlacement.Low:
                            switch (currentSegmentState)
                            {
                                case PointPlacement.InRange:
                                case PointPlacement.High:
                                    // Mirrors the High case: exit point from in range, or both
                                    // crossings when jumping from high to low.
                                    AddSegmentIntersectionPoints(currentSegment, deviceValueRange, previousPoint, activePoint);
                                    goto case PointPlacement.Low;
                                case PointPlacement.Low:
                                case PointPlacement.NoValue:
                                    if (currentSegment.Count > 0)
                                    {
                                        if (currentSegment.Count >= 2)
                                        {
                                            segmentList.Add(currentSegment);
                                        }

                                        currentSegment = new List<PointF>();
                                    }

                                    break;
                                default:
                                    throw new EnumNotImplementedException<PointPlacement>(currentSegmentState);
                            }
                            break;

                        case PointPlacement.NoValue:
                            // A missing value closes the segment without interpolation, since
                            // there is no y to interpolate toward.
                            if (currentSegment.Count > 0)
                            {
                                if (currentSegment.Count >= 2)
                                {
                                    segmentList.Add(currentSegment);
                                }

                                currentSegment = new List<PointF>();
                            }

                            break;

                        default:
                            throw new EnumNotImplementedException<PointPlacement>(currentSegmentState);
                    }

                    previousPoint = activePoint;
                    currentSegmentState = pointState;
                }
            }

            // The last open segment is kept under the same two-point minimum.
            if (currentSegment.Count >= 2)
            {
                segmentList.Add(currentSegment);
            }

            // Do not include segments with some numeric issue. Infinity and NaN is not handled by the grapic device.
            foreach (var segments in segmentList)
            {
                foreach (var point in segments)
                {
                    if (float.IsNaN(point.Y) || float.IsNaN(point.X))
                    {
                        // A single NaN or infinite coordinate in any segment discards every
                        // segment, not only the one containing it.
                        return new List<IList<PointF>>();
                    }

                    if (float.IsInfinity(point.Y) || float.IsInfinity(point.X))
                    {
                        return new List<IList<PointF>>();
                    }
                }
            }

            return segmentList.AsReadOnly();
        }

        /// <summary>
        /// Lazily yields x data values for the device range [low, high]. A straight-line expression
        /// needs only its two end samples. Otherwise device positions are stepped by
        /// MinimumDistance and mapped back, e.g. low=10, high=11 gives 10, 10.125, ..., 11, nine
        /// samples. When low &gt; high the loop yields nothing.
        /// </summary>
        private IEnumerable<double> GenerateXSampleValues(ColumnExpressionParsed expression, float low, float high)
        {
            // Optimize if the expression is a straight line
            if (expression.IsStraightLineExpression())
            {
                yield return this.sampleMapper.MapFromDevice(low);
                yield return this.sampleMapper.MapFromDevice(high);
                yield break;
            }

            for (var current = low; current <= high; current += MinimumDistance)
            {
                double sample = this.sampleMapper.MapFromDevice(current);
                yield return sample;
            }
        }

        /// <summary>
        /// Begins with sampleRange and raises low to the begin bound's device position or lowers
        /// high to the end bound's, whichever narrows the range. For example, range 0..500 with
        /// begin at 120 and end at 600 gives 120..500. A failing begin expression is reported and
        /// stops before the end expression is tried.
        /// </summary>
        private bool TryGetXDeviceSampleRange(ResultValueCollection resultValues, Plot2dViewContext context, out float low, out float high)
        {
            low = this.sampleRange.Low;
            high = this.sampleRange.High;

            // Check begin expression
            if (!TryParseExpressionToValue(this.dataManager, this.beginExpression, resultValues, out double? begin))
            {
                context.PlotIssues.Report(Resources.CurveFittingEvaluationErrorTitle, Localization.Format(Resources.CurveFittingEvaluationErrorMessage, "BeginExpression", this.curve.DisplayName), SeverityRank.Error);
                return false;
            }

            // A null value comes from an empty expression and leaves that side of the range
            // unchanged.
            if (begin != null)
            {
                var newLow = this.sampleMapper.MapToRawDevice(begin.Value);
                low = Math.Max(low, newLow);
            }

            // Check end expression
            if (!TryParseExpressionToValue(this.dataManager, this.endExpression, resultValues, out double? end))
            {
                context.PlotIssues.Report(Resources.CurveFittingEvaluationErrorTitle, Localization.Format(Resources.CurveFittingEvaluationErrorMessage, "EndExpression", this.curve.DisplayName), SeverityRank.Error);
                return false;
            }

            if (end != null)
            {
                var newHigh = this.sampleMapper.MapToRawDevice(end.Value);
                high = Math.Min(high, newHigh);
            }

            return true;
        }

        /// <summary>
        /// Placement of a sample's raw device value relative to the value range; High means
        /// numerically above range.High, which may not be visually higher on screen.
        /// </summary>
        private enum PointPlacement
        {
            InRange,

            High,

            Low,

            NoValue
        }
    }
}
