using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// This class represents an individual row in a <see cref="DataRowCursor"/>.
	/// </summary>
	[ApiVersion("2.0")]
	public sealed class DataRow
	{
		private readonly DataRowCursor cursor;

		[DoNotUseOutsideAssembly]
		internal DataRow(DataRowCursor cursor)
		{
			// The row holds no data of its own; every read goes through the owning cursor, so it
			// changes as the cursor moves.
			this.cursor = cursor;
		}

		/// <summary>
		/// Gets the index of this row.
		/// </summary>
		public int Index
		{
			[ApiVersion("2.0")]
			get { return cursor.CurrentIndex; }
		}
	}
}
