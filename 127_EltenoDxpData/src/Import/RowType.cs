using System;
using Elteno.Dxp.Internal;
#pragma warning disable CS0618 // Type or member is obsolete

namespace Elteno.Dxp.Data.Import {
	/// <summary>
	/// Role a row plays in an imported text file.
	/// </summary>
	internal enum RowType
	{
		IgnoredRow,
		CommentRow,
		BeforeStartRow,
		NameRow,
		TypesRow,
		DataRow,
		/// <summary>
		/// A row with no content.
		/// </summary>
		EmptyRow
	}
}
