namespace Elteno.Dxp.Drawing.Enums
{
	/// <summary>
	/// Members are numbered 0 to 4 by position. Unlike the neighbouring enums, this one has no
	/// SystemEnumCopy attribute.
	/// </summary>
	internal enum SfStringTrimming
	{
		None,
		Character,
		EllipsisCharacter,
		EllipsisWord,
		EllipsisPath
	}
}
