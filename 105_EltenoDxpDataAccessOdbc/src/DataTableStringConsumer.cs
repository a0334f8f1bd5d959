using System;
using System.Text;

namespace Elteno.Dxp.Data.Access.Odbc
{
	class DataTableStringConsumer : CellConsumer
	{
		readonly int cellIndex;
		readonly IOdbcDriverManager odbcDriverManager;
		readonly StringBuilder buffer;

		public DataTableStringConsumer(IOdbcDriverManager driverManager, int index, ColDesc desc)
		{
			odbcDriverManager = driverManager;
			// Two extra characters are reserved beyond the column size, room for the terminator.
			// For example, a column size of 10 gives a capacity of 12.
			buffer = new StringBuilder(((IntPtr)desc.ColSize).ToInt32() + 2);
			cellIndex = index;
		}

		public override object Read(Handle handle)
		{
			var dataLen = 0;
			// Reads column cellIndex into the shared buffer. A NULL cell writes nothing there and
			// is returned as DBNull, not as the text of the previous cell.
			ExceptionHelper.ThrowIfError(odbcDriverManager.GetStringData(handle, cellIndex, 1, buffer, buffer.Capacity, ref dataLen), odbcDriverManager, HandleType.Statement, handle);
			return dataLen == Constants.SQL_NULL_DATA ? (object)DBNull.Value : buffer.ToString();
		}
	}
}
