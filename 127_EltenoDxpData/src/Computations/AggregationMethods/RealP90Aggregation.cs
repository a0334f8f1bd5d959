/*
 * Declares P90 aggregations along the same lines as the P10 ones. RealP90Aggregation takes Real,
 * Integer, LongInteger and SingleReal inputs and returns Real, while DecimalP90Aggregation takes
 * Currency and returns Currency. Each supplies its name, description texts and an operator name on
 * top of InternalAggregationMethod.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class RealP90Aggregation : InternalAggregationMethod, IPublicMethod
	{
		private readonly DataType inputType;

		internal RealP90Aggregation(DataType inputType) : 
			base("P90", DataType.Real, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(inputType))
		{
			this.inputType = inputType;
		}

		public string Description
		{
			get { return Elteno.Dxp.Data.Properties.Resources.P90Aggregation_Description; }
		}

		public string DisplayName
		{
			get { return Elteno.Dxp.Data.Properties.Resources.P90Aggregation_DisplayName; }
		}

		internal override string QueryOperatorName
		{
			// The operator name is the shared name "P90" followed by a dollar sign and the input
			// type, so it differs with each registered input type.
			get { return Name + "$" + this.inputType; }
		}

		public static void AddMethods(List<DataMethod> dataMethods)
		{
			// Registers the four non-currency inputs; the Currency class is not added here.
			dataMethods.Add(new RealP90Aggregation(DataType.Real));
			dataMethods.Add(new RealP90Aggregation(DataType.Integer));
			dataMethods.Add(new RealP90Aggregation(DataType.LongInteger));
			dataMethods.Add(new RealP90Aggregation(DataType.SingleReal));
		}
	}

	[DoNotUseOutsideAssembly]
	internal class DecimalP90Aggregation : InternalAggregationMethod, IPublicMethod
	{
		/// <summary>
		/// The input type is always Currency, so nothing needs storing, and QueryOperatorName reads
		/// DataType.Currency directly.
		/// </summary>
		public DecimalP90Aggregation() : 
			base("P90", DataType.Currency, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(DataType.Currency))
		{			
		}

		public string Description
		{
			get { return Elteno.Dxp.Data.Properties.Resources.P90Aggregation_Description; }
		}

		public string DisplayName
		{
			get { return Elteno.Dxp.Data.Properties.Resources.P90Aggregation_DisplayName; }
		}

		internal override string QueryOperatorName
		{
			get { return Name + "$" + DataType.Currency; }
		}
	}
}
