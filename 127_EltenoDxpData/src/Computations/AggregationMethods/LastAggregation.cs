using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	/// <summary>
	/// Internal method used for the Last-concept which allows creation of an aggregation node (in a query tree) for the last result of a group.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class LastAggregation : InternalAggregationMethod, IPublicMethod {
		/// <summary>
		/// The constructor is private, so AddMethods is the only way to create these.
		/// </summary>
		private LastAggregation(DataType inputType)
			: base("Last", inputType, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(inputType)) {
		}

		public override bool Abstraction => false;

		public string Description => Resources.LastAggregation_Description;

		public string DisplayName => Resources.LastAggregation_DisplayName;

		/// <summary>
		/// All overloads share the name "Last", without a type suffix.
		/// </summary>
		internal override string QueryOperatorName => Name;

		/// <summary>
		/// The result is one of the input values, as with First.
		/// </summary>
		internal override bool PreservesValueSet => true;

		/// <summary>
		/// Adds the methods in this file into the <paramref name="dataMethods"/>-list.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods) {
			foreach (DataType inputType in DataType.AvailableDataTypes) {
				dataMethods.Add(new LastAggregation(inputType));
			}
		}
	}
}
