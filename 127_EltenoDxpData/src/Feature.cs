using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Expressions;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Represents a feature that can be identified through a FeatureMap in Elteno data.
	/// </summary>

	internal class Feature
	{
		/// <summary>
		/// The position of this feature within its map. It is the only identity used together with
		/// the map.
		/// </summary>
		private readonly int featureIndex;
		private readonly int firstRowIndex;
		/// <summary>
		/// values and labels are flattened across all axes and levels, in axis order and then level
		/// order. Their length must be at least the total level count of the map's hierarchies.
		/// </summary>
		private readonly object[] keys;
		private readonly object[] values;
		private readonly string[] labels;
		private readonly FeatureMap featureMap;

		[DoNotUseOutsideAssembly]
		internal Feature(FeatureMap featureMap, int featureIndex, int firstRowIndex, object[] keys, object[] values,
			string[] labels)
		{
			Robustness.ValidateArgumentNotNull("featureMap", featureMap);
			Robustness.ValidateArgumentNotNegative("featureIndex", featureIndex);
			this.featureMap = featureMap;
			this.featureIndex = featureIndex;
			this.firstRowIndex = firstRowIndex;
			this.values = values;
			this.labels = labels;
			this.keys = keys;
		}

		public int FirstRowIndex => firstRowIndex;

		/// <summary>
		/// Gets the feature index.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The feature index is a non-negative integer conveying the position of the feature within its feature map.
		/// </para>
		/// </remarks>
		public int Index => featureIndex;

		public object[] Parts => keys;

		/// <summary>
		/// Check two features for equality.
		/// </summary>
		public override bool Equals(Object obj)
		{
			var other = obj as Feature;
			if (other == null)
			{
				return false;
			}
			// Two features are equal when they share a map and an index. Keys, values and labels
			// are ignored, consistent with GetHashCode.
			return Object.Equals(featureMap, other.featureMap) && featureIndex == other.featureIndex;
		}

		/// <summary>
		/// Get the GetDisplayValue value of the feature.
		/// </summary>
		/// <returns>The GetDisplayValue value.</returns>
		public string GetDisplayValue(IList<string> excludedHierarchies = null)
		{
			var pos = 0;
			var nAxis = featureMap.ImplementationHierarches.Count;
			var sb = new StringBuilder();
			var delimiter = String.Empty;
			for (var axis = 0; axis < nAxis; axis++)
			{
				var h = featureMap.ImplementationHierarches[axis];
				if (excludedHierarchies != null && excludedHierarchies.Contains(h.Name))
				{
					// Skip this axis
					pos += h.LevelCount;
					continue;
				}
				for (var level = 0; level < h.LevelCount; level++, pos++)
				{
					// No delimiter precedes the first emitted level. Every later level is preceded
					// by the resource delimiter.
					sb.Append(delimiter);
					delimiter = Properties.Resources.LevelDelimiterDisplayString;
					// An explicit label takes precedence, then the formatted value. A null value
					// uses the level's invalid-value text.
					if (labels[pos] != null)
					{
						sb.Append(labels[pos]);
					}
					else if (values[pos] != null)
					{
						sb.Append(h.GetLevelFormatter(level).Format(values[pos]));
					}
					else
					{
						sb.Append(h.GetLevelFormatter(level).FormatInvalid(null));
					}
				}

			}
			return sb.ToString();
		}

		public override int GetHashCode()
		{
			// 514229 spreads the indexes of features in the same map across different hash values.
			return featureMap.GetHashCode() + Index * 514229;
		}
	}
}
