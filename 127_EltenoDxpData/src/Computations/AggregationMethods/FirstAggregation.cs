using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	/// <summary>
	/// Internal method used for the First-concept which allows creation of an aggregation node (in a query tree) for the first result of a group.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class FirstAggregation : InternalAggregationMethod, IPublicMethod {
		internal FirstAggregation(DataType inputType)
			: base("First", inputType, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(inputType)) {
		}

		public override bool Abstraction => false;

		public string Description => Resources.FirstAggregation_Description;

		public string DisplayName => Resources.FirstAggregation_DisplayName;

		/// <summary>
		/// All typed overloads share the name "First".
		/// </summary>
		internal override string QueryOperatorName => Name;

		/// <summary>
		/// The result is always one of the values in the group.
		/// </summary>
		internal override bool PreservesValueSet => true;

		/// <summary>
		/// Adds the methods in this file into the <paramref name="dataMethods"/>-list.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods) {
			foreach (DataType inputType in DataType.AvailableDataTypes) {
				dataMethods.Add(new FirstAggregation(inputType));
			}
		}
	}
}
