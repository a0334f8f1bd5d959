using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	/// <summary>
	/// Internal method used for the LastValueForMax-concept which allows creation of an aggregation node (in a query tree) that will return the value
	/// from one column based on where another column has its maximum value.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class LastValueForMaxAggregation : InternalAggregationMethod, IPublicMethod {
		private readonly DataType firstArgumentType;

		private LastValueForMaxAggregation(DataType firstArgumentType, DataType secondArgumentType)
			: base("LastValueForMax", secondArgumentType, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(firstArgumentType, secondArgumentType)) {
			this.firstArgumentType = firstArgumentType;
		}

		public override bool Abstraction => false;

		public string Description => Resources.LastValueForMax_Description;

		public string DisplayName => Resources.LastValueForMax_DisplayName;

		/// <summary>
		/// The ordering uses the column's Comparer.
		/// </summary>
		internal override IList<string> ColumnPropertiesUsed => new List<string>() { "Comparer" };

		/// <summary>
		/// Only the type of the compared column is in the name; the second type is set by the
		/// result type.
		/// </summary>
		internal override string QueryOperatorName => Name + "$" + firstArgumentType;

		/// <summary>
		/// Adds the methods in this file into the <paramref name="dataMethods"/>-list.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods) {
			foreach (DataType firstArgumentType in DataType.AvailableDataTypes) {
				// A Binary column cannot be the compared column, but Binary values may still be
				// returned.
				if (firstArgumentType != DataType.Binary) {
					foreach (DataType secondArgumentType in DataType.AvailableDataTypes) {
						// This registers one overload for every pair of types, so the count is
						// (types - 1) × types.
						dataMethods.Add(new LastValueForMaxAggregation(firstArgumentType, secondArgumentType));
					}
				}
			}
		}
	}
}
