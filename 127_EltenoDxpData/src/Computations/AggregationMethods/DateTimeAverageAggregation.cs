using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	/// <summary>
	/// Internal method used for the Average-concept which allows creation of an aggregation node (in a query tree) for the average result of a group of date-time-like rows.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DateTimeAverageAggregation : InternalAggregationMethod {
		public DateTimeAverageAggregation(DataType inputAndOutput)
			: base("Avg", inputAndOutput, License.Functions.AlwaysEnabled, CalculationType.Columns(inputAndOutput)) {
		}

		/// <summary>
		/// The name carries the type, because all three overloads are called "Avg".
		/// </summary>
		internal override string QueryOperatorName => Name + "$" + ResultType;

		/// <summary>
		/// Adds the methods in this file into the <paramref name="dataMethods"/>-list.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new DateTimeAverageAggregation(DataType.DateTime));
			dataMethods.Add(new DateTimeAverageAggregation(DataType.Date));
			dataMethods.Add(new DateTimeAverageAggregation(DataType.Time));
		}
	}
}
