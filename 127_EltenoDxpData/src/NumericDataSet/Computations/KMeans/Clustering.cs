/*
 * Runs k-means over the rows of a numeric matrix entirely inside the constructor. Rows become
 * ElementInfo objects; for correlation they are centred and scaled to unit length, or set aside as
 * degenerate. Clusters are seeded from the data, assignment and centroid updates repeat, and the
 * clusters are then sorted, renumbered and scored. Euclidean distance treats smaller as more
 * similar, while correlation treats larger as more similar; similarityRangeSign multiplies values
 * so that one "less than" test means "more similar" for both. Afterwards callers only read element
 * cluster numbers, scores and a text annotation.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.NumericDataSet.Computations.KMeans
{
    [DoNotUseOutsideAssembly]
    internal sealed class Clustering
    {
        private readonly List<Cluster> clusters;
        private readonly List<ElementInfo> elements;
        /// <summary>
        /// True when at least one row was too flat to normalize under correlation; such rows live
        /// in degenerateCluster.
        /// </summary>
        private readonly bool hasDegenerateElement;
        private readonly int maxIterationCount;
        /// <summary>
        /// Largest centred row norm seen under correlation; it stays 0 for Euclidean.
        /// </summary>
        private readonly double maxNorm;
        /// <summary>
        /// All-zero point; Euclidean clusters are sorted by their distance from it.
        /// </summary>
        private readonly ElementInfo minElement;
        private readonly KMeansSimilarityMeasure similarityMeasure;
        /// <summary>
        /// The least similar value of the measure: double.MaxValue for Euclidean, -1 for
        /// correlation.
        /// </summary>
        private readonly double similarityRangeMax;
        /// <summary>
        /// The most similar value: 0 for Euclidean, 1 for correlation; the scores measure how far
        /// elements fall from it.
        /// </summary>
        private readonly double similarityRangeMin;
        /// <summary>
        /// +1 for Euclidean, -1 for correlation; multiplying by it turns "more similar" into
        /// "smaller" in every comparison.
        /// </summary>
        private readonly int similarityRangeSign;
        private readonly int variableCount;
        /// <summary>
        /// Holds degenerate rows and has number 0; it is not in clusters, so it is never assigned
        /// to, sorted or reported.
        /// </summary>
        private Cluster degenerateCluster;

        public Clustering(int maxClusterCount, KMeansSimilarityMeasure similarityMeasure, int maxIterationCount, IEnumerable<double[]> mat, int varCount)
        {
            // Rejects varCount or maxClusterCount below 1 and a null matrix; maxIterationCount is
            // not checked, and at least one iteration runs anyway.
            Robustness.ValidateArgumentRange("varCount", 1, double.MaxValue, varCount);
            Robustness.ValidateArgumentRange("maxClusterCount", 1, double.MaxValue, maxClusterCount);
            Robustness.ValidateArgumentNotNull("mat", mat);

            this.similarityMeasure = similarityMeasure;
            this.maxIterationCount = maxIterationCount;
            TotalIterationCount = 0;
            degenerateCluster = null;
            variableCount = varCount;
            minElement = new ElementInfo(varCount);

            switch (SimilarityMeasure)
            {
                case KMeansSimilarityMeasure.Euclidean:
                    similarityRangeMax = double.MaxValue;
                    similarityRangeMin = 0;
                    similarityRangeSign = 1;
                    break;
                case KMeansSimilarityMeasure.Correlation:
                    similarityRangeMax = -1;
                    similarityRangeMin = 1;
                    similarityRangeSign = -1;
                    break;
            }

            hasDegenerateElement = false;
            elements = new List<ElementInfo>();
            // Each input array is wrapped without copying, so the centring and normalizing below
            // change the caller's rows.
            foreach (double[] p in mat)
            {
                ElementInfo element = new ElementInfo(p);
                elements.Add(element);
                if (SimilarityMeasure == KMeansSimilarityMeasure.Correlation)
                {
                    element.SubtractAverage();
                    double norm = element.CalculateNorm();
                    if (norm > maxNorm)
                    {
                        maxNorm = norm;
                    }
                }
            }
            clusters = new List<Cluster>(maxClusterCount);
            for (int i = 0; i < maxClusterCount; i++)
            {
                clusters.Add(new Cluster(i + 1, varCount));
            }

            if (SimilarityMeasure == KMeansSimilarityMeasure.Correlation)
            {
                foreach (ElementInfo element in elements)
                {
                    // A row is degenerate when its centred norm is at most a millionth of the
                    // largest, e.g. at most 1e-5 when maxNorm is 10. A constant row has norm 0,
                    // and if every row is constant, maxNorm is 0 and all rows are degenerate.
                    if (element.Norm <= maxNorm * 1e-06)
                    {
                        element.Degenerate = true;
                        hasDegenerateElement = true;
                        continue;
                    }
                    element.Normalize();
                }
                if (hasDegenerateElement)
                {
                    degenerateCluster = new Cluster(0, variableCount);
                }
            }
            
            // Order matters: seeding places the starting centroids and detaches every element,
            // iteration assigns the elements, and scoring needs the final membership and
            // CentroidSimilarity values.
            DataOrientedInitialCentroids();
            ComputeClustering();
            ComputeClusteringScores();
        }

        public double ClusteringSquareSumScore
        {
            get
            {
                double sum = 0;
                foreach (Cluster cluster in clusters)
                {
                    if (!cluster.IsEmpty)
                    {
                        sum += cluster.SumSquareCentroidDistances;
                    }
                }
                return sum;
            }
        }

        public KMeansSimilarityMeasure SimilarityMeasure
        {
            get { return similarityMeasure; }
        }

        public double SimilarityMeasureLeastSimilarValue
        {
            get { return similarityRangeMax; }
        }

        public double SimilarityMeasureMostSimilarValue
        {
            get { return similarityRangeMin; }
        }

        public int TotalIterationCount { get; private set; }

        public string GenerateResultAnnotation()
        {
            StringBuilder builder = new StringBuilder();
            string measure;

            // Any measure other than the two known ones throws ArgumentException.
            switch (SimilarityMeasure)
            {
                case KMeansSimilarityMeasure.Euclidean:
                    measure = "Euclidean";
                    break;
                case KMeansSimilarityMeasure.Correlation:
                    measure = Resources.SimilarityMeasureCorrelation;
                    break;
                default:
                    throw new ArgumentException("Unknown similarity measure.");
            }

            int clusterCount = 0;
            foreach (Cluster cluster in clusters)
                if (!cluster.IsEmpty)
                    clusterCount++;
            builder.Append(Localization.Format(Resources.KMeansAnnotationHeading, Resources.AnnotationCalculationLineGroupSeparator));
            builder.Append(Localization.Format(Resources.KMeansAnnotationMaxClusters, "Max clusters: " + MyFormat(clusters.Count)));

            builder.Append(Localization.Format(Resources.AnnotationSimilarityMeasure, measure));

            string initializationMode = Resources.ClusterInitializationDataCentroidOriented;

            builder.Append(Localization.Format(Resources.KMeansAnnotationClusterInitialization, initializationMode));
            builder.AppendLine();
            builder.Append(Localization.Format(Resources.AnnotationCalculationResult, Localization.Format(Resources.AnnotationCalculationLineGroupSeparator)));
           
            builder.Append(Localization.Format(Resources.KMeansAnnotationObtainedClusters, MyFormat(clusterCount)));
            builder.Append(Localization.Format(Resources.AnnotationIterations, MyFormat(TotalIterationCount)));
            builder.Append(Localization.Format(Resources.ClusterAnnotationScore, MyFormat(GetTotalClusteringSquareSumScore())));

            builder.Append(Localization.Format(Resources.AnnotationSimilarityMeasureMostSimilarValue, MyFormat(SimilarityMeasureMostSimilarValue)));
            builder.AppendLine(Localization.Format(Resources.AnnotationSimilarityMeasureLeastSimilarValue, MyFormat(SimilarityMeasureLeastSimilarValue)));

            builder.AppendLine();

            // Empty clusters were sorted to the end and numbered last, so the running number
            // printed for each non-empty cluster equals its ClusterNumber.
            int clusterNumber = 0;
            foreach (Cluster cluster in clusters)
                if (!cluster.IsEmpty)
                {
                    builder.Append(Localization.Format(Resources.ClusterAnnotationHeading, MyFormat(clusterNumber + 1)));
                    builder.AppendLine();
                    builder.Append(Localization.Format(Resources.ClusterAnnotationScore, MyFormat(cluster.SumSquareCentroidDistances)));
                    builder.Append(Localization.Format(Resources.AnnotationSimilarityMeasureLeastSimilarValue, MyFormat(cluster.WorstCentroidSimilarity)));
                    builder.Append(Localization.Format(Resources.ClusterAnnotationRadius, MyFormat(cluster.AverageCentroidSimilarity)));
                    // When there is no other non-empty cluster, the nearest neighbour is null and
                    // 1 is printed in its place.
                    int neighborNumber = cluster.NearestCluster == null ? 1 : cluster.NearestCluster.ClusterNumber;
                    builder.Append(Localization.Format(Resources.ClusterAnnotationNearestNeighbor, MyFormat(neighborNumber)));
                    builder.Append(Localization.Format(Resources.ClusterAnnotationNearestNeighborSimilarity, MyFormat(cluster.NearestClusterSimilarity)));
                    builder.AppendLine(Resources.AnnotationCalculationLineGroupSeparator);
                    builder.AppendLine();

                    clusterNumber++;
                }

            return builder.ToString();
        }

 
 
        /// <summary>
        /// Valid after construction; degenerate rows report 0, the number of degenerateCluster.
        /// </summary>
        public int GetElementClusterNumber(int elementIndex)
        {
            return elements[elementIndex].Cluster.ClusterNumber;
        }

        public bool HasElements
        {
            get { return elements.Count > 0; }
        }


        /// <summary>
        /// Formats with the resource format string under the current culture, so number formatting
        /// follows the user's locale.
        /// </summary>
        private static string MyFormat(double value)
        {
            return string.Format(System.Globalization.NumberFormatInfo.CurrentInfo, Resources.KMeansAnnotationFormatString, value);
        }



        private class CompareClusters : IComparer<Cluster>
        {
            /// <summary>
            /// Puts non-empty clusters first, in ascending SortSimilarity, and empty clusters last;
            /// two empty clusters compare equal.
            /// </summary>
            public int Compare(Cluster i, Cluster j)
            {
                if (i == j)
                    return 0;
                else if (i.IsEmpty)
                    if (j.IsEmpty)
                        return 0;
                    else
                        return 1;
                else if (j.IsEmpty)
                    return -1;
                else if (i.SortSimilarity < j.SortSimilarity)
                    return -1;
                else if (i.SortSimilarity > j.SortSimilarity)
                    return 1;
                else return 0;
            }
        }

        private class IndexCompare : IComparer<int>
        {
            private readonly IList<double> similarityContainer;

            public IndexCompare(IList<double> similarityContainer)
            {
                this.similarityContainer = similarityContainer;
            }

            /// <summary>
            /// Orders positions by the values they index in similarityContainer, ascending, so the
            /// list of positions is reordered while the values stay put.
            /// </summary>
            public int Compare(int i, int j)
            {
                if (similarityContainer[i] < similarityContainer[j])
                    return -1;
                else if (similarityContainer[i] > similarityContainer[j])
                    return 1;
                else return 0;
            }
        }


        /// <summary>
        /// Returns the Euclidean distance, throwing on infinity, or the dot product for
        /// correlation; any other measure yields 0.
        /// </summary>
        private double CalculateSimilarity(Cluster e1, ElementInfo e2)
        {
            switch (SimilarityMeasure)
            {
                case KMeansSimilarityMeasure.Euclidean:
                    {
                        double result = e1.CalculateEuclideanDistance(e2);
                        if (Double.IsInfinity(result))
                            throw ExceptionHelper.InvalidOperation("Infinite value in distance calculation for KMeans clustering.");
                        return result;
                    }
                case KMeansSimilarityMeasure.Correlation:
                    return e1.CalculateDotProduct(e2);
            }
            return 0;
        }
        private double CalculateSimilarity(Cluster e1, Cluster e2)
        {
            switch (SimilarityMeasure)
            {
                case KMeansSimilarityMeasure.Euclidean:
                    {
                        double result = e1.CalculateEuclideanDistance(e2);
                        if (Double.IsInfinity(result))
                            throw ExceptionHelper.InvalidOperation("Infinite value in distance calculation for KMeans clustering.");
                        return result;
                    }
                case KMeansSimilarityMeasure.Correlation:
                    return e1.CalculateDotProduct(e2);
            }
            return 0;
        }

        private void ComputeClustering()
        {
            int numberElementsReassigned;
            // The do-while makes at least one pass even when maxIterationCount is 0 or less, and
            // the loop stops early once a pass moves no element.
            do
            {
                TotalIterationCount++;
                numberElementsReassigned = IterateClusterMembership();
                if (numberElementsReassigned <= 0)
                    break;
                // Only clusters whose membership changed this pass get a new centroid; degenerate
                // and empty clusters are skipped, and skipping empty ones avoids dividing by a
                // zero member count.
                foreach (Cluster cluster in clusters)
                    if (!cluster.IsEmpty && !cluster.Degenerate && cluster.HasChanged)
                        cluster.CalculateNewCentroid(SimilarityMeasure);

                // Excluded is cleared only by AddMember, and assignment ignores excluded clusters,
                // so a cluster that empties here stays out for the rest of the run.
                foreach (Cluster cluster in clusters)
                    if (cluster.IsEmpty)
                        cluster.Excluded = true;
            } while (TotalIterationCount < maxIterationCount);

            // The first unit axis; for correlation, a cluster's dot product with it is its first
            // centroid coordinate.
            ElementInfo constantTerm = new ElementInfo(variableCount);
            constantTerm.Values[0] = 1;
            // Sort keys: for Euclidean, the distance from the origin, so (1, 0) with key 1
            // precedes (3, 4) with key 5; for correlation, the negated first coordinate, so 0.9
            // (key -0.9) precedes 0.2 (key -0.2).
            foreach (Cluster cluster in clusters)
            {
                switch (SimilarityMeasure)
                {
                    case KMeansSimilarityMeasure.Euclidean:
                        cluster.SortSimilarity = CalculateSimilarity(cluster, minElement);
                        break;
                    case KMeansSimilarityMeasure.Correlation:
                        cluster.SortSimilarity = similarityRangeSign * CalculateSimilarity(cluster, constantTerm);
                        break;
                }
            }

            // List.Sort is not stable, so clusters with equal keys may come out in either order
            // before renumbering from 1.
            clusters.Sort(new CompareClusters());

            int currentClusterNumber = 1;
            foreach (Cluster cluster in clusters)
            {
                cluster.ClusterNumber = currentClusterNumber++;
            }
        }

        private void ComputeClusteringScores()
        {
            foreach (Cluster cluster in clusters)
            {
                // Start values that any real similarity beats: -MaxValue for Euclidean, so any
                // distance is worse, and +MaxValue for correlation, so any correlation is lower.
                cluster.WorstCentroidSimilarity = -similarityRangeSign * double.MaxValue;
                cluster.NearestClusterSimilarity = similarityRangeMax;
                cluster.NearestCluster = null;
            }
            foreach (ElementInfo element in elements)
            {
                Cluster cluster = element.Cluster;
                if (cluster != null && !cluster.Degenerate)
                {
                    // Adds the square of each element's gap from the most similar value (distance
                    // minus 0, or correlation minus 1), e.g. distances 1 and 2 add 5. The totals
                    // are only added to, which relies on this running once on new clusters.
                    double diff = element.CentroidSimilarity - similarityRangeMin;
                    cluster.SumSquareCentroidDistances += diff * diff;
                    cluster.AverageCentroidSimilarity += element.CentroidSimilarity;
                    // The worst element is the one farthest from its centroid: the largest
                    // distance or the lowest correlation.
                    if (element.CentroidSimilarity * similarityRangeSign > cluster.WorstCentroidSimilarity * similarityRangeSign)
                        cluster.WorstCentroidSimilarity = element.CentroidSimilarity;
                }
            }

            foreach (Cluster cluster in clusters)
            {
                if (!cluster.IsEmpty)
                    cluster.AverageCentroidSimilarity /= cluster.MemberCount;
            }

            // Pairwise search over non-empty clusters: the first other cluster is the starting
            // choice, and a strictly more similar one replaces it. For example, Euclidean
            // distances 4 then 2 keep 2, and correlations 0.3 then 0.8 keep 0.8.
            foreach (Cluster me in clusters)
            {
                if (me.IsEmpty)
                    continue;
                foreach (Cluster other in clusters)
                {
                    if (other == me || other.IsEmpty)
                        continue;
                    double similarity = CalculateSimilarity(me, other);
                    if (me.NearestCluster == null)
                    {
                        me.NearestCluster = other;
                        me.NearestClusterSimilarity = similarity;
                    }
                    if (similarityRangeSign * similarity < similarityRangeSign * me.NearestClusterSimilarity)
                    {
                        me.NearestClusterSimilarity = similarity;
                        me.NearestCluster = other;
                    }
                }
            }

        }



       
        /// <summary>
        /// Seeds starting centroids from the data. All usable rows go into the first cluster, whose
        /// centroid becomes the overall mean, and rows are ranked by similarity to that mean. Each
        /// further cluster is seeded with the least similar row still in the first cluster and
        /// takes the first-cluster rows that lie clearly closer to it than to the mean.
        /// </summary>
        private void DataOrientedInitialCentroids()
        {
            Cluster c1 = clusters[0];

            foreach (ElementInfo element in elements)
            {
                if (!element.Degenerate)
                {
                    element.Cluster = c1;
                    c1.AddMember(element);
                }
                else
                {
                    // Degenerate rows go to degenerateCluster and count as perfectly similar, so
                    // their gap in the scores is 0.
                    element.Cluster = degenerateCluster;
                    element.CentroidSimilarity = similarityRangeMin;
                    degenerateCluster.AddMember(element);
                }
            }

            // There is nothing to seed when there are no rows or every row is degenerate; the
            // other clusters keep their initial state.
            if (c1.IsEmpty)
                return;

            c1.CalculateNewCentroid(SimilarityMeasure);

            
            // Each row's similarity to the overall mean; these values are reused unchanged as the
            // baseline in the seeding loop.
            foreach (ElementInfo element in elements)
            {
                if (element.Cluster == c1)
                    element.CentroidSimilarity = CalculateSimilarity(c1, element);
            }

            // tableIndex maps a c1 member's position to its row index in elements, clusterIndex
            // holds positions 0..m-1 to be sorted, and similarityIndex holds the signed similarity
            // for each position.
            List<int> tableIndex = new List<int>(c1.MemberCount);
            List<int> clusterIndex = new List<int>(c1.MemberCount);
            List<double> similarityIndex = new List<double>(c1.MemberCount);
            
            double similarityFactor = 1;

            int m = 0;
            int i = 0;
            foreach (ElementInfo element in elements)
            {
                if (element.Cluster == c1)
                {
                    tableIndex.Add(i);
                    clusterIndex.Add(m);
                    similarityIndex.Add(similarityRangeSign * element.CentroidSimilarity);
                    m++;
                }

                i++;
            }

            // After sorting, clusterIndex runs from most to least similar to the mean, so scanning
            // from the end finds the least similar rows first.
            clusterIndex.Sort(0, c1.MemberCount, new IndexCompare(similarityIndex));

            int k;
            // Each pass first returns every non-degenerate row to c1, then seeds clusters 1
            // onward. A pass that runs out of candidates raises similarityFactor by half and
            // starts over, so each seed takes fewer rows. Retries end once the factor reaches 100
            // (at most 12 passes, since 1.5^11 is about 86.5 and 1.5^12 about 129.7) or when the
            // shortage hits the last cluster.
            do
            {
                foreach (ElementInfo element in elements)
                {
                    if (!element.Degenerate && element.Cluster != c1)
                    {
                        if (element.Cluster != null)
                        {
                            element.Cluster.RemoveMember(element);
                        }
                        element.Cluster = c1;
                        c1.AddMember(element);
                    }
                }
               
                // l is the highest sorted position still worth scanning; each seed lowers it, so
                // later seeds come from rows more similar to the mean.
                int l = c1.MemberCount - 1;
                for (k = 1; k < clusters.Count; k++)
                {
                    int j = l;
                    for (; j > 0; j--)
                        if (elements[tableIndex[clusterIndex[j]]].Cluster == c1)
                        {
                            break;
                        }
                    // Position 0, the row most similar to the mean, is never picked as a seed;
                    // reaching it means no candidate remains in c1.
                    if (j == 0)
                    {
                        similarityFactor *= 1.5;
                        break;
                    }
                    l = j - 1;
                    // The seed row moves from c1 to cluster k, whose centroid then equals that
                    // row.
                    clusters[k].AddMember(elements[tableIndex[clusterIndex[j]]]);
                    elements[tableIndex[clusterIndex[j]]].Cluster = clusters[k];
                    c1.RemoveMember(elements[tableIndex[clusterIndex[j]]]);
                    clusters[k].CalculateNewCentroid(similarityMeasure);
                    foreach (ElementInfo element in elements)
                    {
                        // A c1 row moves to cluster k when similarityFactor times its gap to the
                        // seed is smaller than its gap to the mean. For Euclidean with factor 1.5,
                        // a row at distance 4 from the mean moves only if it is under 2.67 from
                        // the seed. Cluster k's centroid is not recomputed as rows join.
                        if (element.Cluster == c1 && similarityFactor * similarityRangeSign * (CalculateSimilarity(clusters[k], element) - similarityRangeMin) < similarityRangeSign * (element.CentroidSimilarity - similarityRangeMin))
                        {
                            element.Cluster = clusters[k];
                            clusters[k].AddMember(element);
                            c1.RemoveMember(element);
                        }
                    }


                }
            } while ((k < clusters.Count - 1) && (similarityFactor < 100));

            // Clusters the loop never reached get the zero vector as their centroid.
            for (; k < clusters.Count; k++)
            {
                clusters[k].SetToZero();
            }
            // Memberships and sums are cleared but centroids are kept, and non-degenerate rows are
            // detached, so the first assignment pass counts every such row as reassigned.
            foreach (Cluster cluster in clusters)
            {
                cluster.RemoveAll();
            }
            foreach (ElementInfo element in elements)
            {
                if (!element.Degenerate)
                    element.Cluster = null;
            }
        }

        private double GetTotalClusteringSquareSumScore()
        {
            double sum = 0;
            foreach (Cluster cluster in clusters)
            {
                if (!cluster.IsEmpty)
                    sum += cluster.SumSquareCentroidDistances;
            }
            return sum;
        }

        private int IterateClusterMembership()
        {
            double distance = 0;

            int changed = 0;

            // HasChanged is reset so that after this pass it marks only clusters that gained or
            // lost a row.
            foreach (Cluster cluster in clusters)
            {
                cluster.HasChanged = false;
            }
            foreach (ElementInfo element in elements)
            {
                // Rows in degenerateCluster stay there for good.
                if (degenerateCluster != null && element.Cluster == degenerateCluster)
                    continue;

                // Sentinel worse than any real value: double.MaxValue for distances, and
                // double.MinValue, the most negative double, for correlations.
                double minValue = similarityRangeSign == 1 ? double.MaxValue : double.MinValue;
                Cluster nearestCluster = null;
                foreach (Cluster cluster in clusters)
                {
                    if (cluster.Degenerate)
                        continue;
                    if (cluster.Excluded)
                        continue;
                    switch (SimilarityMeasure)
                    {
                        case KMeansSimilarityMeasure.Euclidean:
                            {
                                distance = cluster.CalculateEuclideanDistance(element);
                                if (double.IsInfinity(distance))
                                    throw ExceptionHelper.InvalidOperation("Infinite value in distance calculation for KMeans clustering.");
                                break;
                            }
                        case KMeansSimilarityMeasure.Correlation:
                            distance = cluster.CalculateDotProduct(element);
                            break;
                    }
                    // The comparison is strict, so on ties the earlier cluster in list order wins.
                    if (similarityRangeSign * distance < similarityRangeSign * minValue)
                    {
                        nearestCluster = cluster;
                        minValue = distance;
                    }
                }

                // A row stays unassigned when no cluster is eligible; otherwise the move is
                // counted and both clusters' sums are updated.
                if (nearestCluster != null && nearestCluster != element.Cluster)
                {
                    ++changed;
                    nearestCluster.AddMember(element);
                    if (element.Cluster != null)
                    {
                        element.Cluster.RemoveMember(element);
                    }
                    element.Cluster = nearestCluster;
                }
                // Stored even when the row did not move; it is measured against the centroid as it
                // stood before the recompute that follows this pass.
                element.CentroidSimilarity = minValue;
            }
            return changed;
        }


    }
}
