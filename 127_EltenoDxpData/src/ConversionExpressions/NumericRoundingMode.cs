using System;

using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.ConversionExpressions
{
	/// <summary>
	/// Persisted from version 21. RoundAwayFromZero rounds halves away from zero, so 2.5 becomes 3
	/// and -2.5 becomes -3.
	/// </summary>
	[Serializable]
	[PersistenceVersion(21, 0)]
	internal enum NumericRoundingMode
	{
		/// <summary>
		/// Converts to the next lower numeric value
		/// </summary>
		Floor,
		/// <summary>
		/// Converts to the next higher numeric value
		/// </summary>
		Ceiling,
		/// <summary>
		/// Conversts to nearest numeric value
		/// </summary>
		RoundAwayFromZero
	}
}
