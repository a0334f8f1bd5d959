using System.Collections.Generic;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	/// <summary>
	/// Internal method used for the Count-concept which allows creation of an aggregation node (in a query tree) for the counted result of a group.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CountAggregation : InternalAggregationMethod, IPublicMethod {
		private readonly DataType dataType;

		internal CountAggregation(DataType dataType)
			: base("Count", DataType.Integer, License.Functions.AlwaysEnabled, ImmutableDataColumnProperties.Create(DataType.Integer), dataType == null ? CalculationType.NoArgs : CalculationType.Columns(dataType)) {
			this.dataType = dataType;
		}

		public string Description => Resources.CountAggregation_Description;

		public string DisplayName => Resources.CountAggregation_DisplayName;

		internal override string QueryOperatorName {
			get {
				string name = Name;
				// The form with no argument keeps the bare name, so it cannot collide with the
				// typed names.
				if (dataType != null) {
					name += "$" + dataType;
				}

				return name;
			}
		}

		/// <summary>
		/// Adds the methods in this file into the <paramref name="dataMethods"/>-list.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods) {
			foreach (DataType inputType in DataType.AvailableDataTypes) {
				dataMethods.Add(new CountAggregation(inputType));
			}

			// This must stay outside the loop, because exactly one overload with no argument is
			// registered.
			dataMethods.Add(new CountAggregation(null));
		}
	}
}
