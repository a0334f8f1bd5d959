using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	/// <summary>
	/// Internal method used for the LastValueForMin-concept which allows creation of an aggregation node (in a query tree) that will return the value 
	/// from one column based on where another column has its minimum value.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class LastValueForMinAggregation : InternalAggregationMethod, IPublicMethod {
		private readonly DataType firstArgumentType;

		private LastValueForMinAggregation(DataType firstArgumentType, DataType secondArgumentType)
			: base("LastValueForMin", secondArgumentType, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(firstArgumentType, secondArgumentType)) {
			this.firstArgumentType = firstArgumentType;
		}

		public override bool Abstraction => false;

		public string Description => Resources.LastValueForMin_Description;

		public string DisplayName => Resources.LastValueForMin_DisplayName;

		/// <summary>
		/// Which value is smallest depends on the column's Comparer.
		/// </summary>
		internal override IList<string> ColumnPropertiesUsed => new List<string>() { "Comparer" };

		/// <summary>
		/// The name is suffixed only with the compared type.
		/// </summary>
		internal override string QueryOperatorName => Name + "$" + firstArgumentType;

		/// <summary>
		/// Adds the methods in this file into the <paramref name="dataMethods"/>-list.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods) {
			foreach (DataType firstArgumentType in DataType.AvailableDataTypes) {
				// A Binary column is never the compared column, but Binary values can still be
				// returned.
				if (firstArgumentType != DataType.Binary) {
					foreach (DataType secondArgumentType in DataType.AvailableDataTypes) {
						// There is one overload for each ordered type pair, excluding a compared
						// column of type Binary.
						dataMethods.Add(new LastValueForMinAggregation(firstArgumentType, secondArgumentType));
					}
				}
			}
		}
	}
}
