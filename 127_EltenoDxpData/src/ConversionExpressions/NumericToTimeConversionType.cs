/*
 * How a number becomes a time: as ticks, as epoch seconds or epoch milliseconds, or through a
 * format string. Persisted with implicit values, so member order fixes the stored numbers.
 */
using System;

using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.ConversionExpressions
{
	[Serializable]
	[PersistenceVersion(21, 0)]
	internal enum NumericToTimeConversionType
	{
		Ticks,
		EpochSeconds,
		EpochMilliseconds,
		FormatString,
	}
}
