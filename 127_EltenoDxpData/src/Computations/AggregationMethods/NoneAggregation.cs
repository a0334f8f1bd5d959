/*
 * Registers a None aggregation for every available data type. When a group is evaluated, it builds
 * a NoneGroupAccumulator whose element type follows the first argument's data type.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class NoneAggregation : InternalAggregationMethod
	{
		private NoneAggregation(DataType inputType)
			: base("None", inputType, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(inputType))
		{
		}

		internal override string QueryOperatorName
		{
			get { return Name; }
		}

		public static void AddMethods(List<DataMethod> dataMethods)
		{
			// Adds one instance per entry in DataType.AvailableDataTypes, all sharing the name
			// "None".
			foreach (DataType dataType in DataType.AvailableDataTypes)
			{
				dataMethods.Add(new NoneAggregation(dataType));
			}
		}

		/// <summary>
		/// The element type comes from the first argument's properties, not from the type this
		/// instance was built with.
		/// </summary>
		public override IGroupAccumulator CreateGroupAccumulator(IList<DataColumnProperties> arguments)
		{
			DataType type = arguments[0].DataType;
			if (type == DataType.Boolean)
			{
				return new NoneGroupAccumulator<bool>();
			}

			if (type == DataType.Currency)
			{
				return new NoneGroupAccumulator<decimal>();
			}

			// Every time type is stored as DateTime. A type that matches none of these checks
			// falls through to the exception at the end.
			if (type.IsTime)
			{
				return new NoneGroupAccumulator<DateTime>();
			}

			if (type == DataType.Integer)
			{
				return new NoneGroupAccumulator<int>();
			}

			if (type == DataType.Real)
			{
				return new NoneGroupAccumulator<double>();
			}

			if (type == DataType.String)
			{
				return new NoneGroupAccumulator<string>();
			}

			if (type == DataType.Binary)
			{
				return new NoneGroupAccumulator<BinaryLargeObject>();
			}

			if (type == DataType.LongInteger)
			{
				return new NoneGroupAccumulator<long>();
			}

			if (type == DataType.TimeSpan)
			{
				return new NoneGroupAccumulator<TimeSpan>();
			}

			if (type == DataType.SingleReal)
			{
				return new NoneGroupAccumulator<float>();
			}

			throw new InvalidOperationException("Unknown data type.");
		}
	}
}
