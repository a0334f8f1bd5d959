/*
 * Maps between the domain DataType values and CLR types. The static table gives the element type
 * used to build arrays for a DataType. DetermineDataTypeFromSystemType goes the other way, from an
 * array type to a DataType. The shared Table instance exposes the table through its indexer.
 */
using System;
using System.Collections.Generic;

namespace Tibco.SplusServer.Api.Domain
{

	public sealed class DataTypeConversion {
		
		/// <summary>
		/// integer maps to double, so integer vectors are materialized as double arrays and
		/// converted to int afterwards, as IntegerItems does.
		/// </summary>
		private static readonly Dictionary<DataType, System.Type> dataTypeToTypeTable = new Dictionary<DataType, System.Type>
		{
			{DataType.character, typeof(string)},
			{DataType.integer, typeof(double)},
			{DataType.numeric, typeof(double) },
			{DataType.single, typeof(double)},
			{DataType.logical, typeof(bool)},
			{DataType.complex, typeof(string)},
			{DataType.factor, typeof(string)},
			{DataType.timeDate, typeof(string)},
			{DataType.ordered, typeof(string)},
			{DataType.CLASS, typeof(string)},
			{DataType.NULL, typeof(string)},
			{DataType.list_or_NULL, typeof(string)}
		};

		public static DataType DetermineDataTypeFromSystemType(System.Type type) {
			// Only the exact array types string[], int[], double[] and bool[] match; any other
			// type throws ArgumentException with the type in the message.
			if (typeof(string[]).Equals(type)) {
				return DataType.character;
			} else if (typeof(int[]).Equals(type)) {
				return DataType.integer;
			} else if (typeof(double[]).Equals(type)) {
				return DataType.numeric;
			} else if (typeof(bool[]).Equals(type)) {
				return DataType.logical;
			} else {
				throw new System.ArgumentException("Unknown type: " + type);
			}
		}

		/// <summary>
		/// A DataType missing from the table throws KeyNotFoundException.
		/// </summary>
		public System.Type this[DataType dataType] {
			get {
				return dataTypeToTypeTable[dataType];
			}
		}
		
		public readonly static DataTypeConversion Table = new DataTypeConversion();
	}
}
