/*
 * Keeps one k-means cluster as a running per-variable sum and member count of its elements, from
 * which CalculateNewCentroid derives the centroid, and measures elements or other clusters against
 * that centroid by Euclidean distance or dot product. Clustering drives it: AddMember and
 * RemoveMember adjust the sums and set HasChanged, the centroid moves only when
 * CalculateNewCentroid is called, and the score, neighbour and sort fields are written from
 * outside. A new cluster is excluded, with centroid (1, 0, …, 0), until it gains its first member.
 */
using System;
using System.Text;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.NumericDataSet.Computations.KMeans
{
    [DoNotUseOutsideAssembly]
    internal sealed class Cluster 
    {
        private double average;
        private double averageCentroidSimilarity;
        /// <summary>
        /// Sum of the Values of the current members, per variable; divided by memberCount it gives
        /// the mean centroid.
        /// </summary>
        private readonly double[] allPoints;
        /// <summary>
        /// Centroid coordinates, one per variable; for correlation, CalculateNewCentroid centres
        /// them and scales them to unit length.
        /// </summary>
        private readonly double[] centroidPoint;
        private int clusterNumber;
        private bool degenerate;
        /// <summary>
        /// Set at construction and cleared only by AddMember; Clustering skips excluded clusters
        /// when assigning elements.
        /// </summary>
        private bool excluded;
        private bool hasChanged;
        private int memberCount;
        private double nearestClusterSimilarity;
        /// <summary>
        /// Length of the centroid from the last CalculateNorm; the start value 1 makes Normalize
        /// leave the centroid unchanged before any norm is computed.
        /// </summary>
        private double norm = 1;
        private double sortSimilarity;
        private double sumSquareCentroidDistances;
        private double worstCentroidSimilarity;

        public Cluster(int clusterNumber, int variableCount)
        {
            this.clusterNumber = clusterNumber;
            allPoints = new double[variableCount];
            centroidPoint = new double[variableCount];
            // The starting centroid is the first unit axis; variableCount must be at least 1 or
            // this index throws.
            centroidPoint[0] = 1;
            excluded = true;
        }

        public double AverageCentroidSimilarity
        {
            get { return averageCentroidSimilarity; }
            set { averageCentroidSimilarity = value; }
        }

        public int ClusterNumber
        {
            get { return clusterNumber; }
            set { clusterNumber = value; }
        }

        public bool Degenerate
        {
            get { return degenerate; }
            set { degenerate = value; }
        }

        public bool Excluded
        {
            get { return excluded; }
            set { excluded = value; }
        }

        public bool HasChanged
        {
            get { return hasChanged; }
            set { hasChanged = value; }
        }

        public bool IsEmpty
        {
            get { return memberCount == 0; }
        }

        /// <summary>
        /// Element Values must have at least as many entries as this cluster has variables; only
        /// the sums change, and the centroid stays where it is until CalculateNewCentroid runs.
        /// </summary>
        public void AddMember(ElementInfo element)
        {
            for (int i = 0; i < allPoints.Length; ++i)
            {
                allPoints[i] += element.Values[i];
            }
            memberCount += 1;
            hasChanged = true;
            Excluded = false;
        }

        /// <summary>
        /// Leaves Excluded as it is, so a cluster emptied here still takes part in assignment until
        /// Clustering sets Excluded again.
        /// </summary>
        public void RemoveMember(ElementInfo element)
        {
            for (int i = 0; i < allPoints.Length; ++i)
            {
                allPoints[i] -= element.Values[i];
            }
            memberCount -= 1;
            hasChanged = true;
        }

        /// <summary>
        /// Clears the membership and sums but keeps the centroid and flags, so seeded centroids
        /// survive while elements are detached for a fresh assignment pass.
        /// </summary>
        public void RemoveAll()
        {
            memberCount = 0;
            for (int i = 0; i < allPoints.Length; ++i)
            {
                allPoints[i] = 0;
            }
        }

        public int MemberCount
        {
            get { return memberCount; }
        }

        public Cluster NearestCluster
        {
            get; set;
        }

        public double NearestClusterSimilarity
        {
            get { return nearestClusterSimilarity; }
            set { nearestClusterSimilarity = value; }
        }

        public double SortSimilarity
        {
            get { return sortSimilarity; }
            set { sortSimilarity = value; }
        }

        public double SumSquareCentroidDistances
        {
            get { return sumSquareCentroidDistances; }
            set { sumSquareCentroidDistances = value; }
        }

        public double WorstCentroidSimilarity
        {
            get { return worstCentroidSimilarity; }
            set { worstCentroidSimilarity = value; }
        }
        
        public void CalculateNewCentroid(KMeansSimilarityMeasure similarityMeasure)
        {
            // Copy of the current centroid, restored below if the correlation branch produces a
            // vector with no spread.
            double[] oldCentroidpoint = new double[centroidPoint.Length];

            for (int i = 0; i < centroidPoint.Length; i++)
                oldCentroidpoint[i] = centroidPoint[i];

            for (long j = 0; j < centroidPoint.Length; j++)
            {
                // Callers must make sure the cluster has members, because with memberCount 0 each
                // coordinate becomes NaN or infinity. Example: sums (2, 4, 6) over 2 members give
                // (1, 2, 3).
                centroidPoint[j] = allPoints[j] / MemberCount;
            }
            switch (similarityMeasure)
            {
                case KMeansSimilarityMeasure.Euclidean:
                    CalculateNorm();
                    break;
                case KMeansSimilarityMeasure.Correlation:
                    {
                        // Continuing the example, (1, 2, 3) has average 2 and becomes (-1, 0, 1),
                        // with norm √2, and is then scaled to about (-0.707, 0, 0.707), matching
                        // the centred, unit-length elements.
                        CalculateAverage();
                        SubtractAverage();
                        CalculateNorm();
                        // A centroid whose values are all equal centres to zero length, and
                        // scaling it would divide by about zero, so the previous centroid is kept
                        // instead.
                        if (Norm <= Double.Epsilon)
                        {
                            for (int i = 0; i < centroidPoint.Length; i++)
                                centroidPoint[i] = oldCentroidpoint[i];
                            break;
                        }
                        Normalize();
                    }
                    break;
            }
        }

        public double Norm
        {
            get { return norm; }
            set { norm = value; }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Cluster [ Centroid=(");
            string separator = string.Empty;
            foreach (double v in centroidPoint)
            {
                builder.Append(separator);
                separator = ", ";
                builder.Append(v.ToString(Localization.InvariantCulture));
            }
            builder.Append(")]");
            return builder.ToString();
        }

        /// <summary>
        /// Averages across the centroid's variables, not across members, and stores the result for
        /// SubtractAverage, which must run after this.
        /// </summary>
        public void CalculateAverage()
        {
            double sum = 0;
            foreach (double value in centroidPoint)
            {
                sum += value;
            }
            average = sum / centroidPoint.Length;
        }

        /// <summary>
        /// Sums over the centroid's length, so the element array must be at least as long; when
        /// both vectors are centred and of unit length, the result is their correlation, from -1 to
        /// 1.
        /// </summary>
        public double CalculateDotProduct(ElementInfo element)
        {
            double[] arr = element.Values;
            double sum = 0;
            for (int i = 0; i < centroidPoint.Length; i++)
                sum += centroidPoint[i] * arr[i];
            return sum;
        }

        public double CalculateDotProduct(Cluster element)
        {
            double[] arr = element.centroidPoint;
            double sum = 0;
            for (int i = 0; i < centroidPoint.Length; i++)
                sum += centroidPoint[i] * arr[i];
            return sum;
        }

        /// <summary>
        /// Straight-line distance; for example, centroid (0, 0) and element (3, 4) give 5.
        /// </summary>
        public double CalculateEuclideanDistance(ElementInfo element)
        {
            double[] arr = element.Values;
            double sum = 0;
            for (int i = 0; i < centroidPoint.Length; i++)
            {
                double value = centroidPoint[i] - arr[i];
                sum += value * value;
            }
            return System.Math.Sqrt(sum);
        }

        public double CalculateEuclideanDistance(Cluster element)
        {
            double[] arr = element.centroidPoint;
            double sum = 0;
            for (int i = 0; i < centroidPoint.Length; i++)
            {
                double value = centroidPoint[i] - arr[i];
                sum += value * value;
            }
            return System.Math.Sqrt(sum);
        }

        public void CalculateNorm()
        {
            double sum = 0;
            foreach (double value in centroidPoint)
            {
                sum += value * value;
            }
            norm = System.Math.Sqrt(sum);
        }

        /// <summary>
        /// A zero norm leaves the coordinates unchanged instead of dividing by zero.
        /// </summary>
        public void Normalize()
        {
            if (norm != 0)
            {
                for (int i = 0; i < centroidPoint.Length; ++i)
                {
                    centroidPoint[i] = centroidPoint[i] / norm;
                }
            }
        }

        /// <summary>
        /// Clustering uses this for clusters that initial seeding did not reach, giving them the
        /// origin as their centroid.
        /// </summary>
        public void SetToZero()
        {
            for (int i = 0; i < centroidPoint.Length; i++)
                centroidPoint[i] = 0;
        }

        public void SubtractAverage()
        {
            for (int i = 0; i < centroidPoint.Length; ++i)
            {
                centroidPoint[i] = centroidPoint[i] - average;
            }
        }
    }
}
