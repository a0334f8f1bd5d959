/*
 * Declares P10 aggregations. RealP10Aggregation takes Real, Integer, LongInteger and SingleReal
 * inputs with a Real result, and DecimalP10Aggregation takes Currency with a Currency result. Both
 * classes supply names, description texts and operator names on top of InternalAggregationMethod.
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
	internal class RealP10Aggregation : InternalAggregationMethod, IPublicMethod
	{
		private readonly DataType inputType;

		internal RealP10Aggregation(DataType inputType) 
			: base("P10", DataType.Real, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(inputType))
		{
			this.inputType = inputType;
		}

		public string Description
		{
			get { return Elteno.Dxp.Data.Properties.Resources.P10Aggregation_Description; }
		}

		public string DisplayName
		{
			get { return Elteno.Dxp.Data.Properties.Resources.P10Aggregation_DisplayName; }
		}

		internal override string QueryOperatorName
		{
			// Appending the input type after a dollar sign makes the operator name vary with the
			// input type, while all four instances share the name "P10".
			get { return Name + "$" + this.inputType; }
		}

		public static void AddMethods(List<DataMethod> dataMethods)
		{
			// One instance per non-currency input; DecimalP10Aggregation is not registered by this
			// method.
			dataMethods.Add(new RealP10Aggregation(DataType.Real));
			dataMethods.Add(new RealP10Aggregation(DataType.Integer));
			dataMethods.Add(new RealP10Aggregation(DataType.LongInteger));
			dataMethods.Add(new RealP10Aggregation(DataType.SingleReal));
		}
	}

	[DoNotUseOutsideAssembly]
	internal class DecimalP10Aggregation : InternalAggregationMethod, IPublicMethod
	{
		/// <summary>
		/// The input is fixed to Currency, so no field is kept and the operator name uses
		/// DataType.Currency directly.
		/// </summary>
		public DecimalP10Aggregation() : 
			base("P10", DataType.Currency, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(DataType.Currency))
		{			
		}

		public string Description
		{
			get { return Elteno.Dxp.Data.Properties.Resources.P10Aggregation_Description; }
		}

		public string DisplayName
		{
			get { return Elteno.Dxp.Data.Properties.Resources.P10Aggregation_DisplayName; }
		}

		internal override string QueryOperatorName
		{
			get { return Name + "$" + DataType.Currency; }
		}
	}
}
