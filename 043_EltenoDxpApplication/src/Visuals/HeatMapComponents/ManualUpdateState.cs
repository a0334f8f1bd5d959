/*
 * Holds a snapshot of three heat map settings (clustering settings, empty-value replacement and
 * normalization) in read-only fields, and persists them through ISerializable. GetObjectData
 * writes each setting under a fixed key, and the protected deserialization constructor reads the
 * same keys back. The key strings and types in both places must stay in step for saved data to
 * load.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Computations.Clustering;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.HeatMapComponents
{
	[Serializable]
	[PersistenceVersion(6, 0)]
	[DoNotUseOutsideAssembly]
	internal class ManualUpdateState : ISerializable
	{
		private readonly HierarchicalClusteringSettings clusteringSettings;
		private readonly HeatMapEmptyValueReplacement emptyValueReplacement;
		private readonly HeatMapNormalization normalization;

		public ManualUpdateState(HierarchicalClusteringSettings clusteringSettings, HeatMapEmptyValueReplacement emptyValueReplacement, HeatMapNormalization normalization)
		{
			this.clusteringSettings = clusteringSettings;
			this.emptyValueReplacement = emptyValueReplacement;
			this.normalization = normalization;
		}

		/// <summary>
		/// Called during deserialization; SerializationInfo.GetValue throws a
		/// SerializationException if one of these keys is absent.
		/// </summary>
		protected ManualUpdateState(SerializationInfo info, StreamingContext context)
		{
			clusteringSettings = (HierarchicalClusteringSettings) info.GetValue("ClusteringSettings", typeof(HierarchicalClusteringSettings));
			emptyValueReplacement = (HeatMapEmptyValueReplacement) info.GetValue("EmptyValueReplacement", typeof(HeatMapEmptyValueReplacement));
			normalization = (HeatMapNormalization) info.GetValue("Normalization", typeof(HeatMapNormalization));
		}

		public HierarchicalClusteringSettings ClusteringSettings
		{
			get { return clusteringSettings; }
		}

		public HeatMapEmptyValueReplacement EmptyValueReplacement
		{
			get { return emptyValueReplacement; }
		}

		public HeatMapNormalization Normalization
		{
			get { return normalization; }
		}

		/// <summary>
		/// Implemented explicitly, so it is reachable only through the ISerializable interface.
		/// </summary>
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("ClusteringSettings", clusteringSettings, typeof(HierarchicalClusteringSettings));
			info.AddValue("EmptyValueReplacement", emptyValueReplacement, typeof(HeatMapEmptyValueReplacement));
			info.AddValue("Normalization", normalization, typeof(HeatMapNormalization));
		}
	}
}
