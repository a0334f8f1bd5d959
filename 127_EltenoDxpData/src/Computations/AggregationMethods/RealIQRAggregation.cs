/*
 * Defines the IQR aggregation, which returns Real under the advanced aggregation license and is
 * registered once for each of four numeric input types.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class RealIQRAggregation : InternalAggregationMethod, IPublicMethod
	{
		private readonly DataType inputType;

		public string Description => Resources.IQRAggregation_Description;

		public string DisplayName => Resources.IQRAggregation_DisplayName;

		/// <summary>
		/// Appending the input type keeps the operator names of the registered variants distinct.
		/// </summary>
		internal override string QueryOperatorName => base.Name + "$" + (inputType?.ToString());

		/// <summary>
		/// Because this constructor is internal, variants can be built directly for any input type,
		/// not only the ones AddMethods registers.
		/// </summary>
		internal RealIQRAggregation(DataType inputType)
			: base("IQR", DataType.Real, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(inputType))
		{
			this.inputType = inputType;
		}

		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new RealIQRAggregation(DataType.Real));
			dataMethods.Add(new RealIQRAggregation(DataType.Integer));
			dataMethods.Add(new RealIQRAggregation(DataType.LongInteger));
			dataMethods.Add(new RealIQRAggregation(DataType.SingleReal));
		}
	}
}
