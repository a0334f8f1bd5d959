/*
 * Registers the UIF aggregation in two forms. RealUIFAggregation is created by AddMethods once per
 * numeric input type and gives a real result. DecimalUIFAggregation takes currency input and gives
 * a currency result. Query operator names append the input type to UIF, so each registration stays
 * distinct.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class RealUIFAggregation : InternalAggregationMethod, IPublicMethod
	{
		/// <summary>
		/// Input column type; used only in QueryOperatorName.
		/// </summary>
		private readonly DataType inputType;

		internal RealUIFAggregation(DataType inputType)
			: base(
				"UIF",
				DataType.Real,
				LicensedFeatures.AdvancedAggregationMethods,
				CalculationType.Columns(inputType))
		{
			this.inputType = inputType;
		}

		public string Description => Properties.Resources.UIFAggregation_Description;

		public string DisplayName => Properties.Resources.UIFAggregation_DisplayName;

		internal override string QueryOperatorName
		{
			get { return Name + "$" + inputType; }
		}

		/// <summary>
		/// Adds four methods, for Real, Integer, LongInteger and SingleReal columns. The currency
		/// variant is not added here.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new RealUIFAggregation(DataType.Real));
			dataMethods.Add(new RealUIFAggregation(DataType.Integer));
			dataMethods.Add(new RealUIFAggregation(DataType.LongInteger));
			dataMethods.Add(new RealUIFAggregation(DataType.SingleReal));
		}
	}

	[DoNotUseOutsideAssembly]
	internal class DecimalUIFAggregation : InternalAggregationMethod, IPublicMethod
	{
		/// <summary>
		/// Fixed to currency for both input and result.
		/// </summary>
		public DecimalUIFAggregation()
			: base(
				"UIF",
				DataType.Currency,
				LicensedFeatures.AdvancedAggregationMethods,
				CalculationType.Columns(DataType.Currency))
		{
		}

		public string Description => Properties.Resources.UIFAggregation_Description;

		public string DisplayName => Properties.Resources.UIFAggregation_DisplayName;

		internal override string QueryOperatorName
		{
			get { return Name + "$" + DataType.Currency; }
		}
	}
}
