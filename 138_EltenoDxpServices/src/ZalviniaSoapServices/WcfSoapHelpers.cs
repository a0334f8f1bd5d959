/*
 * Converts between DateTime and DateTimeOffset, collapsing any value within a day of the minimum
 * to the other type's MinValue.
 */
using System;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
	/// <summary>
	/// Class containing helpful methods for date conversions.
	/// </summary>
	internal static class WcfSoapHelpers
	{
		/// <summary>
		/// The one-day margin exceeds any UTC offset, so the local conversions below cannot fall
		/// outside the representable range.
		/// </summary>
		private static readonly DateTimeOffset MinDateTimeOffsetSafeValue = DateTimeOffset.MinValue + TimeSpan.FromDays(1);

		private static readonly DateTime MinDateTimeSafeValue = DateTime.MinValue + TimeSpan.FromDays(1);

public static DateTime ToDateTime(DateTimeOffset dto)
{
	return dto < MinDateTimeOffsetSafeValue ? DateTime.MinValue : dto.LocalDateTime;
}

public static DateTimeOffset ToDateTimeOffset(DateTime dt)
{
	return dt < MinDateTimeSafeValue ? DateTimeOffset.MinValue : new DateTimeOffset(dt);
}
	}
}
