/*
 * Tracks a drill-down: a drill path of indices, a level in it, a recommendation path built as
 * recommendations are picked, and a window of recommendation indices to produce. Shift, Recommend,
 * DrillToBest and DrillThrough each return a new instance; only NoOfPlots changes in place.
 * CreateDrillDownInfo hands the recommendation path on, and DrillDownInfo.CreateDrillDown starts a
 * new level-0 DrillDown from it.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    internal class DrillDown
    {
        private readonly int drillDownLevel;
        private readonly int[] drillDownIndices;
        private readonly List<int> recommendationDrillDownIndices;
        private readonly bool isDrillingToBest;
        private readonly bool canDrillFurther;
        private readonly int startIndex;
        private int noOfPlots;

        private DrillDown(int drillDownLevel, int[] drillDownIndices, List<int> recommendationDrillDownIndices, bool isDrillingToBest, bool canDrillFurther, int startIndex, int noOfPlots)
        {
            this.drillDownLevel = drillDownLevel;
            this.drillDownIndices = drillDownIndices;
            this.recommendationDrillDownIndices = recommendationDrillDownIndices;
            this.isDrillingToBest = isDrillingToBest;
            this.canDrillFurther = canDrillFurther;
            this.startIndex = startIndex;
            this.noOfPlots = noOfPlots;
        }

        internal bool IsDrillToBest
        {
            get { return isDrillingToBest; }
        }

        internal bool IsDrillingFurther
        {
            // Check before reading DrillIndex, which indexes the path at the current level.
            get { return !IsDrillToBest && drillDownLevel < drillDownIndices.Length; }
        }
        internal int DrillIndex
        {
            get { return drillDownIndices[drillDownLevel]; }
        }

        internal bool IsEmpty
        {
            // True at level 0 whatever the path holds, until Shift is called.
            get { return drillDownLevel == 0; }
        }

        internal int StartIndex
        {
            get { return startIndex; }
        }

        internal int NoOfPlots
        {
            get { return noOfPlots; }
            set { noOfPlots = value; }
        }

        internal static DrillDown Create(int[] drillDownIndices, int startIndex, int noOfPlots)
        {
            return new DrillDown(0, drillDownIndices, null, false, false, startIndex, noOfPlots);
        }

        internal static DrillDown CreateEmpty(int startIndex, int noOfPlots)
        {
            return new DrillDown(0, new int[] { }, null, false, false, startIndex, noOfPlots);
        }

        /// <summary>
        /// E.g. start 4 and 3 plots admit 4, 5 and 6, and 7 is beyond range. Recommend and
        /// DrillToBest set -1 and -1, so nothing is in range and every index from -2 up is beyond
        /// it.
        /// </summary>
        internal bool IsInRange(int recommendationIndex)
        {
            return startIndex <= recommendationIndex && recommendationIndex < startIndex + noOfPlots;
        }

        internal bool IsBeyondRange(int recommendationIndex)
        {
            return recommendationIndex >= startIndex + noOfPlots;
        }

        /// <summary>
        /// Moves one level down and clears the recommendation path and both flags.
        /// </summary>
        internal DrillDown Shift()
        {
            return new DrillDown(drillDownLevel + 1, drillDownIndices, null, false, false, startIndex, noOfPlots);
        }

        internal DrillDown Recommend(int recommendationIndex)
        {
            // The recommendation path starts as a copy of the current recommendation path, or of
            // the drill path if there is none, then the copy is extended; the parent's list is
            // never modified.
            List<int> newRecommendationDrillDownIndices =
                recommendationDrillDownIndices != null
                ? new List<int>(recommendationDrillDownIndices) : new List<int>(drillDownIndices);
            newRecommendationDrillDownIndices.Add(recommendationIndex);
            return new DrillDown(drillDownLevel, drillDownIndices, newRecommendationDrillDownIndices, true, false, -1, -1);
        }

        /// <summary>
        /// IsDrillingFurther becomes false; CanDrill is true if either argument or the current flag
        /// is.
        /// </summary>
        internal DrillDown DrillToBest(bool hasOtherRecommendations)
        {
            return new DrillDown(drillDownLevel, drillDownIndices, recommendationDrillDownIndices, true,
                hasOtherRecommendations || canDrillFurther, -1, -1);
        }

        /// <summary>
        /// Like Recommend, but keeps the window and the drill-further flag and does not drill to
        /// best.
        /// </summary>
        internal DrillDown DrillThrough(int recommendationIndex)
        {
            var newRecommendationDrillDownIndices =
                recommendationDrillDownIndices != null
                ? new List<int>(recommendationDrillDownIndices) : new List<int>(drillDownIndices);
            newRecommendationDrillDownIndices.Add(recommendationIndex);
            return new DrillDown(drillDownLevel, drillDownIndices, newRecommendationDrillDownIndices, false, canDrillFurther, startIndex, noOfPlots);
        }

        /// <summary>
        /// Needs a recommendation path from Recommend or DrillThrough; without one, ToArray throws
        /// NullReferenceException.
        /// </summary>
        internal DrillDownInfo CreateDrillDownInfo()
        {
            return new DrillDownInfo(canDrillFurther, recommendationDrillDownIndices.ToArray());
        }
    }

}
