/*
 * Defines the Median aggregation, which returns Real for numeric columns, with one registered
 * variant per input type under the advanced aggregation license.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class RealMedianAggregation : InternalAggregationMethod, IPublicMethod
	{
		private readonly DataType inputType;

		public string Description => Resources.MedianAggregation_Description;

		public string DisplayName => Resources.MedianAggregation_DisplayName;

		/// <summary>
		/// Each variant's name is "Median$" followed by its input type, so variants are told apart
		/// by input type.
		/// </summary>
		internal override string QueryOperatorName => base.Name + "$" + (inputType?.ToString());

		internal RealMedianAggregation(DataType inputType)
			: base("Median", DataType.Real, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(inputType))
		{
			this.inputType = inputType;
		}

		/// <summary>
		/// Adds four numeric variants; the TimeSpan median is a separate class that returns
		/// TimeSpan.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new RealMedianAggregation(DataType.Real));
			dataMethods.Add(new RealMedianAggregation(DataType.Integer));
			dataMethods.Add(new RealMedianAggregation(DataType.LongInteger));
			dataMethods.Add(new RealMedianAggregation(DataType.SingleReal));
		}
	}
}
