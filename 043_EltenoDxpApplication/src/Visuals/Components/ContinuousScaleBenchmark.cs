/*
 * Picks, from several candidate tick lists for a continuous scale, the one whose rendered ticks
 * and labels fit the axis best. Each candidate is rendered to a RenderableScale and scored by a
 * BenchmarkResult (missing and truncated labels, crowded ticks, labelled end points, tick count
 * and occupied span). A candidate is kept if IsBetter ranks it above the best so far.
 * BenchmarkLists renders with a RenderContext and returns the winning list;
 * EstimatedBenchmarkLists renders without one and returns the winner's rendered ticks;
 * GetBestTicklist feeds BenchmarkLists with lists from ContinuousTickModel.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System.Linq;
namespace Elteno.Dxp.Application.Visuals.Components
{
    [DoNotUseOutsideAssembly]
    internal static class ContinuousScaleBenchmark
    {
        // Tolerance threshold for how close two ticks can be before considered overlapping and indistinguishable.
        internal const float TickClosenessThreshold = 5;

        /// <summary>
        /// The first candidate is always taken, and later ones replace it only when strictly
        /// better, so on a full tie the earliest list in input order wins.
        /// </summary>
        internal static ContinuousTickList BenchmarkLists(IList<ContinuousTickList> tickLists,
            RenderContext ctx, INumericValueFormatter valueFormatter, DeviceMapper deviceMapper,
            IScale scale, DrawArea drawArea)
        {
            // The non-empty check guarantees the loop sets bestResult, so the final dereference
            // never sees null.
            Robustness.ValidateHasElements<ContinuousTickList>(tickLists, "At least one tick list must be benchmarked.");
            bool horizontal = scale.IsHorizontal;
            ScaleModel model = scale.Model;
            bool parallelLabels = scale.ParallelLabels;

            BenchmarkResult bestResult = null;
            foreach (ContinuousTickList ticks in tickLists)
            {
                BenchmarkResult result = new BenchmarkResult(ticks.GetRenderableScale(ctx, valueFormatter,
                    deviceMapper, scale, horizontal, model, parallelLabels, CategoryKey.Empty, drawArea), ticks);

                if (bestResult == null || result.IsBetter(bestResult, scale, parallelLabels))
                {
                    bestResult = result;
                }
            }

            return bestResult.TickList;
        }

        //Same as BenchmarkLists but for Dynamic Tooltips
        internal static IList<ContinuousTickList.RenderableTick> EstimatedBenchmarkLists(IList<ContinuousTickList> tickLists,
        INumericValueFormatter valueFormatter, DeviceMapper deviceMapper, IScale scale, DrawArea drawArea)
        {
            // Same selection rule as BenchmarkLists; only the render call lacks a RenderContext,
            // and the winner's rendered ticks are returned instead of its list.
            Robustness.ValidateHasElements<ContinuousTickList>(tickLists, "At least one tick list must be benchmarked.");
            bool horizontal = scale.IsHorizontal;
            ScaleModel model = scale.Model;
            bool parallelLabels = scale.ParallelLabels;

            BenchmarkResult bestResult = null;
            foreach (ContinuousTickList ticks in tickLists)
            {
                BenchmarkResult result = new BenchmarkResult(ticks.GetRenderableScale(valueFormatter,
                    deviceMapper, scale, horizontal, model, parallelLabels, CategoryKey.Empty, drawArea), ticks);

                if (bestResult == null || result.IsBetter(bestResult, scale, parallelLabels))
                {
                    bestResult = result;
                }
            }

            return bestResult.RenderableScale.Ticks;
        }

        //Used by the Dynamic tooltips
        internal static ContinuousTickList GetBestTicklist(RenderContext ctx, INumericRowMapper rowMapper, DeviceMapper deviceMapper, IScale scale, DrawArea drawArea)
        {
            // The row mapper is passed as the value formatter through an as-cast, so a mapper that
            // does not implement INumericValueFormatter passes null here.
            return BenchmarkLists(ContinuousTickModel.GetTickLists(scale, rowMapper), ctx, rowMapper as INumericValueFormatter, deviceMapper, scale, drawArea);
        }

        /// <summary>
        /// A union of open intervals; Covers asks whether a value lies strictly inside any added
        /// range using FloatingPoint comparisons, so a value exactly on a bound is not covered.
        /// </summary>
        private class DiscreteRangeF
        {
            public DiscreteRangeF()
            {
                ranges = new List<RangeF>();
            }

            public void AddRange(RangeF range)
            {
                this.ranges.Add(range);
            }

            public bool Covers(float value)
            {
                foreach (var range in this.ranges)
                {
                    if (FloatingPoint.Greater(value, range.Low) && FloatingPoint.Less(value, range.High))
                    {
                        return true;
                    }
                }

                return false;
            }
            private readonly List<RangeF> ranges;
        }

        // Used for decision on which tick scheme fits best together with labels while occupying as much of the space available.
        private class BenchmarkResult
        {
            /// <summary>
            /// Scores one rendering in a single pass over its ticks. Example with no label problems
            /// and ticks at positions 100, 104 and 110: 104 lies inside (95,105) from the first
            /// tick, so tooCloseTickCount becomes 1; 110 lies inside neither (95,105) nor (99,109),
            /// so it is not counted; the span is 110 - 100 = 10.
            /// </summary>
            public BenchmarkResult(ContinuousTickList.RenderableScale renderableScale, ContinuousTickList tickList)
            {
                this.renderableScale = renderableScale;
                this.tickList = tickList;
                tickCount = this.renderableScale.Ticks.Count;

                DiscreteRangeF renderedTicks = new DiscreteRangeF();
                float minTickPosition = float.MaxValue;
                float maxTickPosition = float.MinValue;
                for (int tickIndex = 0; tickIndex < renderableScale.Ticks.Count; tickIndex++)
                {
                    // An iteration can contribute to the num* metrics if this flag isn't cleared.
                    bool contributesToMetrics = true;

                    var renderableTick = renderableScale.Ticks[tickIndex];
                    // The check runs before this tick's own range is added, so each tick is
                    // compared only with the ticks before it.
                    if (renderedTicks.Covers(renderableTick.Position))
                    {
                        ++tooCloseTickCount;
                    }

                    renderedTicks.AddRange(new RangeF(renderableTick.Position - TickClosenessThreshold, renderableTick.Position + TickClosenessThreshold));

                    // A truncated or zero-width label is still counted in its own metric, but it
                    // keeps the tick out of the end-point count and the span.
                    if ((renderableTick.BenchmarkInformation & ContinuousTickList.TickBenchmarkInfo.LabelTruncated) == ContinuousTickList.TickBenchmarkInfo.LabelTruncated)
                    {
                        contributesToMetrics = false;
                        ++truncatedLabelCount;
                    }

                    if (FloatingPoint.AlmostEqual(renderableTick.LabelWidth, 0))
                    {
                        contributesToMetrics = false;
                        ++missingLabelCount;
                    }

                    if (contributesToMetrics)
                    {
                        // An end point counts when the first or last rendered tick has the same
                        // value as the list's first or last tick; because of the else-if, a single
                        // rendered tick counts at most once.
                        if (tickIndex == 0 && renderableTick.Tick.Value == tickList.Ticks[0].Value)
                        {
                            ++endPointLabelCount;
                        }
                        else if (tickIndex == renderableScale.Ticks.Count - 1 && renderableTick.Tick.Value == tickList.Ticks[tickList.Ticks.Count - 1].Value)
                        {
                            ++endPointLabelCount;
                        }

                        minTickPosition = Math.Min(minTickPosition, renderableTick.Position);
                        maxTickPosition = Math.Max(maxTickPosition, renderableTick.Position);
                    }
                }

                // With no ticks the span is 0. If ticks exist but none contributes, the sentinels
                // stay and the span comes out a large negative number, which loses any span
                // comparison against a result that has a contributing tick.
                this.tickValueSpan = renderableScale.Ticks.Count == 0 ? 0 : maxTickPosition - minTickPosition;
            }

            public ContinuousTickList TickList
            {
                get { return tickList; }
            }

            public ContinuousTickList.RenderableScale RenderableScale
            {
                get { return renderableScale; }
            }

            /// <summary>
            /// Chooses the ranking by scale kind: parallel-coordinate column scales first, then
            /// scales with parallel labels, and otherwise the orthogonal ranking; each returns true
            /// only when this result is strictly better.
            /// </summary>
            public bool IsBetter(BenchmarkResult other, IScale scale, bool scaleParallelLabels)
            {
                if (scale is ParallelCoordinatePlotColumnScale)
                {
                    return IsPcpScaleBetter(other);
                }

                if (scaleParallelLabels)
                {
                    return IsParallelNumericScaleBetter(other);
                }

                return IsOrthogonalNumericScaleBetter(other);
            }

            // This metric takes together in mainly one value whether ticks and their labels overlap with each other.
            // When there are cases left it measures in tiebreakers how well the axis space is filled by the ticks.
            private bool IsParallelNumericScaleBetter(BenchmarkResult other)
            {
                // The ranking order is fewer missing labels, fewer truncated labels, fewer
                // too-close ticks, a non-empty tick set, more labelled end points, more ticks,
                // then a wider span; if all are equal it returns false.
                if (this.missingLabelCount != other.missingLabelCount)
                {
                    return this.missingLabelCount < other.missingLabelCount;
                }

                if (this.truncatedLabelCount != other.truncatedLabelCount)
                {
                    // It is better to have ticks overlapping each other than to have truncated labels.
                    return this.truncatedLabelCount < other.truncatedLabelCount;
                }

                if (this.tooCloseTickCount != other.tooCloseTickCount)
                {
                    return this.tooCloseTickCount < other.tooCloseTickCount;
                }

                // A result with no ticks never wins, even against another empty one, so the
                // earlier result stays.
                if (this.tickCount == 0)
                {
                    return false;
                }
                else if (other.tickCount == 0)
                {
                    return true;
                }

                // End points are compared only when both results have exactly two ticks or both
                // have more than two; for example, a one-tick and a three-tick result go straight
                // to the tick count.
                if ((this.tickCount == 2 && other.tickCount == 2) || (this.tickCount > 2 && other.tickCount > 2))
                {
                    if (this.endPointLabelCount != other.endPointLabelCount)
                        return this.endPointLabelCount > other.endPointLabelCount;
                }

                if (this.tickCount != other.tickCount)
                {
                    // Use larger set of ticks if all other indications points to this scheme as being better.
                    return this.tickCount > other.tickCount;
                }
                else if (this.tickValueSpan != other.tickValueSpan)
                {
                    // Only tie breaker for this mode is the span of the ticks.
                    return this.tickValueSpan > other.tickValueSpan;
                }

                return false;
            }

            /// <summary>
            /// Same ranking as the parallel-label case, but without the truncated-label step, so
            /// the truncated-label count is never compared directly.
            /// </summary>
            private bool IsOrthogonalNumericScaleBetter(BenchmarkResult other)
            {
                if (this.missingLabelCount != other.missingLabelCount)
                {
                    return this.missingLabelCount < other.missingLabelCount;
                }

                if (this.tooCloseTickCount != other.tooCloseTickCount)
                {
                    return this.tooCloseTickCount < other.tooCloseTickCount;
                }

                if (this.tickCount == 0)
                {
                    return false;
                }
                else if (other.tickCount == 0)
                {
                    return true;
                }

                if ((this.tickCount == 2 && other.tickCount == 2) || (this.tickCount > 2 && other.tickCount > 2))
                {
                    if (this.endPointLabelCount != other.endPointLabelCount)
                        return this.endPointLabelCount > other.endPointLabelCount;
                }


                if (this.tickCount != other.tickCount)
                {
                    // Use larger set of ticks if all other indications points to this scheme as being better.
                    return this.tickCount > other.tickCount;
                }
                else if (this.tickValueSpan != other.tickValueSpan)
                {
                    // Only tie breaker for this mode is the span of the ticks.
                    return this.tickValueSpan > other.tickValueSpan;
                }

                return false;
            }

            /// <summary>
            /// Ranks by missing labels, too-close ticks, non-emptiness, tick count, then span;
            /// unlike the other two rankings, it compares neither labelled end points nor truncated
            /// labels.
            /// </summary>
            private bool IsPcpScaleBetter(BenchmarkResult other)
            {
                if (this.missingLabelCount != other.missingLabelCount)
                {
                    return this.missingLabelCount < other.missingLabelCount;
                }

                if (this.tooCloseTickCount != other.tooCloseTickCount)
                {
                    return this.tooCloseTickCount < other.tooCloseTickCount;
                }

                if (this.tickCount == 0)
                {
                    return false;
                }
                else if (other.tickCount == 0)
                {
                    return true;
                }

                if (this.tickCount != other.tickCount)
                {
                    // Use larger set of ticks if all other indications points to this scheme as being better.
                    return this.tickCount > other.tickCount;
                }
                else if (this.tickValueSpan != other.tickValueSpan)
                {
                    // Only tie breaker for this mode is the span of the ticks.
                    return this.tickValueSpan > other.tickValueSpan;
                }

                return false;
            }

            private readonly ContinuousTickList tickList;
            private readonly ContinuousTickList.RenderableScale renderableScale;

            /// <summary>
            /// All are filled once by the constructor; tickValueSpan holds the distance in device
            /// positions between the lowest and highest contributing tick, not a span of tick
            /// values.
            /// </summary>
            private readonly int tickCount;
            private readonly int tooCloseTickCount;
            private readonly int truncatedLabelCount;
            private readonly int missingLabelCount;
            private readonly int endPointLabelCount;
            private readonly float tickValueSpan;
        }
    }
}
