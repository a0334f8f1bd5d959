using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security.Permissions;

using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Clustering;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.Clustering {
	/// <summary>
	/// Contains all settings needed for hierarchical clustering.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
    [ApiVersion("3.0.0")]
    [Immutable]
	public sealed class HierarchicalClusteringSettings : ISerializable {
		private readonly HierarchicalClusteringSimilarityDistanceMeasure sdm;
		private readonly HierarchicalClusteringMethod cm;
		private readonly HierarchicalClusteringOrderingWeight ow;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="similarityDistanceMeasure">Similarity distance measure to be used in clustering.</param>
		/// <param name="clusteringMethod">Clustering method to be used in clustering.</param>
		/// <param name="orderingWeight">Ordering weight to be used in clustering.</param>
        [ApiVersion("3.0.0")]
		public HierarchicalClusteringSettings(HierarchicalClusteringSimilarityDistanceMeasure similarityDistanceMeasure,
			HierarchicalClusteringMethod clusteringMethod, HierarchicalClusteringOrderingWeight orderingWeight) {
			// Each enum is checked for a defined value before the combination is checked.
			Robustness.ValidateEnum("similarityDistanceMeasure",
				typeof (HierarchicalClusteringSimilarityDistanceMeasure), similarityDistanceMeasure);
			Robustness.ValidateEnum("clusteringMethod", typeof (HierarchicalClusteringMethod), clusteringMethod);
			Robustness.ValidateEnum("orderingWeight", typeof (HierarchicalClusteringOrderingWeight), orderingWeight);

			this.sdm = similarityDistanceMeasure;
			this.cm = clusteringMethod;
			this.ow = orderingWeight;

			// The combination is checked after the fields are set because IsValid reads the
			// fields.
			if (!IsValid()) {
				throw ExceptionHelper.Argument(
                    "Invalid ClusteringSetting, Ward's method requires half square Euclidean distance.");
			}
		}

		/// <summary>
		/// Gets a value indicating the Similarity distance measure.
		/// </summary>
		public HierarchicalClusteringSimilarityDistanceMeasure SimilarityDistanceMeasure {
			[ApiVersion("3.0.0")]
			get {
				return this.sdm;
			}
		}

		/// <summary>
		/// Gets a value indicating the clustering method.
		/// </summary>
		public HierarchicalClusteringMethod ClusteringMethod {
			[ApiVersion("3.0.0")]
			get {
				return this.cm;
			}
		}

        /// <summary>
		/// Gets a value indicating the ordering weight.
		/// </summary>
		public HierarchicalClusteringOrderingWeight OrderingWeight {
			[ApiVersion("3.0.0")]
			get {
				return this.ow;
			}
		}

		private bool IsValid() {
			// Ward's method is allowed only with half square Euclidean distance; all other
			// combinations pass.
			if (this.cm == HierarchicalClusteringMethod.WardsMethod &&
				this.sdm != HierarchicalClusteringSimilarityDistanceMeasure.HalfSquareEuclidean)
				return false;

			return true;
		}

		/// <summary>
		/// Constructs an instance using persisted values.
		/// </summary>
		/// <param name="info">The serialized data.</param>
		/// <param name="context">Serialization context.</param>
		private HierarchicalClusteringSettings(SerializationInfo info, StreamingContext context) {
			this.sdm = (HierarchicalClusteringSimilarityDistanceMeasure) info.GetValue("Sdm",
				typeof (HierarchicalClusteringSimilarityDistanceMeasure));
			this.cm = (HierarchicalClusteringMethod)info.GetValue("Cm",
				typeof (HierarchicalClusteringMethod));
			this.ow = (HierarchicalClusteringOrderingWeight)info.GetValue("Ow",
				typeof (HierarchicalClusteringOrderingWeight));
		}

		/// <summary>
		/// Serializes this instance.
		/// </summary>
		/// <param name="info">The serialized data.</param>
		/// <param name="context">Serialization context.</param>
		[SecurityPermission(SecurityAction.LinkDemand, SerializationFormatter = true)]
        [ApiVersion("3.0.0")]
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
			// The keys "Sdm", "Cm" and "Ow" must match the deserializing constructor and stay
			// stable for saved documents.
			info.AddValue("Sdm", this.sdm, typeof (HierarchicalClusteringSimilarityDistanceMeasure));
			info.AddValue("Cm", this.cm, typeof (HierarchicalClusteringMethod));
			info.AddValue("Ow", this.ow, typeof (HierarchicalClusteringOrderingWeight));
		}
	}
}
