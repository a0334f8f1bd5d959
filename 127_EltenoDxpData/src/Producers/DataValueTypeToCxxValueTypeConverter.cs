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
				case CxxDataType.Boolean:
					return DataValueType.Bool;
				case CxxDataType.Integer:
					return DataValueType.Int;
				case CxxDataType.LongInteger:
					return DataValueType.Long;
				case CxxDataType.SingleReal:
					return DataValueType.Float;
				case CxxDataType.Real:
					return DataValueType.Double;
				case CxxDataType.DateTime:
					return DataValueType.DateTime;
				case CxxDataType.Date:
					return DataValueType.Date;
				case CxxDataType.Time:
					return DataValueType.Time;
				case CxxDataType.TimeSpan:
					return DataValueType.TimeSpan;
				case CxxDataType.String:
					return DataValueType.String;
				case CxxDataType.Binary:
					return DataValueType.Binary;
				case CxxDataType.Currency:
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
				case DataValueType.DataValueTypeId.BoolType:
					return CxxDataType.Boolean;
				case DataValueType.DataValueTypeId.IntType:
					return CxxDataType.Integer;
				case DataValueType.DataValueTypeId.LongType:
					return CxxDataType.LongInteger;
				case DataValueType.DataValueTypeId.FloatType:
					return CxxDataType.SingleReal;
				case DataValueType.DataValueTypeId.DoubleType:
					return CxxDataType.Real;
				case DataValueType.DataValueTypeId.DateTimeType:
					return CxxDataType.DateTime;
				case DataValueType.DataValueTypeId.DateType:
					return CxxDataType.Date;
				case DataValueType.DataValueTypeId.TimeType:
					return CxxDataType.Time;
				case DataValueType.DataValueTypeId.TimeSpanType:
					return CxxDataType.TimeSpan;
				case DataValueType.DataValueTypeId.StringType:
					return CxxDataType.String;
				case DataValueType.DataValueTypeId.BinaryType:
					return CxxDataType.Binary;
				case DataValueType.DataValueTypeId.DecimalType:
					return CxxDataType.Currency;
				default:
					// The message shows the id rather than the instance, so the id that failed to
					// map is what gets reported.
					throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "Unknown type {0}", id));
			}
		}
	}
}
