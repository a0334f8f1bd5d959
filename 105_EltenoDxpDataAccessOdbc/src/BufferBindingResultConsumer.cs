/*
 * Binds one unmanaged buffer per result column of an ODBC statement so the driver writes each
 * fetched row into them, and gives subclasses typed readers over those buffers. Initialize must
 * run first: it fills three parallel arrays indexed by column (data pointer, length-indicator
 * pointer, C type), binds every supported column, then calls the Init hook. ReadRow passes each
 * row to the subclass's ConsumeBuffers, which reads through ReadString, ReadShort,
 * ReadNullableShort or ReadInt. Dispose releases the unmanaged memory recorded in the arrays.
 */
using System;
using System.Runtime.InteropServices;
namespace Elteno.Dxp.Data.Access.Odbc
{
	internal abstract class BufferBindingResultConsumer : IResultConsumer, IDisposable
	{
		private IOdbcDriverManager driverManager;
		private Handle statementHandle;
		private ColDesc[] descriptors;
		private bool disposed;
		protected nint[] ResultLengths
		{
			get;
			set;
		}
		protected nint[] Buffers
		{
			get;
			set;
		}
		protected SqlCType[] BufferTypes
		{
			get;
			set;
		}
		/// <summary>
		/// The three arrays are created before any binding because BindBuffer stores into them by
		/// column index. If a column type throws partway through the loop, the buffers bound so far
		/// are already recorded, so Dispose can still free them.
		/// </summary>
		public void Initialize(IOdbcDriverManager driverManager, Handle statementHandle, ColDesc[] descriptors)
		{
			this.driverManager = driverManager;
			this.statementHandle = statementHandle;
			this.descriptors = descriptors;
			this.ResultLengths = new nint[descriptors.Length];
			this.Buffers = new nint[descriptors.Length];
			this.BufferTypes = new SqlCType[descriptors.Length];
			for (int i = 0; i < descriptors.Length; i++)
			{
				ColDesc colDesc = descriptors[i];
				switch (colDesc.OdbcType)
				{
				// Unknown columns are not bound, so their Buffers and ResultLengths entries stay
				// zero.
				case OdbcTypeCode.Unknown:
					break;
				case OdbcTypeCode.SqlLongVarchar:
				case OdbcTypeCode.SqlChar:
				case OdbcTypeCode.SqlVarchar:
					this.BindStringBuffer(colDesc, i);
					break;
				case OdbcTypeCode.SqlWLongVarChar:
				case OdbcTypeCode.SqlWVarChar:
				case OdbcTypeCode.SqlWChar:
					this.BindWStringBuffer(colDesc, i);
					break;
				// Decimal, numeric, binary and datetime columns stop initialization with an
				// exception, as does any type code not listed here.
				case OdbcTypeCode.SqlDecimal:
					throw new NotImplementedException("Not implemented support for SQL_DECIMAL yet!");
				case OdbcTypeCode.SqlNumeric:
					throw new NotImplementedException("Not implemented support for SQL_NUMERIC yet!");
				case OdbcTypeCode.SqlSmallInt:
					// The byte sizes match the bound C type, for example 2 for SignedShort and 8
					// for SignedBigInt or Double.
					this.BindBuffer(i, 2, SqlCType.SignedShort);
					break;
				case OdbcTypeCode.SqlInteger:
					this.BindBuffer(i, 4, SqlCType.SignedLong);
					break;
				case OdbcTypeCode.SqlReal:
					this.BindBuffer(i, 4, SqlCType.Float);
					break;
				case OdbcTypeCode.SqlFloat:
					this.BindBuffer(i, 8, SqlCType.Double);
					break;
				case OdbcTypeCode.SqlDouble:
					this.BindBuffer(i, 8, SqlCType.Double);
					break;
				case OdbcTypeCode.SqlBit:
					this.BindBuffer(i, 1, SqlCType.Bit);
					break;
				case OdbcTypeCode.SqlTinyInt:
					this.BindBuffer(i, 1, SqlCType.TinyInt);
					break;
				case OdbcTypeCode.SqlBigInt:
					this.BindBuffer(i, 8, SqlCType.SignedBigInt);
					break;
				case OdbcTypeCode.SqlBinary:
					throw new NotImplementedException("Not implemented support for SQL_BINARY yet!");
				case OdbcTypeCode.SqlVarBinary:
					throw new NotImplementedException("Not implemented support for SQL_VARBINARY yet!");
				case OdbcTypeCode.SqlLongVarBinary:
					throw new NotImplementedException("Not implemented support for SQL_LONGVARBINARY yet!");
				case OdbcTypeCode.SqlDate:
					this.BindBuffer(i, 6, SqlCType.Date);
					break;
				case OdbcTypeCode.SqlTime:
					this.BindBuffer(i, 6, SqlCType.Time);
					break;
				case OdbcTypeCode.SqlTimestamp:
					this.BindBuffer(i, 16, SqlCType.Timestamp);
					break;
				case OdbcTypeCode.SqlDatetime:
					throw new NotImplementedException("Not implemented support for SQL_DATETIME yet!");
				default:
					throw new ArgumentOutOfRangeException(colDesc.OdbcType.ToString(), "Not implemented");
				}
			}
			// Init runs only after every column is bound, so overrides see Buffers, ResultLengths
			// and BufferTypes fully filled.
			this.Init();
		}
		/// <summary>
		/// Expects the caller to have fetched a row, since ODBC writes fetched values into the
		/// buffers bound here; ConsumeBuffers then converts them into values.
		/// </summary>
		public void ReadRow()
		{
			this.ConsumeBuffers();
		}
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Frees every data buffer and length cell only on an explicit Dispose; the disposed flag
		/// turns later calls into no-ops. Zero entries left by unbound columns go to FreeHGlobal,
		/// which does nothing for a zero pointer.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (this.disposed)
			{
				return;
			}
			if (disposing)
			{
				nint[] buffers = this.Buffers;
				for (int i = 0; i < buffers.Length; i++)
				{
					nint hglobal = buffers[i];
					Marshal.FreeHGlobal(hglobal);
				}
				nint[] resultLengths = this.ResultLengths;
				for (int i = 0; i < resultLengths.Length; i++)
				{
					nint hglobal2 = resultLengths[i];
					Marshal.FreeHGlobal(hglobal2);
				}
			}
			this.disposed = true;
		}
		protected abstract void ConsumeBuffers();
		protected virtual void Init()
		{
		}
		protected string ReadString(int columnIndex)
		{
			// The length cell holds what the driver reported for this column in the current row;
			// -1 is the ODBC null indicator, so the column reads as null.
			long resultLength = Marshal.ReadIntPtr(this.ResultLengths[columnIndex]).ToInt64();
			if (resultLength == -1L)
			{
				return null;
			}
			switch (this.BufferTypes[columnIndex])
			{
			// For Char buffers the reported length is capped at ColSize characters: a length of 15
			// on a 10-character column reads 10 characters. A length of -3 reads up to the
			// terminator instead.
			case SqlCType.Char:
				if (resultLength != -3L)
				{
					return Marshal.PtrToStringAnsi(this.Buffers[columnIndex], (int)Math.Min(resultLength, (long)this.descriptors[columnIndex].ColSize));
				}
				return Marshal.PtrToStringAnsi(this.Buffers[columnIndex]);
			// For WChar the byte count is capped at twice ColSize and then halved into characters:
			// 30 bytes on a 10-character column gives min(30, 20) = 20 bytes, so 10 characters.
			case SqlCType.WChar:
				if (resultLength != -3L)
				{
					return Marshal.PtrToStringUni(this.Buffers[columnIndex], (int)Math.Min(resultLength, (long)this.descriptors[columnIndex].ColSize * 2) >> 1);
				}
				return Marshal.PtrToStringUni(this.Buffers[columnIndex]);
			}
			// Only Char and WChar buffers can be read as text; any other bound type throws.
			throw new ArgumentException("Unhandled source type");
		}
		/// <summary>
		/// Reads the 2-byte buffer bound for SqlSmallInt columns without consulting the length
		/// indicator.
		/// </summary>
		protected short ReadShort(int columnIndex)
		{
			return Marshal.ReadInt16(this.Buffers[columnIndex]);
		}
		/// <summary>
		/// Does the same read as ReadShort, but checks the length cell first and returns null for
		/// the -1 indicator.
		/// </summary>
		protected short? ReadNullableShort(int columnIndex)
		{
			if (Marshal.ReadIntPtr(this.ResultLengths[columnIndex]).ToInt64() == -1L)
			{
				return null;
			}
			return new short?(Marshal.ReadInt16(this.Buffers[columnIndex]));
		}
		/// <summary>
		/// Reads 4 bytes, matching the buffer bound for SqlInteger columns.
		/// </summary>
		protected int ReadInt(int columnIndex)
		{
			return Marshal.ReadInt32(this.Buffers[columnIndex]);
		}
		private void BindStringBuffer(ColDesc desc, int column)
		{
			// Allocates one byte per character plus a terminator, so ColSize 10 gives 11 bytes.
			int bufferByteSize = (int)desc.ColSize + 1;
			this.BindBuffer(column, bufferByteSize, SqlCType.Char);
		}
		private void BindWStringBuffer(ColDesc desc, int column)
		{
			// Allocates two bytes per character plus a two-byte terminator, so ColSize 10 gives 22
			// bytes.
			int bufferByteSize = (int)desc.ColSize * 2 + 2;
			this.BindBuffer(column, bufferByteSize, SqlCType.WChar);
		}
		/// <summary>
		/// Allocates the data buffer and a pointer-sized cell where the driver reports each row's
		/// length or null indicator. Both are recorded before BindCol runs, so Dispose can free
		/// them if binding fails. The same byte size is passed to the driver as the buffer length.
		/// </summary>
		private void BindBuffer(int column, int bufferByteSize, SqlCType bufferType)
		{
			nint bufferLength = new IntPtr(bufferByteSize);
			nint hglobal = Marshal.AllocHGlobal(bufferByteSize);
			nint hglobal2 = Marshal.AllocHGlobal(IntPtr.Size);
			this.Buffers[column] = hglobal;
			this.ResultLengths[column] = hglobal2;
			this.BufferTypes[column] = bufferType;
			// The column argument is this array index, which already is the ODBC column number:
			// the descriptors hold the bookmark column, or a placeholder for it, at index 0.
			ReturnCode returnCode = this.driverManager.BindCol(this.statementHandle, (short)column, bufferType, hglobal, bufferLength, hglobal2);
			ExceptionHelper.ThrowIfError(returnCode, driverManager, HandleType.Statement, statementHandle);
		}
	}
}
