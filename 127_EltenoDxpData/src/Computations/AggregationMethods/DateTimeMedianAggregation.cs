using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	/// <summary>
	/// Internal method used for the Median-concept which allows creation of an aggregation node (in a query tree) for the median result of a group of date-time-like rows.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DateTimeMedianAggregation : InternalAggregationMethod {
		private readonly DataType argumentType;

		public DateTimeMedianAggregation(DataType inputAndOutput)
			: base("Median", inputAndOutput, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(inputAndOutput)) {
			this.argumentType = inputAndOutput;
		}

		/// <summary>
		/// The type suffix separates the DateTime, Date and Time overloads, which share the name
		/// "Median".
		/// </summary>
		internal override string QueryOperatorName => Name + "$" + argumentType;

		/// <summary>
		/// Adds the methods in this file into the <paramref name="dataMethods"/>-list.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new DateTimeMedianAggregation(DataType.DateTime));
			dataMethods.Add(new DateTimeMedianAggregation(DataType.Date));
			dataMethods.Add(new DateTimeMedianAggregation(DataType.Time));
		}
	}
}
