using System;
using System.Text;
using Elteno.Dxp.Internal;
#pragma warning disable CS0618 // Type or member is obsolete

namespace Elteno.Dxp.Data.Import {
	/// <summary>
	/// How much of the detected import settings to throw away and guess again.
	/// </summary>
	internal enum ResetLevel
	{
		ClearAll,
		Separator,
		Encoding,
		Type,
		StartRow,
		None,
		/// <summary>
		/// Reset to guessing if the top row contains headers
		/// </summary>
		GuessHeaders
	}
}
