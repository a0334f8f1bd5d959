using System;
using Elteno.Dxp.Data.Formats.Stdf.Private;

namespace Elteno.Dxp.Data.Formats.Stdf {
	/// <summary>
	/// Represents an STDF value type of the STDF format.
	/// </summary>
	/// <since>3.1.0</since>
	[ApiVersion("3.1.0")]
	public enum StdfValueTypeId {
		/// <summary>
		/// Represents an unknown type.
		/// </summary>
		/// <since>3.1.0</since>
		[ApiVersion("3.1.0")]
		UnknownType = 0,

		/// <summary>
		/// Represents a boolean (<see cref="bool"/>) type.
		/// </summary>
		/// <since>3.1.0</since>
		[ApiVersion("3.1.0")]
		BoolType = 1,

		/// <summary>
		/// Represents an integer (<see cref="int"/>) type.
		/// </summary>
		/// <since>3.1.0</since>
		[ApiVersion("3.1.0")]
		IntType = 2,

		/// <summary>
		/// Represents a long (<see cref="long"/>) type.
		/// </summary>
		/// <since>3.1.0</since>
		[ApiVersion("3.1.0")]
		LongType = 3,

		/// <summary>
		/// Represents a float (<see cref="float"/>) type.
		/// </summary>
		/// <since>3.1.0</since>
		[ApiVersion("3.1.0")]
		FloatType = 4,

		/// <summary>
		/// Represents a double (<see cref="double"/>) type.
		/// </summary>
		/// <since>3.1.0</since>
		[ApiVersion("3.1.0")]
		DoubleType = 5,

		/// <summary>
		/// Represents a date-time (<see cref="DateTime"/>) type with values ranging from [0001-01-01 00:00:00.000, 9999-12-31 23:59:59.999].
		/// </summary>
		/// <remarks>If the date-time contains a non-zero time part, only values with millisecond granularity are supported.</remarks>
		/// <since>3.1.0</since>
		[ApiVersion("3.1.0")]
		DateTimeType = 6,

		/// <summary>
		/// Represents a date (<see cref="DateTime"/>) type with values ranging from [0001-01-01 00:00:00.000, 9999-12-31 23:59:59.999] that does not
		/// have a time part.
		/// </summary>
		/// <since>3.1.0</since>
		[ApiVersion("3.1.0")]
		DateType = 7,

		/// <summary>
		/// Represents  a time (<see cref="TimeSpan"/>) of day type with values ranging from [00:00:00.000, 23:59:59.999]
		/// with millisecond granularity.
		/// </summary>
		/// <remarks>If the time contains values with less than millisecond granularity, the time will be rounded to the nearest whole millisecond.</remarks>
		/// <since>3.1.0</since>
		[ApiVersion("3.1.0")]
		TimeType = 8,

		/// <summary>
		/// Represents a time span (<see cref="TimeSpan"/>) type, with values ranging from [-10675199.02:48:05.477, 10675199.02:48:05.477]
		/// with millisecond granularity.
		/// </summary>
		/// <remarks>If the time span contains values with less than millisecond granularity, the time will be rounded to the nearest whole millisecond.</remarks>
		/// <since>3.1.0</since>
		[ApiVersion("3.1.0")]
		TimeSpanType = 9,

		/// <summary>
		/// Represents a string (<see cref="string"/>) type without leading or trailing whitespace.
		/// </summary>
		/// <remarks><para><see cref="string">Strings</see> in STDF must not contain ";", CR, LF or TAB. The characters \, CR, LF, TAB and ";" will be escaped
		/// with \ when written.</para>
		/// </remarks>
		/// <since>3.1.0</since>
		[ApiVersion("3.1.0")]
		StringType = 10,

		/// <summary>
		/// Represents a binary (<see cref="byte"/>[]) type.
		/// </summary>
		/// <since>3.1.0</since>
		[ApiVersion("3.1.0")]
		BinaryType = 12,

		/// <summary>
		/// Represents a decimal (<see cref="Decimal"/>) type.
		/// </summary>
		/// <since>3.1.0</since>
		[ApiVersion("3.1.0")]
		DecimalType = 13,
	}
}
