/*
 * Defines the Avg aggregation, which returns Real and is always enabled by license, with one
 * instance for each numeric input type.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class RealAverageAggregation : InternalAggregationMethod, IPublicMethod
	{
		private readonly DataType inputType;

		public string Description => Resources.AverageAggregation_Description;

		public string DisplayName => Resources.AverageAggregation_DisplayName;

		/// <summary>
		/// Appending the input type gives each registered variant a distinct operator name, e.g.
		/// "Avg$" followed by Integer's string form.
		/// </summary>
		internal override string QueryOperatorName => base.Name + "$" + (inputType?.ToString());

		internal RealAverageAggregation(DataType inputType)
			: base("Avg", DataType.Real, License.Functions.AlwaysEnabled, CalculationType.Columns(inputType))
		{
			this.inputType = inputType;
		}

		/// <summary>
		/// Callers build the method list by passing it here; the entries differ only in input type,
		/// so the list gains four Avg methods.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new RealAverageAggregation(DataType.Real));
			dataMethods.Add(new RealAverageAggregation(DataType.Integer));
			dataMethods.Add(new RealAverageAggregation(DataType.LongInteger));
			dataMethods.Add(new RealAverageAggregation(DataType.SingleReal));
		}
	}
}
