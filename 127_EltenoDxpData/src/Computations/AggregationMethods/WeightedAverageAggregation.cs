/*
 * Registers WeightedAverage, which takes two columns. RealWeightedAverageAggregation covers every
 * ordered pair of the four types Real, Integer, LongInteger and SingleReal, and returns a real
 * result. DecimalWeightedAverageAggregation covers only currency with currency and returns
 * currency. Each operator name carries both argument types, so all seventeen registrations differ.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class RealWeightedAverageAggregation : InternalAggregationMethod, IPublicMethod
	{
		/// <summary>
		/// Both argument types are stored only to build QueryOperatorName.
		/// </summary>
		private readonly DataType secondArgumentType;

		private readonly DataType firstArgumentType;

		/// <summary>
		/// Private, so instances come only from AddMethods.
		/// </summary>
		private RealWeightedAverageAggregation(DataType firstArgumentType, DataType secondArgumentType)
			: base(
				"WeightedAverage",
				DataType.Real,
				LicensedFeatures.AdvancedAggregationMethods,
				CalculationType.Columns(firstArgumentType, secondArgumentType))
		{
			this.firstArgumentType = firstArgumentType;
			this.secondArgumentType = secondArgumentType;
		}

		public string Description => Properties.Resources.WeightedAverageAggregation_Description;

		public string DisplayName => Properties.Resources.WeightedAverageAggregation_DisplayName;

		internal override string QueryOperatorName
		{
			// Example: Integer then Real gives WeightedAverage, $, the Integer type, $, the Real
			// type. Swapping the order changes the name, and both orders are registered as
			// separate methods.
			get { return Name + "$" + firstArgumentType + "$" + secondArgumentType; }
		}

		/// <summary>
		/// Registers 16 methods: the four same-type pairs first, then the twelve mixed pairs. Each
		/// of the four types appears with every other type in both positions.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new RealWeightedAverageAggregation(DataType.Real, DataType.Real));
			dataMethods.Add(new RealWeightedAverageAggregation(DataType.Integer, DataType.Integer));
			dataMethods.Add(new RealWeightedAverageAggregation(DataType.LongInteger, DataType.LongInteger));
			dataMethods.Add(new RealWeightedAverageAggregation(DataType.SingleReal, DataType.SingleReal));
			dataMethods.Add(new RealWeightedAverageAggregation(DataType.Real, DataType.SingleReal));
			dataMethods.Add(new RealWeightedAverageAggregation(DataType.Real, DataType.LongInteger));
			dataMethods.Add(new RealWeightedAverageAggregation(DataType.Real, DataType.Integer));
			dataMethods.Add(new RealWeightedAverageAggregation(DataType.Integer, DataType.SingleReal));
			dataMethods.Add(new RealWeightedAverageAggregation(DataType.Integer, DataType.LongInteger));
			dataMethods.Add(new RealWeightedAverageAggregation(DataType.Integer, DataType.Real));
			dataMethods.Add(new RealWeightedAverageAggregation(DataType.SingleReal, DataType.LongInteger));
			dataMethods.Add(new RealWeightedAverageAggregation(DataType.SingleReal, DataType.Integer));
			dataMethods.Add(new RealWeightedAverageAggregation(DataType.SingleReal, DataType.Real));
			dataMethods.Add(new RealWeightedAverageAggregation(DataType.LongInteger, DataType.SingleReal));
			dataMethods.Add(new RealWeightedAverageAggregation(DataType.LongInteger, DataType.Integer));
			dataMethods.Add(new RealWeightedAverageAggregation(DataType.LongInteger, DataType.Real));
		}
	}

	[DoNotUseOutsideAssembly]
	internal class DecimalWeightedAverageAggregation : InternalAggregationMethod, IPublicMethod
	{
		/// <summary>
		/// Only currency with currency is offered; currency mixed with a numeric type has no
		/// registration here.
		/// </summary>
		public DecimalWeightedAverageAggregation()
			: base(
				"WeightedAverage",
				DataType.Currency,
				LicensedFeatures.AdvancedAggregationMethods,
				CalculationType.Columns(DataType.Currency, DataType.Currency))
		{
		}

		public string Description => Properties.Resources.WeightedAverageAggregation_Description;

		public string DisplayName => Properties.Resources.WeightedAverageAggregation_DisplayName;

		internal override string QueryOperatorName
		{
			get { return Name + "$" + DataType.Currency + "$" + DataType.Currency; }
		}
	}
}
