/*
 * Registers "ValueForMax" aggregations that take two columns and return a value of the second
 * column's type. The first column may be any non-Binary type and the second any type. Each pairing
 * is a separate licensed method that uses the "Comparer" column property.
 */
using System.Collections.Generic;

using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class MaxValueAggregation : InternalAggregationMethod, IPublicMethod
	{
		private readonly DataType firstArgumentType;
	/// <summary>
	/// Private, so AddMethods is the only way instances are built.
	/// </summary>
	private MaxValueAggregation(DataType firstArgumentType, DataType secondArgumentType) : base("ValueForMax", secondArgumentType, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(firstArgumentType, secondArgumentType))
	{
	this.firstArgumentType = firstArgumentType;
	}

	public override bool Abstraction
	{
	get { return false; }
	}

		public string Description
		{
			get { return Resources.MaxValue_Description; }
		}

		public string DisplayName
		{
			get { return Resources.MaxValue_DisplayName; }
		}

	internal override IList<string> ColumnPropertiesUsed { get { return new List<string> { "Comparer" }; } }
	/// <summary>
	/// Only the first argument type is encoded, as "ValueForMax$" plus that type's string form; the
	/// second type is the result type.
	/// </summary>
	internal override string QueryOperatorName => Name + "$" + firstArgumentType;

		public static void AddMethods(List<DataMethod> dataMethods)
		{
			foreach (DataType argumentTypeX in DataType.AvailableDataTypes)
			{
				if (argumentTypeX == DataType.Binary)
					continue;
				// Every type, Binary included, is paired as second argument, giving (N - 1) × N
				// instances for N types.
				foreach (DataType argumentTypeY in DataType.AvailableDataTypes)
					dataMethods.Add(new MaxValueAggregation(argumentTypeX, argumentTypeY));
			}
		}
	}
}
