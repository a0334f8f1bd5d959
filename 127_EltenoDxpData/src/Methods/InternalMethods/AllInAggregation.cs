/*
 * Registers an internal Boolean-valued aggregation, "_InternalAllIn", once for every available
 * data type. Each instance accepts one or more arguments of its own type.
 */
using Elteno.Dxp.Internal;
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.License;

namespace Elteno.Dxp.Data.Methods.InternalMethods
{
	using Elteno.Dxp.Framework.ImmutableCollections;
	[DoNotUseOutsideAssembly]
	internal sealed class AllInAggregation : InternalAggregationMethod
	{
		private readonly DataType inputType;

		/// <summary>
		/// The constructor is private, so AddMethods is the only way instances are created.
		/// </summary>
		private AllInAggregation(DataType inputType) : base("_InternalAllIn", DataType.Boolean, License.Functions.AlwaysEnabled,
		                                                    new ImmutableList<CalculationType>(inputType.CalculationType, inputType.MultipleArgumentsCalculationType))
		{
			this.inputType = inputType;
		}

		/// <summary>
		/// The type name is appended so each instance maps to its own query operator.
		/// </summary>
		internal override string QueryOperatorName => "AllIn$" + inputType.Name;

		public static void AddMethods(List<DataMethod> dataMethods)
		{
			foreach (DataType dataType in DataType.AvailableDataTypes)
			{
				dataMethods.Add(new AllInAggregation(dataType));
			}
		}
	}
}
