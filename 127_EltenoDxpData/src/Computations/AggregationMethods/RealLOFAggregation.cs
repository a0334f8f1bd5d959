/*
 * Registers "LOF" aggregations for Real, Integer, LongInteger and SingleReal input columns. Each
 * returns Real, is licensed as an advanced aggregation and has resource-backed display text.
 */
using System.Collections.Generic;

using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class RealLOFAggregation : InternalAggregationMethod, IPublicMethod
	{
		private readonly DataType inputType;

		public RealLOFAggregation(DataType inputType)
			: base("LOF",
			DataType.Real,
			LicensedFeatures.AdvancedAggregationMethods,
			CalculationType.Columns(inputType))
		{
			this.inputType = inputType;
		}

		public string Description
		{
			get { return Resources.LOFAggregation_Description; }
		}

		public string DisplayName
		{
			get { return Resources.LOFAggregation_DisplayName; }
		}

		/// <summary>
		/// Appends the input type, as "LOF$" plus that type's string form, because the four
		/// instances share the name and the result type.
		/// </summary>
		internal override string QueryOperatorName => Name + "$" + inputType;

		/// <summary>
		/// Adds one instance per listed input type, four in all.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new RealLOFAggregation(DataType.Real));
			dataMethods.Add(new RealLOFAggregation(DataType.Integer));
			dataMethods.Add(new RealLOFAggregation(DataType.LongInteger));
			dataMethods.Add(new RealLOFAggregation(DataType.SingleReal));
		}
	}
}
