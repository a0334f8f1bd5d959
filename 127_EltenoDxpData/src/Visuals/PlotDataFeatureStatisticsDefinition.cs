using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions;

namespace Elteno.Dxp.Data.Visuals
{
	/// <summary>
	/// Defines the feature statistics
	/// </summary>
	internal class PlotDataFeatureStatisticsDefinition
	{
		/// <summary>
		/// Defines a set of visual aspects used for determining the grain for a
		/// specific set of Y aspects.
		/// </summary>
		[Flags]
		internal enum FeatureModes
		{
			/// <summary>
			/// Flag values are powers of two so features combine, e.g. Color | Shape = 5.
			/// </summary>
			None = 0,
			/// <summary>
			/// Marker color.
			/// </summary>
			Color = 1,
			/// <summary>
			/// Trellis.
			/// </summary>
			Trellis = 2,
			/// <summary>
			/// Marker shape.
			/// </summary>
			Shape = 4,
			/// <summary>
			/// Line (chart only)
			/// </summary>
			Line = 8
		}

		private readonly IList<NamedExpression> expressions;
		private readonly string viewIdentifier;
		private readonly DataType dataType;
		private readonly string featureMapName;
		private readonly bool aggregate;
		private readonly FeatureModes features;

		/// <summary>
		/// Creates an instance of the <see cref="PlotDataFeatureStatisticsDefinition"/> class
		/// </summary>
		/// <param name="expressions">The expressions to build the statistics with.</param>
		/// <param name="features">The visual grain options to use for the expressions.</param>
		/// <param name="viewIdentifier">The identifiers to use for the views.</param>
		/// <param name="featureMapName">The set of features used for determining the grain.</param>
		/// <param name="aggregate">If the expressions are aggregated or not.</param>
		public PlotDataFeatureStatisticsDefinition(IList<NamedExpression> expressions, FeatureModes features,
			string viewIdentifier, string featureMapName, bool aggregate = true)
		{
			this.expressions = expressions;
			this.features = features;
			this.viewIdentifier = viewIdentifier;
			// The data type is always Real; no constructor argument can change it.
			this.dataType = DataType.Real;
			this.featureMapName = featureMapName;
			this.aggregate = aggregate;
		}

		/// <summary>
		/// Gets the expressions used in this statistics configuration.
		/// </summary>
		public IList<NamedExpression> Expressions
		{
			get { return this.expressions; }
		}

		/// <summary>
		/// Gets the view identifier where the expressions are placed.
		/// </summary>
		public string ViewIdentifier
		{
			get { return this.viewIdentifier; }
		}

		/// <summary>
		/// Gets the data type of the expressions.
		/// </summary>
		public DataType DataType
		{
			get { return this.dataType; }
		}

		/// <summary>
		/// Gets wheter the expressions are aggregated or not.
		/// </summary>
		public bool Aggregate
		{
			get { return this.aggregate; }
		}

		/// <summary>
		/// Gets the set of axes names involved in the statistics definition.
		/// </summary>
		public IList<string> AxisNames
		{
			get
			{
				// With no features set, an empty list is returned without walking the enum.
				if (this.features == FeatureModes.None)
					return new List<string>(0);

				List<string> axes = new List<string>();
				// Enum.GetValues returns members in ascending value order, so axes come out as
				// Color, Trellis, Shape, Line. For example Color | Trellis gives Color, Panels,
				// Rows, Columns, Pages.
				foreach (FeatureModes feature in Enum.GetValues(typeof (FeatureModes)))
				{
					// None must be skipped because HasFlag(None) is always true.
					if (feature != FeatureModes.None)
					{
						if (this.features.HasFlag(feature))
						{
							axes.AddRange(FeatureToAxisName(feature));
						}
					}
				}

				return axes;
			}
		}

		/// <summary>
		/// Trellis spans four axes; every other feature maps to one axis named after the enum
		/// member.
		/// </summary>
		private static IEnumerable<string> FeatureToAxisName(FeatureModes feature)
		{
			if (feature == FeatureModes.Trellis)
			{
				yield return "Panels";
				yield return "Rows";
				yield return "Columns";
				yield return "Pages";
			}
			else
			{
				yield return feature.ToString();
			}
		}

		/// <summary>
		/// Gets the feature map name.
		/// </summary>
		public string FeatureMapName
		{
			get { return this.featureMapName; }
		}
	}
}
