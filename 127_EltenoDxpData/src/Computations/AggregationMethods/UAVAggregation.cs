/*
 * Registers the UAV aggregation. AddMethods creates one real-valued method per numeric input type,
 * and a separate currency method returns currency. Each variant builds its query operator name
 * from UAV plus its input type, which keeps all five registrations distinct.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class RealUAVAggregation : InternalAggregationMethod, IPublicMethod
	{
		/// <summary>
		/// Input column type, kept only to build QueryOperatorName.
		/// </summary>
		private readonly DataType inputType;

		internal RealUAVAggregation(DataType inputType)
			: base(
				"UAV",
				DataType.Real,
				LicensedFeatures.AdvancedAggregationMethods,
				CalculationType.Columns(inputType))
		{
			this.inputType = inputType;
		}

		/// <summary>
		/// Overridden to false, as in the currency variant below.
		/// </summary>
		public override bool Abstraction => false;

		public string Description => Properties.Resources.UAVAggregation_Description;

		public string DisplayName => Properties.Resources.UAVAggregation_DisplayName;

		internal override string QueryOperatorName
		{
			get { return Name + "$" + inputType; }
		}

		/// <summary>
		/// Adds four instances, for Real, Integer, LongInteger and SingleReal inputs, all returning
		/// Real. DecimalUAVAggregation is not added by this method.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new RealUAVAggregation(DataType.Real));
			dataMethods.Add(new RealUAVAggregation(DataType.Integer));
			dataMethods.Add(new RealUAVAggregation(DataType.LongInteger));
			dataMethods.Add(new RealUAVAggregation(DataType.SingleReal));
		}
	}

	[DoNotUseOutsideAssembly]
	internal class DecimalUAVAggregation : InternalAggregationMethod, IPublicMethod
	{
		public DecimalUAVAggregation()
			: base(
				"UAV",
				DataType.Currency,
				LicensedFeatures.AdvancedAggregationMethods,
				CalculationType.Columns(DataType.Currency))
		{
		}

		public override bool Abstraction => false;

		public string Description => Properties.Resources.UAVAggregation_Description;

		public string DisplayName => Properties.Resources.UAVAggregation_DisplayName;

		internal override string QueryOperatorName
		{
			get { return Name + "$" + DataType.Currency; }
		}
	}
}
