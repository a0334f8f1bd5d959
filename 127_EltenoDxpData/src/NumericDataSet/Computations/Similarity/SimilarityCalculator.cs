/*
 * Ranks a set of curves by how similar each one is to a master curve. Calculate wraps each array
 * in an Element, computes one score per curve with the chosen measure, then sorts a list of
 * indexes with CompareRank and writes ranks 1 to n back by original position. For distance
 * measures smaller scores rank first; for correlation and Tanimoto measures larger scores rank
 * first. SimilarityResult returns ranks and scores, both indexed in input order. Each Element
 * method loops over the master's length and reads the other curve at the same positions.
 */
namespace Elteno.Dxp.Data.NumericDataSet.Computations.Similarity
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Elteno.Dxp.Internal;

    /// <summary>
    /// Calculates similarity measures between a master curve and a number of other curves.
    /// </summary>
    internal static class SimilarityCalculator
    {
        /// <summary>
        /// Calculates similarities between a master element and a number of elements.
        /// 
        /// <para>
        /// The similarites are calculated as per the identified function.
        /// ORDER is the used to rank the similarites:
        /// Rank 1 is the curve with the highest similarity. The rank 1 function evaluates to "the highest similarity".
        /// Rank 2 is the curve with second highest similarity. The rank 2 function evaluates to "a higher or equal similarity than all but one the other curves".
        /// Rank n is the curve with lowest similarity. The rank n function evaluates to "a higher or equal similarity than n-1 other curves". 
        /// </para>
        /// </summary>
        public static SimilarityResult Calculate(IEnumerable<double[]> matrixElementValues, double[] masterValues, LineSimilarityMeasure similarityFunction)
        {
            // matrixElementValues is enumerated once here; every later step works on the elements
            // list.
            Element master = new Element(masterValues);
            List<Element> elements = new List<Element>();
            foreach (double[] doubles in matrixElementValues)
                elements.Add(new Element(doubles));
            List<int> order = new List<int>(elements.Count);
            int[] elementOrder = new int[elements.Count];
            double[] similarites = new double[elements.Count];
            // ranks[i] will hold the rank of input curve i, not the curve that holds rank i.
            int[] ranks = new int[elements.Count];
            for (int i = 0; i < elements.Count; i++)
            {
                order.Add(i);
                elementOrder[i] = i;
                Element e = elements[i];
                // Any measure without a case throws before any ranking is done.
                switch (similarityFunction)
                {
                    case LineSimilarityMeasure.Euclidean:
                        similarites[i] = master.CalculateEuclideanDistance(e);
                        break;
                    case LineSimilarityMeasure.CityBlock:
                        similarites[i] = master.CalculateCityBlockDistance(e);
                        break;
                    case LineSimilarityMeasure.CosineCorrelation:
                        similarites[i] = master.CalculateCosineCorrelation(e);
                        break;
                    case LineSimilarityMeasure.Correlation:
                        similarites[i] = master.CalculateCorrelation(e);
                        break;
                    case LineSimilarityMeasure.UnsignedCorrelation:
                        similarites[i] = master.CalculateUnsignedCorrelation(e);
                        break;
                    case LineSimilarityMeasure.SlopeEuclidean:
                        similarites[i] = master.CalculateSlopeDistance(e);
                        break;
                    case LineSimilarityMeasure.Tanimoto:
                        similarites[i] = master.CalculateTanimotoCoefficient(e);
                        break;
                    default:
                        throw new ArgumentException("Similarity measure not defined.");
                }
            }

            // The comparer reads the score array directly, so it must be filled before sorting.
            CompareRank compareRank = new CompareRank(similarites, similarityFunction);
            // List.Sort is not stable, so curves with equal scores get their ranks in no
            // guaranteed order.
            order.Sort(0, order.Count, compareRank);
            int r = 1;
            // For Euclidean scores [3, 1, 2], order sorts to [1, 2, 0], giving ranks[1]=1,
            // ranks[2]=2 and ranks[0]=3.
            for (int i = 0; i < elements.Count; i++)
                ranks[order[i]] = r++;
            return new SimilarityResult(ranks, similarites);
        }

        /// <summary>
        /// Compares two curve indexes by their scores, with the direction set by the measure.
        /// </summary>
        private class CompareRank : IComparer<int>
        {
            private readonly LineSimilarityMeasure similarityMeasure;
            private readonly double[] values;

            public CompareRank(double[] values, LineSimilarityMeasure similarityMeasure)
            {
                this.values = values;
                this.similarityMeasure = similarityMeasure;
            }

            public int Compare(int i, int j)
            {
                switch (similarityMeasure)
                {
                    case LineSimilarityMeasure.Euclidean:
                    case LineSimilarityMeasure.CityBlock:
                    case LineSimilarityMeasure.SlopeEuclidean:
                    default:
                        // Ascending order, so the smallest distance ranks first; any measure not
                        // listed also falls here, and a NaN score compares as equal to everything.
                        return values[i] < values[j] ? -1 : values[i] > values[j] ? 1 : 0;
                    case LineSimilarityMeasure.CosineCorrelation:
                    case LineSimilarityMeasure.Correlation:
                    case LineSimilarityMeasure.UnsignedCorrelation:
                    case LineSimilarityMeasure.Tanimoto:
                        // Descending order, so the highest correlation or coefficient ranks first.
                        return values[i] > values[j] ? -1 : values[i] < values[j] ? 1 : 0;
                }
            }
        }

        /// <summary>
        /// Holds the array reference as given and computes one measure against another Element.
        /// </summary>
        private class Element
        {
            private readonly double[] values;

            public Element(double[] values)
            {
                this.values = values;
            }

            /// <summary>
            /// Sum of absolute differences: [1, 2] against [2, 4] gives 1 + 2 = 3.
            /// </summary>
            public double CalculateCityBlockDistance(Element e2)
            {
                double[] y = e2.values;

                double sum = 0.0;
                for (int i = 0; i < values.Length; i++)
                    sum += Math.Abs(values[i] - y[i]);
                return sum;
            }

            /// <summary>
            /// Pearson correlation, computed as covariance divided by the product of both standard
            /// deviations.
            /// </summary>
            public double CalculateCorrelation(Element e2)
            {
                int included = 0;

                double meanx = 0;
                double meany = 0;
                double varx = 0;
                double vary = 0;
                double covar = 0;

                for (int i = 0; i < values.Length; i++)
                {
                    meanx += values[i];
                    meany += e2.values[i];
                    included++;
                }

                // With an empty curve, included is 0 and the means become NaN, but the variances
                // stay 0, so the method returns 0 below.
                meanx /= included;
                meany /= included;

                for (int i = 0; i < values.Length; i++)
                {
                    double d = values[i] - meanx;
                    varx += d * d;

                    d = e2.values[i] - meany;
                    vary += d * d;
                }

                for (int i = 0; i < values.Length; i++)
                    covar += (values[i] - meanx) * (e2.values[i] - meany);

                // A constant curve has zero variance; it returns 0 instead of dividing by zero.
                if (varx == 0 || vary == 0)
                    return 0;
                // [1, 2, 3] against [2, 4, 6] gives 1; reversing the second curve gives -1.
                return covar / Math.Sqrt(varx) / Math.Sqrt(vary);
            }

            /// <summary>
            /// Cosine of the angle between the two vectors; bMagnitude belongs to this curve and
            /// aMagnitude to the other.
            /// </summary>
            public double CalculateCosineCorrelation(Element e2)
            {
                double aMagnitude = 0;
                double bMagnitude = 0;
                double product = 0;

                for (int i = 0; i < values.Length; i++)
                {
                    bMagnitude += values[i] * values[i];
                    aMagnitude += e2.values[i] * e2.values[i];
                    product += values[i] * e2.values[i];
                }

                // If either vector is all zeros, the result is 0 rather than a division by zero.
                if (bMagnitude == 0 || aMagnitude == 0)
                    return 0;

                return product / Math.Sqrt(bMagnitude) / Math.Sqrt(aMagnitude);
            }

            public double CalculateEuclideanDistance(Element e2)
            {
                double[] y = e2.values;

                double sumSquared = 0.0;
                for (int i = 0; i < values.Length; i++)
                {
                    double d = values[i] - y[i];
                    sumSquared += d * d;
                }

                return Math.Sqrt(sumSquared);
            }

            /// <summary>
            /// Compares step-to-step changes instead of levels: master [1, 3] against [2, 5] gives
            /// |2 - 3| = 1, so curves that differ only by a constant offset score 0.
            /// </summary>
            public double CalculateSlopeDistance(Element e2)
            {
                double[] y = e2.values;
                double sumSquared = 0.0;
                // Curves with fewer than two points have no steps and score 0.
                for (int i = 0; i < values.Length - 1; i++)
                {
                    double d = values[i + 1] - values[i] - y[i + 1] + y[i];
                    sumSquared += d * d;
                }

                return Math.Sqrt(sumSquared);
            }

            /// <summary>
            /// Computes product / (|this|² + |other|² - product); [1, 1] against [1, 1] gives 2 /
            /// (2 + 2 - 2) = 1.
            /// </summary>
            public double CalculateTanimotoCoefficient(Element e2)
            {
                double aMagnitude = 0;
                double bMagnitude = 0;
                double product = 0;

                for (int i = 0; i < values.Length; i++)
                {
                    bMagnitude += values[i] * values[i];
                    aMagnitude += e2.values[i] * e2.values[i];
                    product += values[i] * e2.values[i];
                }

                // Two all-zero curves count as identical.
                if (bMagnitude == 0 && aMagnitude == 0)
                    return 1;

                product /= bMagnitude + aMagnitude - product;
                // Caps the result at 1.
                product = Math.Min(product, 1);
                return product;
            }

            /// <summary>
            /// Uses the absolute Pearson value, so mirrored shapes rank as highly as matching ones.
            /// </summary>
            public double CalculateUnsignedCorrelation(Element e2)
            {
                return Math.Abs(CalculateCorrelation(e2));
            }
        }
    }

    /// <summary>
    /// A pair of arrays that contains the calculated similarites and corresponding ranks.
    /// </summary>
    internal class SimilarityResult
    {
        /// <summary>
        /// Both arrays are indexed by input curve position and are returned as stored.
        /// </summary>
        private readonly int[] ranks;
        private readonly double[] similarities;

        public SimilarityResult(int[] ranks, double[] similarities)
        {
            this.ranks = ranks;
            this.similarities = similarities;
        }

        /// <summary>
        /// Gets the ranks.
        /// </summary>
        /// <value>The ranks.</value>
        public int[] Ranks
        {
            get { return ranks; }
        }

        /// <summary>
        /// Gets the similarites.
        /// </summary>
        /// <value>The similarites.</value>
        public double[] Similarites
        {
            get { return similarities; }
        }
    }
}
