namespace Elteno.Dxp.Data.Producers
{
	using Elteno.Dxp.Data.Access;
	using Elteno.Dxp.Data.Cxx;
	using Elteno.Dxp.Internal;
	using System;
	using System.Globalization;

	/// <summary>
	/// This class contains methods that converts CxxDataTypes to Elteno.Dxp.Data.DataValueTypes
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DataValueTypeToCxxValueTypeConverter
	{
		/// <summary>
		/// Converts a <see cref="CxxDataType"/> type to a <see cref="DataValueType"/> subclass instance.
		/// </summary>
		/// <param name="dataType">The <see cref="CxxDataType"/> type.</param>
		/// <returns>The corresponding <see cref="DataValueType"/> subclass instance. Never null.</returns>
		/// <exception cref="ArgumentException">If the <see cref="CxxDataType"/> is unknown.</exception>
		internal static DataValueType ToDataValueType(CxxDataType dataType)
		{
			// Each engine type maps to exactly one managed type, and ToCxxDataValueType undoes
			// this mapping, so a round trip gives back the same value. Any new engine type must be
			// added to both switches.
			switch (dataType)
			{
				case CxxDataType.CXX_BOOL:
					return DataValueType.Bool;
				case CxxDataType.CXX_INTEGER:
					return DataValueType.Int;
				case CxxDataType.CXX_LONG_INTEGER:
					return DataValueType.Long;
				case CxxDataType.CXX_FLOAT:
					return DataValueType.Float;
				case CxxDataType.CXX_REAL:
					return DataValueType.Double;
				// The date pairs cross over: CXX_DATE maps to DateTime, while CXX_BINARY_DATE maps
				// to Date. In the same way, CXX_TIME maps to Time and CXX_BINARY_TIME maps to
				// TimeSpan.
				case CxxDataType.CXX_DATE:
					return DataValueType.DateTime;
				case CxxDataType.CXX_BINARY_DATE:
					return DataValueType.Date;
				case CxxDataType.CXX_TIME:
					return DataValueType.Time;
				case CxxDataType.CXX_BINARY_TIME:
					return DataValueType.TimeSpan;
				case CxxDataType.CXX_STRING:
					return DataValueType.String;
				case CxxDataType.CXX_BINARY:
					return DataValueType.Binary;
				case CxxDataType.CXX_DECIMAL:
					return DataValueType.Decimal;
				default:
					// An unrecognized enum value, including one cast from an integer, raises an
					// ArgumentException rather than falling back to a default type.
					throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "Unknown type {0}", dataType));
			}
		}

		/// <summary>
		/// Converts an instance of <see cref="DataValueType"/> subclass type to a <see cref="CxxDataType"/>.
		/// </summary>
		/// <param name="dataValueType">The <see cref="DataValueType"/> subclass instance.</param>
		/// <returns>The corresponding <see cref="CxxDataType"/>. Never null.</returns>
		/// <exception cref="ArgumentException">If the type of the <see cref="DataValueType"/> subclass instance is unknown.</exception>
		internal static CxxDataType ToCxxDataValueType(DataValueType dataValueType)
		{
			// The switch is on the type id, not the instance, so any DataValueType instance that
			// carries one of these ids converts. A null argument throws NullReferenceException
			// here, before the switch is reached.
			DataValueType.DataValueTypeId id = dataValueType.TypeId;
			switch (id)
			{
				case DataValueType.DataValueTypeId.Bool:
					return CxxDataType.CXX_BOOL;
				case DataValueType.DataValueTypeId.Int:
					return CxxDataType.CXX_INTEGER;
				case DataValueType.DataValueTypeId.Long:
					return CxxDataType.CXX_LONG_INTEGER;
				case DataValueType.DataValueTypeId.Float:
					return CxxDataType.CXX_FLOAT;
				case DataValueType.DataValueTypeId.Double:
					return CxxDataType.CXX_REAL;
				case DataValueType.DataValueTypeId.DateTime:
					return CxxDataType.CXX_DATE;
				case DataValueType.DataValueTypeId.Date:
					return CxxDataType.CXX_BINARY_DATE;
				case DataValueType.DataValueTypeId.Time:
					return CxxDataType.CXX_TIME;
				case DataValueType.DataValueTypeId.TimeSpan:
					return CxxDataType.CXX_BINARY_TIME;
				case DataValueType.DataValueTypeId.String:
					return CxxDataType.CXX_STRING;
				case DataValueType.DataValueTypeId.Binary:
					return CxxDataType.CXX_BINARY;
				case DataValueType.DataValueTypeId.Decimal:
					return CxxDataType.CXX_DECIMAL;
				default:
					// The message shows the id rather than the instance, so the id that failed to
					// map is what gets reported.
					throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "Unknown type {0}", id));
			}
		}
	}
}
