/*
 * Registers "Min" aggregations whose result type equals the input type. There is one instance per
 * available data type except Binary, each licensed as an advanced aggregation and declaring that
 * it uses the column's "Comparer" property.
 */
using System.Collections.Generic;

using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class MinAggregation : InternalAggregationMethod, IPublicMethod
	{
		internal MinAggregation(DataType inputType)
			: base("Min",
			inputType,
			LicensedFeatures.AdvancedAggregationMethods,
			CalculationType.Columns(inputType))
		{ }

		public override bool Abstraction
		{
			get { return false; }
		}

		public string Description
		{
			get { return Resources.MinAggregation_Description; }
		}

		public string DisplayName
		{
			get { return Resources.MinAggregation_DisplayName; }
		}

	/// <summary>
	/// A new list is built on every read.
	/// </summary>
	internal override IList<string> ColumnPropertiesUsed { get { return new List<string> { "Comparer" }; } }
	internal override string QueryOperatorName => Name;
	internal override bool PreservesValueSet { get { return true; } }

		/// <summary>
		/// Binary is skipped, so with N available types N - 1 instances are added, each keeping the
		/// bare name as its operator name.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods)
		{
			foreach (DataType inputType in DataType.AvailableDataTypes)
			{
				if (inputType == DataType.Binary)
					continue;

				dataMethods.Add(new MinAggregation(inputType));
			}
		}
	}
}
