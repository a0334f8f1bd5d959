namespace Elteno.Dxp.Drawing.Enums
{
	/// <summary>
	/// Members are numbered 0 to 5 by position (Word was added last, so the earlier numbers stay).
	/// Unlike the neighbouring enums, this one has no SystemEnumCopy attribute, so its numbers
	/// differ from System.Drawing.StringTrimming's.
	/// </summary>
	internal enum SfStringTrimming
	{
		None,
		Character,
		EllipsisCharacter,
		EllipsisWord,
		EllipsisPath,

		/// <summary>
		/// Text is cut at the last whole word that fits, with no ellipsis.
		/// </summary>
		Word
	}
}
