/*
 * Wraps one data row for k-means. The array passed in is kept by reference, so SubtractAverage and
 * Normalize change the caller's data in place. It also carries state that Clustering sets: the
 * assigned cluster, the similarity to that cluster's centroid and a degenerate flag.
 */
using System.Text;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.NumericDataSet.Computations.KMeans
{
    using System;

    [DoNotUseOutsideAssembly]
    internal sealed class ElementInfo
    {
        private readonly double[] values;
        private double centroidSimilarity;
        private Cluster cluster;
        private bool degenerate;
        /// <summary>
        /// Starts at 1 and changes only in CalculateNorm, so calling Normalize before CalculateNorm
        /// divides by 1.
        /// </summary>
        private double norm = 1;

        public ElementInfo(double[] values)
        {
            this.values = values;
        }

        public ElementInfo(int variableCount)
        {
            this.values = new double[variableCount];
        }

        public double Norm
        {
            get { return norm; }
        }

        /// <summary>
        /// Skips degenerate rows and otherwise divides by the last computed norm; e.g. (3, -3),
        /// with norm about 4.243, becomes about (0.707, -0.707).
        /// </summary>
        public void Normalize()
        {
            if (!Degenerate)
            {
                for (int i = 0; i < Values.Length; i++)
                {
                    values[i] = values[i] / norm;
                }
            }
        }

        public double CentroidSimilarity
        {
            get { return centroidSimilarity; }
            set { centroidSimilarity = value; }
        }

        public Cluster Cluster
        {
            get { return cluster; }
            set { cluster = value; }
        }

        public bool Degenerate
        {
            get { return degenerate; }
            set { degenerate = value; }
        }

        public double[] Values
        {
            get { return values; }
        }

 
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("ElementInfo [ Point=(");
            string separator = string.Empty;
            foreach (double v in values)
            {
                builder.Append(separator);
                separator = ", ";
                builder.Append(v.ToString(Localization.InvariantCulture));
            }
            builder.Append(")]");
            return builder.ToString();
        }
        /// <summary>
        /// Centres the row on its own mean across variables: (1, 2, 6) has mean 3 and becomes (-2,
        /// -1, 3).
        /// </summary>
        public void SubtractAverage()
        {
            double sum = 0;
            foreach (double value in values)
            {
                sum += value;
            }
            var average = sum / values.Length;
            for (int i = 0; i < values.Length; i++)
            {
                values[i] -= average;
            }
        }

        /// <summary>
        /// Stores and returns the Euclidean length; (-2, -1, 3) gives √14, about 3.742.
        /// </summary>
        public double CalculateNorm()
        {
            double sum = 0;
            foreach (double value in values)
            {
                sum += value * value;
            }
            norm = System.Math.Sqrt(sum);
            return norm;
        }

    }
}
