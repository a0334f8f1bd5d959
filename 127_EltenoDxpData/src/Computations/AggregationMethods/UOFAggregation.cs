/*
 * Registers the UOF aggregation. AddMethods builds the real-valued form once for each of four
 * numeric column types, and DecimalUOFAggregation maps currency to currency. Every operator name
 * is UOF, a dollar sign, and the input type.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class RealUOFAggregation : InternalAggregationMethod, IPublicMethod
	{
		/// <summary>
		/// Input column type; read only by QueryOperatorName.
		/// </summary>
		private readonly DataType inputType;

		internal RealUOFAggregation(DataType inputType)
			: base(
				"UOF",
				DataType.Real,
				LicensedFeatures.AdvancedAggregationMethods,
				CalculationType.Columns(inputType))
		{
			this.inputType = inputType;
		}

		public string Description => Properties.Resources.UOFAggregation_Description;

		public string DisplayName => Properties.Resources.UOFAggregation_DisplayName;

		internal override string QueryOperatorName
		{
			get { return Name + "$" + inputType; }
		}

		/// <summary>
		/// Adds four real-result methods, for Real, Integer, LongInteger and SingleReal input.
		/// Currency input needs DecimalUOFAggregation, which this method does not add.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new RealUOFAggregation(DataType.Real));
			dataMethods.Add(new RealUOFAggregation(DataType.Integer));
			dataMethods.Add(new RealUOFAggregation(DataType.LongInteger));
			dataMethods.Add(new RealUOFAggregation(DataType.SingleReal));
		}
	}

	[DoNotUseOutsideAssembly]
	internal class DecimalUOFAggregation : InternalAggregationMethod, IPublicMethod
	{
		/// <summary>
		/// Currency in and currency out, with no type parameter.
		/// </summary>
		public DecimalUOFAggregation()
			: base(
				"UOF",
				DataType.Currency,
				LicensedFeatures.AdvancedAggregationMethods,
				CalculationType.Columns(DataType.Currency))
		{
		}

		public string Description => Properties.Resources.UOFAggregation_Description;

		public string DisplayName => Properties.Resources.UOFAggregation_DisplayName;

		internal override string QueryOperatorName
		{
			get { return Name + "$" + DataType.Currency; }
		}
	}
}
