using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	/// <summary>
	/// Internal method used for the LAV-concept which allows creation of an aggregation node (in a query tree) for the LAV result of a group.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class RealLAVAggregation : InternalAggregationMethod, IPublicMethod {
		private readonly DataType inputType;

		internal RealLAVAggregation(DataType inputType)
			: base("LAV", DataType.Real, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(inputType)) {
			this.inputType = inputType;
		}

		public override bool Abstraction => false;

		public string Description => Resources.LAVAggregation_Description;

		public string DisplayName => Resources.LAVAggregation_DisplayName;

		/// <summary>
		/// The suffix separates the four numeric overloads.
		/// </summary>
		internal override string QueryOperatorName => Name + "$" + inputType;

		/// <summary>
		/// Adds the methods in this file into the <paramref name="dataMethods"/>-list.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods) {
			// Only these four numeric types are supported; Currency has no LAV overload here.
			dataMethods.Add(new RealLAVAggregation(DataType.Real));
			dataMethods.Add(new RealLAVAggregation(DataType.Integer));
			dataMethods.Add(new RealLAVAggregation(DataType.LongInteger));
			dataMethods.Add(new RealLAVAggregation(DataType.SingleReal));
		}
	}
}
