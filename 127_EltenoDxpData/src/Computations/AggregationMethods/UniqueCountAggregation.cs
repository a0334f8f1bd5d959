/*
 * Registers UniqueCount, an integer-valued aggregation under the AlwaysEnabled license function.
 * It is registered once for every available data type, Binary included.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class UniqueCountAggregation : InternalAggregationMethod, IPublicMethod
	{
		private readonly DataType inputType;

		/// <summary>
		/// Also passes immutable integer column properties that describe the result.
		/// </summary>
		internal UniqueCountAggregation(DataType inputType)
			: base(
				"UniqueCount",
				DataType.Integer,
				Framework.License.License.Functions.AlwaysEnabled,
				DataProperties.ImmutableDataColumnProperties.Create(DataType.Integer),
				CalculationType.Columns(inputType))
		{
			this.inputType = inputType;
		}

		public string Description => Properties.Resources.UniqueCountAggregation_Description;

		public string DisplayName => Properties.Resources.UniqueCount_DisplayName;

		internal override IList<string> ColumnPropertiesUsed
		{
			// Only the column's Comparer is read, not its Formatter, and a new list is returned
			// each time.
			get { return new List<string> { "Comparer" }; }
		}

		internal override string QueryOperatorName
		{
			get { return Name + "$" + inputType; }
		}

		public static void AddMethods(List<DataMethod> dataMethods)
		{
			foreach (var type in DataType.AvailableDataTypes)
			{
				dataMethods.Add(new UniqueCountAggregation(type));
			}
		}
	}
}
