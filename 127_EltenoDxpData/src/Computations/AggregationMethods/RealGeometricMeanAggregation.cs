/*
 * Defines the GeometricMean aggregation over one Real column and supplies its own accumulator,
 * which computes the result from per-row values.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class RealGeometricMeanAggregation : InternalAggregationMethod, IPublicMethod
	{
		public string Description => Resources.GeometricMean_Description;

		public string DisplayName => Resources.GeometricMean_DisplayName;

		/// <summary>
		/// Only a Real input exists, so no type suffix is added to the operator name.
		/// </summary>
		internal override string QueryOperatorName => base.Name;

		public RealGeometricMeanAggregation()
			: base("GeometricMean", DataType.Real, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(DataType.Real))
		{
		}

		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new RealGeometricMeanAggregation());
		}

		/// <summary>
		/// The argument properties are not used; each call returns a fresh accumulator that holds
		/// no state yet.
		/// </summary>
		public override IGroupAccumulator CreateGroupAccumulator(IList<DataColumnProperties> arguments)
		{
			return new RealGeometricMeanGroupAccumulator();
		}
	}
}
