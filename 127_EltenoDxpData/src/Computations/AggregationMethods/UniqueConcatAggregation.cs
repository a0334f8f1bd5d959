/*
 * Registers UniqueConcatenate, a string-valued aggregation in the text-function section, once for
 * each available data type except Binary. Each instance reads the column's Formatter and Comparer
 * properties, and its operator name carries the input type.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class UniqueConcatAggregation : InternalAggregationMethod, IPublicMethod
	{
		private readonly DataType inputType;

		internal UniqueConcatAggregation(DataType inputType)
			: base(
				"UniqueConcatenate",
				DataType.String,
				LicensedFeatures.AdvancedAggregationMethods,
				CalculationType.Columns(inputType))
		{
			this.inputType = inputType;
		}

		public string Description => Properties.Resources.UniqueConcatAggregation_Description;

		public string DisplayName => Properties.Resources.UniqueConcatAggregation_DisplayName;

		public override string Section => Sections.TextFunctions;

		internal override IList<string> ColumnPropertiesUsed
		{
			// A new list is built on every read, so changing it does not affect other callers.
			get { return new List<string> { "Formatter", "Comparer" }; }
		}

		internal override string QueryOperatorName
		{
			get { return Name + "$" + inputType; }
		}

		public static void AddMethods(List<DataMethod> dataMethods)
		{
			foreach (var type in DataType.AvailableDataTypes)
			{
				// Binary is skipped, so binary columns have no UniqueConcatenate method.
				if (!DataType.Binary.Equals(type))
				{
					dataMethods.Add(new UniqueConcatAggregation(type));
				}
			}
		}
	}
}
