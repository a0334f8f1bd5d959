/*
 * Projects column distributions and column permutations onto a chosen subset of categorical and
 * measure axes, the primary axes, so each distinct primary-axis arrangement becomes one
 * recommendation that can be drilled into. The main method branches on drill state. It can
 * recommend the best permutation, drill into one primary arrangement to list every full
 * permutation that projects onto it, drill straight through when only one arrangement exists, or
 * list one recommendation per distinct arrangement. Numbering is carried in the ref counter
 * plotSubTypeIndex, which the listing loop and FindPrimaryAxisPermutation advance in the same
 * order. Because the permutation generators are lazy, every enumeration reruns
 * ColumnConstraints.GenerateColumnPermutations.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    [DoNotUseOutsideAssembly]
    internal class PrimaryAxes
    {
        /// <summary>
        /// These are index arrays into the distribution and permutation arrays. Their order sets
        /// the order of the projected axes, and each index must lie within the matching array's
        /// length.
        /// </summary>
        private readonly int[] primaryCategoricalAxes;
        private readonly int[] primaryMeasureAxes;

        public PrimaryAxes(int[] primaryCategoricalAxes, int[] primaryMeasureAxes)
        {
            this.primaryCategoricalAxes = primaryCategoricalAxes;
            this.primaryMeasureAxes = primaryMeasureAxes;
        }

        /// <summary>
        /// Returns true when a recommendation path was completed or numbering went past the
        /// drill-down range, and false when the drill index was not found or every arrangement was
        /// listed without passing the range. Because plotSubTypeIndex is ref, the caller sees how
        /// far numbering advanced.
        /// </summary>
        public bool CreateRecommendationsForEachPrimaryAxesPermutation(
            DataTable dataTable,
            DrillDown drillDown,
            List<ColumnDistribution> columnDistributions,
            ColumnConstraints columnConstraints,
            ref int plotSubTypeIndex,
            bool supressDrillThroughSingleRecommendation, List<Recommendation> recommendations,
            IRecommendationInput input,
            BasePlotHeuristics heuristics,
            CreateRecommendationDelegate createRecommendationDelegate)
        {
            if (drillDown.IsDrillToBest)
            {
                // Only the first distribution is used to build the best permutation, even when
                // several are supplied.
                ColumnDistribution columnDistribution = columnDistributions[0];
                ColumnPermutation columnPermutation = columnConstraints.GenerateBestPermutation(columnDistribution);
                // The warning is suppressed whenever any alternative exists. For example, two
                // distributions set it to true regardless of what the constraints generate.
                bool supressDifferentRecommendationsWarning = supressDrillThroughSingleRecommendation ||
                                                              columnDistributions.Count > 1 ||
                                                              columnConstraints.GeneratesMultipleCategoricalPermutations() ||
                                                              columnConstraints.GeneratesMultipleMeasurePermutations(columnDistribution.MeasureDistribution);

                DrillDownInfo drillDownInfo = drillDown.DrillToBest(supressDifferentRecommendationsWarning).CreateDrillDownInfo();
                recommendations.Add(createRecommendationDelegate.Invoke(drillDownInfo, dataTable, columnPermutation,
                    input, heuristics));

                return true;
            }
            if (drillDown.IsDrillingFurther)
            {
                // FindPrimaryAxisPermutation counts up from the current plotSubTypeIndex, so
                // DrillIndex is matched against this running number rather than against a position
                // within this call.
                if (!this.FindPrimaryAxisPermutation(drillDown.DrillIndex, ref plotSubTypeIndex, columnConstraints, columnDistributions,
                    out ColumnPermutation primaryAxisPermutationDrilledTo, out List<ColumnDistribution> primaryAxisDistributionInfoDrilledTo))
                {
                    return false;
                }
                else
                {
                    // After shifting, every full permutation whose projection equals the chosen
                    // primary arrangement is listed, each with its own index starting at 0.
                    DrillDown newDrillDown = drillDown.Shift();
                    this.CreateRecommendationsForPrimaryAxesPermutation(dataTable, primaryAxisDistributionInfoDrilledTo, newDrillDown,
                        columnConstraints, primaryAxisPermutationDrilledTo,
                        recommendations, input, heuristics, createRecommendationDelegate);
                    return true;
                }
            }


            List<List<ColumnDistribution>> primaryAxesDistributions = this.CreatePrimaryAxesDistributions(columnDistributions);
            // Having more than one group of distributions is itself enough to rule out drilling
            // straight through.
            supressDrillThroughSingleRecommendation =
                supressDrillThroughSingleRecommendation || primaryAxesDistributions.Count > 1;
            foreach (List<ColumnDistribution> primaryAxesDistributionInfo in primaryAxesDistributions)
            {
                // A drill-through can only happen when there is a single group with exactly one
                // distinct primary arrangement. The method then returns immediately without
                // numbering anything.
                if (!supressDrillThroughSingleRecommendation &&
                    !this.HasMultiplePrimaryAxesPermutations(columnConstraints, primaryAxesDistributionInfo,
                        out ColumnPermutation singlePrimaryAxisPermutation))
                {
                    DrillDown drillDownOneRecommendation = drillDown.DrillThrough(0);
                    this.CreateRecommendationsForPrimaryAxesPermutation(dataTable, primaryAxesDistributionInfo,
                        drillDownOneRecommendation, columnConstraints, singlePrimaryAxisPermutation, recommendations, input,
                        heuristics, createRecommendationDelegate);

                    return true;
                }

                // Each distinct primary arrangement counts as one sub-type index, whichever group
                // it comes from.
                IEnumerable<ColumnPermutation> primaryAxesPermutations = this.GeneratePrimaryAxesPermutations(columnConstraints, primaryAxesDistributionInfo);
                foreach (ColumnPermutation primaryAxisPermutation in primaryAxesPermutations)
                {
                    if (drillDown.IsInRange(plotSubTypeIndex))
                    {
                        DrillDown drillDownCurrent = drillDown.Recommend(plotSubTypeIndex);

                        // The representative permutation is the first full permutation that
                        // projects onto this arrangement. The flag records whether at least one
                        // more exists.
                        bool supressingNonBestColumnsWarning =
                            this.HasMultiplePermutationsForPrimaryAxesPermutation(columnConstraints, primaryAxesDistributionInfo,
                                primaryAxisPermutation, out ColumnPermutation columnPermutation);

                        DrillDownInfo drillDownInfo = drillDownCurrent.DrillToBest(supressingNonBestColumnsWarning).CreateDrillDownInfo();
                        recommendations.Add(createRecommendationDelegate.Invoke(drillDownInfo, dataTable, columnPermutation,
                            input, heuristics));
                    }

                    // The counter advances even for arrangements outside the range, so the numbers
                    // stay aligned with the counting in FindPrimaryAxisPermutation.
                    plotSubTypeIndex++;
                    // Stops as soon as the next index lies beyond the range, so later arrangements
                    // are never generated.
                    if (drillDown.IsBeyondRange(plotSubTypeIndex))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Numbers the permutations locally from 0, independent of plotSubTypeIndex, and stops as
        /// soon as the count passes the range.
        /// </summary>
        private static void CreateRecommendationsForPermutations(DataTable dataTable,
            IEnumerable<ColumnPermutation> permutations, DrillDown drillDown, List<Recommendation> recommendations,
            IRecommendationInput input, BasePlotHeuristics heuristics, CreateRecommendationDelegate createRecommendationDelegate)
        {
            int count = 0;
            foreach (ColumnPermutation permutation in permutations)
            {
                if (drillDown.IsInRange(count))
                {
                    DrillDownInfo drillDownInfo = drillDown.Recommend(count).CreateDrillDownInfo();
                    recommendations.Add(
                        createRecommendationDelegate.Invoke(drillDownInfo, dataTable, permutation, input, heuristics));
                }

                count++;
                if (drillDown.IsBeyondRange(count))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Stops after seeing a second element. For [a, b, c] it returns true with firstValue = a,
        /// for [a] it returns false with a, and for an empty sequence it returns false with
        /// default(T).
        /// </summary>
        private static bool HasMultipleEntries<T>(IEnumerable<T> enumerable, out T firstValue)
        {
            firstValue = default(T);
            int count = 0;
            foreach (T value in enumerable)
            {
                count++;
                if (count > 1)
                {
                    return true;
                }

                firstValue = value;
            }

            return false;
        }

        /// <summary>
        /// Picks the counts at the primary indices. For example, primaryCategoricalAxes {1} applied
        /// to CategoricalDistribution {2, 1} gives {1}.
        /// </summary>
        private ColumnDistribution CreatePrimaryAxesDistribution(ColumnDistribution columnDistribution)
        {
            int[] primaryCategoricalDistribution = new int[this.primaryCategoricalAxes.Length];
            for (int i = 0; i < this.primaryCategoricalAxes.Length; i++)
            {
                int index = this.primaryCategoricalAxes[i];
                primaryCategoricalDistribution[i] = columnDistribution.CategoricalDistribution[index];
            }

            int[] primaryMeasureDistribution = new int[this.primaryMeasureAxes.Length];
            for (int i = 0; i < this.primaryMeasureAxes.Length; i++)
            {
                int index = this.primaryMeasureAxes[i];
                primaryMeasureDistribution[i] = columnDistribution.MeasureDistribution[index];
            }

            return new ColumnDistribution(primaryCategoricalDistribution, primaryMeasureDistribution);
        }

        /// <summary>
        /// Groups distributions by their projection, relying on ColumnDistribution equality and
        /// hashing. Groups appear in the order their projection first occurs, and each group keeps
        /// its members in input order.
        /// </summary>
        private List<List<ColumnDistribution>> CreatePrimaryAxesDistributions(
            List<ColumnDistribution> columnDistributions)
        {
            var dictionary = new Dictionary<ColumnDistribution, List<ColumnDistribution>>();
            var primaryAxesDistributions = new List<List<ColumnDistribution>>();
            foreach (ColumnDistribution columnDistribution in columnDistributions)
            {
                ColumnDistribution primaryAxesDistribution = CreatePrimaryAxesDistribution(columnDistribution);
                if (!dictionary.TryGetValue(primaryAxesDistribution, out List<ColumnDistribution> distributions))
                {
                    distributions = new List<ColumnDistribution>();
                    dictionary.Add(primaryAxesDistribution, distributions);
                    primaryAxesDistributions.Add(distributions);
                }
                distributions.Add(columnDistribution);
            }
            return primaryAxesDistributions;
        }

        /// <summary>
        /// Builds new arrays, but each element is the same List&lt;DataColumn&gt; reference taken
        /// from the source permutation.
        /// </summary>
        private ColumnPermutation CreatePrimaryAxesPermutation(ColumnPermutation columnPermutation)
        {
            List<DataColumn>[] primaryCategoricalPermutation = new List<DataColumn>[this.primaryCategoricalAxes.Length];
            for (int i = 0; i < this.primaryCategoricalAxes.Length; i++)
            {
                int index = this.primaryCategoricalAxes[i];
                primaryCategoricalPermutation[i] = columnPermutation.CategoricalPermutation[index];
            }

            List<DataColumn>[] primaryMeasurePermutation = new List<DataColumn>[this.primaryMeasureAxes.Length];
            for (int i = 0; i < this.primaryMeasureAxes.Length; i++)
            {
                int index = this.primaryMeasureAxes[i];
                primaryMeasurePermutation[i] = columnPermutation.MeasurePermutation[index];
            }

            return new ColumnPermutation(primaryCategoricalPermutation, primaryMeasurePermutation);
        }

        private void CreateRecommendationsForPrimaryAxesPermutation(DataTable dataTable,
            List<ColumnDistribution> columnDistributions, DrillDown drillDown,
            ColumnConstraints columnConstraints, ColumnPermutation primaryAxisPermutationDrilledTo,
            List<Recommendation> recommendations, IRecommendationInput input,
            BasePlotHeuristics heuristics, CreateRecommendationDelegate createRecommendationDelegate)
        {
            var permutations = this.GeneratePermutationsForPrimaryAxesPermutation(columnConstraints,
                columnDistributions, primaryAxisPermutationDrilledTo);

            CreateRecommendationsForPermutations(dataTable, permutations, drillDown, recommendations, input, heuristics, createRecommendationDelegate);
        }

        /// <summary>
        /// Walks the same groups and the same distinct arrangements in the same order as the
        /// listing loop, so the index found here matches the index shown in the list.
        /// </summary>
        private bool FindPrimaryAxisPermutation(int index, ref int plotSubTypeIndex, ColumnConstraints columnConstraints,
            List<ColumnDistribution> columnDistributions, out ColumnPermutation primaryAxisPermutationDrilledTo,
            out List<ColumnDistribution> primaryAxisDistributionInfoDrilledTo)
        {
            var primaryAxesDistributions = this.CreatePrimaryAxesDistributions(columnDistributions);
            primaryAxisPermutationDrilledTo = null;
            primaryAxisDistributionInfoDrilledTo = null;

            foreach (List<ColumnDistribution> primaryAxesDistributionInfo in primaryAxesDistributions)
            {
                IEnumerable<ColumnPermutation> permutations = this.GeneratePrimaryAxesPermutations(columnConstraints, primaryAxesDistributionInfo);
                foreach (ColumnPermutation primaryAxisPermutation in permutations)
                {
                    if (plotSubTypeIndex == index)
                    {
                        primaryAxisPermutationDrilledTo = primaryAxisPermutation;
                        primaryAxisDistributionInfoDrilledTo = primaryAxesDistributionInfo;
                        return true;
                    }

                    plotSubTypeIndex++;
                }
            }
            // Falls through with both out values still null when the counter never reaches the
            // index.
            return false;
        }

        private IEnumerable<ColumnPermutation> GeneratePermutationsForPrimaryAxesPermutation(ColumnConstraints columnConstraints, List<ColumnDistribution> columnDistributions, ColumnPermutation primaryAxisPermutationDrilledTo)
        {
            // Lazily regenerates every full permutation and yields only those whose projection
            // equals the target, relying on ColumnPermutation.Equals.
            foreach (ColumnPermutation columnPermutation in columnConstraints.GenerateColumnPermutations(columnDistributions))
            {
                ColumnPermutation primaryAxesPermutation = this.CreatePrimaryAxesPermutation(columnPermutation);
                if (primaryAxisPermutationDrilledTo.Equals(primaryAxesPermutation))
                {
                    yield return columnPermutation;
                }
            }
        }

        private IEnumerable<ColumnPermutation> GeneratePrimaryAxesPermutations(ColumnConstraints columnConstraints,
            List<ColumnDistribution> columnDistributions)
        {
            // The HashSet removes repeated projections and yields each one the first time it
            // appears. Numbering therefore stays stable only while GenerateColumnPermutations
            // returns permutations in the same order on every run.
            var primaryAxesPermutations = new HashSet<ColumnPermutation>();
            foreach (ColumnPermutation columnPermutation in columnConstraints.GenerateColumnPermutations(columnDistributions))
            {
                ColumnPermutation primaryAxesPermutation = this.CreatePrimaryAxesPermutation(columnPermutation);
                if (!primaryAxesPermutations.Contains(primaryAxesPermutation))
                {
                    primaryAxesPermutations.Add(primaryAxesPermutation);
                    yield return primaryAxesPermutation;
                }
            }
        }

        private bool HasMultiplePermutationsForPrimaryAxesPermutation(ColumnConstraints columnConstraints, List<ColumnDistribution> columnDistributions, ColumnPermutation primaryAxisPermutation, out ColumnPermutation bestPermutation)
        {
            // The out value is the first matching full permutation, or null when none match.
            var permutations = this.GeneratePermutationsForPrimaryAxesPermutation(columnConstraints, columnDistributions, primaryAxisPermutation);
            return HasMultipleEntries(permutations, out bestPermutation);
        }

        private bool HasMultiplePrimaryAxesPermutations(ColumnConstraints columnConstraints, List<ColumnDistribution> columnDistributions,
            out ColumnPermutation bestPrimaryAxisPermutation)
        {
            // Enumeration stops after two distinct projections, so the full permutation set is
            // generated only as far as needed.
            var primaryAxesPermutations = this.GeneratePrimaryAxesPermutations(columnConstraints, columnDistributions);
            return HasMultipleEntries(primaryAxesPermutations, out bestPrimaryAxisPermutation);
        }
    }
}
