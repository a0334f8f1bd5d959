/*
 * Defines a two-column Covariance aggregation that returns Real under the advanced aggregation
 * license, with variants for each ordered pairing of Real and LongInteger arguments.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class RealCovarianceAggregation : InternalAggregationMethod, IPublicMethod
	{
		private readonly DataType firstArgumentType;

		private readonly DataType secondArgumentType;

		public string Description => Resources.CovarianceAggregation_Description;

		public string DisplayName => Resources.CovarianceAggregation_DisplayName;

		/// <summary>
		/// Both argument types go into the name, so the mixed pairs Real/LongInteger and
		/// LongInteger/Real get different operator names.
		/// </summary>
		internal override string QueryOperatorName => base.Name + "$" + (firstArgumentType?.ToString()) + "$" + (secondArgumentType?.ToString());

		/// <summary>
		/// Because this constructor is private, instances come only from AddMethods; the two types
		/// become the two column arguments in that order.
		/// </summary>
		private RealCovarianceAggregation(DataType firstArgumentType, DataType secondArgumentType)
			: base("Covariance", DataType.Real, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(firstArgumentType, secondArgumentType))
		{
			this.firstArgumentType = firstArgumentType;
			this.secondArgumentType = secondArgumentType;
		}

		/// <summary>
		/// Adds all four ordered pairs, which covers the same-type and the mixed-type combinations.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new RealCovarianceAggregation(DataType.Real, DataType.Real));
			dataMethods.Add(new RealCovarianceAggregation(DataType.LongInteger, DataType.LongInteger));
			dataMethods.Add(new RealCovarianceAggregation(DataType.Real, DataType.LongInteger));
			dataMethods.Add(new RealCovarianceAggregation(DataType.LongInteger, DataType.Real));
		}
	}
}
