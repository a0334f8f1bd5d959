using System.Collections.Generic;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	/// <summary>
	/// Internal method used for the CountBig-concept which allows creation of an aggregation node (in a query tree) for the counted result of a group.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CountBigAggregation : InternalAggregationMethod, IPublicMethod {
		internal CountBigAggregation(bool withArgument)
			: base("CountBig", DataType.LongInteger, License.Functions.AlwaysEnabled, ImmutableDataColumnProperties.Create(DataType.LongInteger), withArgument ? CalculationType.Columns(DataType.Undefined) : CalculationType.NoArgs) {
		}

		public string Description => Resources.CountBigAggregation_Description;

		public string DisplayName => Resources.CountBigAggregation_DisplayName;

		/// <summary>
		/// Both overloads share one operator name and differ only by their argument count.
		/// </summary>
		internal override string QueryOperatorName => Name;

		/// <summary>
		/// Adds the methods in this file into the <paramref name="dataMethods"/>-list.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods) {
			dataMethods.Add(new CountBigAggregation(true));
			dataMethods.Add(new CountBigAggregation(false));
		}
	}
}
