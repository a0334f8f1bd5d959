/*
 * Declares Outliers aggregations that return an Integer with default Integer column properties.
 * RealOVCAggregation covers Real, Integer, LongInteger and SingleReal inputs, and
 * DecimalOVCAggregation is fixed to Currency. Both classes carry only names, description texts and
 * operator names on top of InternalAggregationMethod.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class RealOVCAggregation : InternalAggregationMethod, IPublicMethod
	{
		private readonly DataType inputType;

		/// <summary>
		/// The fourth base argument supplies the result column properties, built from the Integer
		/// type.
		/// </summary>
		internal RealOVCAggregation(DataType inputType) : base("Outliers", DataType.Integer, LicensedFeatures.AdvancedAggregationMethods, 
			ImmutableDataColumnProperties.Create(DataType.Integer), CalculationType.Columns(inputType))
		{
			this.inputType = inputType;
		}

		public string Description
		{
			get { return Elteno.Dxp.Data.Properties.Resources.OVCAggregation_Description; }
		}

		public string DisplayName
		{
			get { return Elteno.Dxp.Data.Properties.Resources.OVCAggregation_DisplayName; }
		}

		internal override string QueryOperatorName
		{
			// Appending the input type after a dollar sign makes the operator name vary with the
			// input type, while all four instances share the name "Outliers".
			get { return Name + "$" + this.inputType; }
		}

		public static void AddMethods(List<DataMethod> dataMethods)
		{
			// One instance per non-currency input; the Currency case is a separate class that is
			// not added here.
			dataMethods.Add(new RealOVCAggregation(DataType.Real));
			dataMethods.Add(new RealOVCAggregation(DataType.Integer));
			dataMethods.Add(new RealOVCAggregation(DataType.LongInteger));
			dataMethods.Add(new RealOVCAggregation(DataType.SingleReal));
		}
	}

	[DoNotUseOutsideAssembly]
	internal class DecimalOVCAggregation : InternalAggregationMethod, IPublicMethod
	{		
		/// <summary>
		/// Takes no parameter because the input is always Currency, and its operator name is built
		/// from DataType.Currency directly.
		/// </summary>
		public DecimalOVCAggregation() 
			: base("Outliers", DataType.Integer, LicensedFeatures.AdvancedAggregationMethods, ImmutableDataColumnProperties.Create(DataType.Integer), CalculationType.Columns(DataType.Currency))
		{
		}	

		public string Description
		{
			get { return Elteno.Dxp.Data.Properties.Resources.OVCAggregation_Description; }
		}

		public string DisplayName
		{
			get { return Elteno.Dxp.Data.Properties.Resources.OVCAggregation_DisplayName; }
		}

		internal override string QueryOperatorName
		{
			get { return Name + "$" + DataType.Currency; }
		}
	}
}
