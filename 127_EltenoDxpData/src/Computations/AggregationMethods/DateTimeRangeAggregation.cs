using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	/// <summary>
	/// Internal method used for the Range-concept which allows creation of an aggregation node (in a query tree) for the range result of a group of date time type.(DateTime, Date, Time)
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DateTimeRangeAggregation : InternalAggregationMethod, IPublicMethod {
		private readonly DataType inputType;

		private DateTimeRangeAggregation(DataType inputType)
			: base("Range", DataType.TimeSpan, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(inputType)) {
			this.inputType = inputType;
		}

		public string Description => Resources.RangeAggregation_Description;

		public string DisplayName => Resources.RangeAggregation_DisplayName;

		/// <summary>
		/// The suffix keeps these overloads apart from the Currency "Range", which has a different
		/// result type.
		/// </summary>
		internal override string QueryOperatorName => Name + "$" + inputType;

		/// <summary>
		/// Adds the methods in this file into the <paramref name="dataMethods"/>-list.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods) {
			dataMethods.Add(new DateTimeRangeAggregation(DataType.Date));
			dataMethods.Add(new DateTimeRangeAggregation(DataType.DateTime));
			dataMethods.Add(new DateTimeRangeAggregation(DataType.Time));
		}
	}
}
