using System;
using System.IO;
using System.Text;
using Composite.Data.Common;
using Resource = Composite.Data.Common.ResourceBundle;


namespace Composite.Data.Common
{
	/// <summary>
	/// This class is responsible for encoding of data passed as arguments of the ADO.NET query.
	/// It is the only class in the stack that has knowledge of the binary format.
	/// </summary>
	internal class WireEncoder
	{

		private static readonly ADONetMessages rb;
		private readonly ChannelConnection connection;
		private readonly Logger logger;
		private ByteBuffer dbuf;
		private bool commandTerminated;
		private string protocolVersion;

		private bool enableNanosecond;
		private bool sendByteEncodedDate;
		private readonly string dateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
		private readonly string dateFormat = "yyyy-MM-dd";
		private readonly string timeFormat = "HH:mm:ss.fff";

		private bool sameTimezone;
		private readonly bool stringDateEncoding;
		private bool zigZagEncoding;
		private bool enableRow2;
		private bool enableFlood;
		private bool stripDuplicates;
		private bool zigzagString;
		private bool securityProperty;

		private DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		protected const int DBUF_SIZE = 16000;

		private const byte COMMAND_END = 0;
		private const byte BYTE = 1;
		private const byte SHORT = 2;
		private const byte INT = 3;
		private const byte LONG = 4;
		private const byte FLOAT = 5;
		private const byte DOUBLE = 6;
		private const byte BOOLEAN = 7;
		private const byte CHAR = 8;
		private const byte STRING = 9;
		private const byte BIG_DECIMAL = 10;
		private const byte DATE = 20;
		private const byte TIME = 21;
		private const byte DATETIME = 22;
		private const byte NULL = 30;
		private const byte BINARY = 32;
		private const byte CURSOR_ID = 33;
		private const byte ROW_DELIMITER = 40;
		private const byte BLOB = 41;
		private const byte CLOB = 42;
		private const byte END_OF_COMMAND = 50;
		private const byte ZZSTRING = 61;
		private const byte ZZINT = 62;
		private const byte ZZLONG = 64;

		private bool terminateUTF = true;
		private readonly byte[] varint64out = new byte[10];
		private readonly byte[] i32buf = new byte[5];

		private static readonly byte[][] zigzagCache;
		private static readonly byte[][] positiveZigzagCache;

		internal bool SecurityProperty
		{
			get { return securityProperty; }
			set { securityProperty = value; }
		}

		/// <summary>
		/// Constructor. Creates an  WireEncoder object
		/// </summary>
		/// <param name="connection">
		/// Connection object
		/// </param>
		public WireEncoder(ChannelConnection connection)
		{
			this.connection = connection;
			logger = connection.getLogger();
			dbuf = ByteBuffer.allocate(DBUF_SIZE);

			this.commandTerminated = false;
		}

		/// <summary>
		/// Trys to clean up a little when it is garbage collected
		/// </summary>
		~WireEncoder()
		{
			if (dbuf != null)
			{
				dbuf.clear();
				dbuf = null;
			}
		}

		/// <summary>
		/// Returns whether or not nanosecond should be enabled.
		/// </summary>
		/// <returns> boolean
		/// </returns>
		public bool isEnableNanosecond()
		{
			return enableNanosecond;
		}

		/// <summary>
		/// Enables or disables nanosecond
		/// </summary>
		/// <param name="enableNano"> boolean
		/// </param>
		public void setEnableNanosecond(bool enableNano)
		{
			this.enableNanosecond = enableNano;
		}

		/// <summary>
		/// Returns under which communication object is active( client/server subprotocol )
		/// </summary>
		/// <returns> version
		/// </returns>
		public string getProtocolVersion()
		{
			return protocolVersion;
		}

		/// <summary>
		/// Sets under which communication object is active( client/server subprotocol )
		/// </summary>
		/// <param name="version">
		/// </param>
		public void setProtocolVersion(string version)
		{
			this.protocolVersion = version;
			// Protocol versions are compared as strings by ordinal-style CompareTo, so "1.10"
			// sorts before "1.2"; this holds only while each version part is a single digit.
			sendByteEncodedDate = (protocolVersion.CompareTo("1.2") >= 0);
			// Setting the protocol version turns zig-zag integers on or off, so a later
			// setZigZagEncoding call overrides it and an earlier one is lost.
			zigZagEncoding = (protocolVersion.CompareTo("2.1") >= 0);
		}

		/// <summary>
		/// setTerminateUTF
		/// </summary>
		/// <param name="terminateUTF">
		/// </param>
		public void setTerminateUTF(bool terminateUTF)
		{
			this.terminateUTF = terminateUTF;
		}

		/// <summary>
		/// setEnableRow2
		/// </summary>
		/// <param name="enableRow2">
		/// </param>
		public void setEnableRow2(bool enableRow2)
		{
			this.enableRow2 = enableRow2;
		}

		/// <summary>
		/// isEnableRow2
		/// </summary>
		/// <returns> boolean
		/// </returns>
		public bool isEnableRow2()
		{
			return enableRow2;
		}

		/// <summary>
		/// setEnableFlood
		/// </summary>
		/// <param name="enableFlood">
		/// </param>
		public void setEnableFlood(bool enableFlood)
		{
			this.enableFlood = enableFlood;
		}

		/// <summary>
		/// isEnableFlood
		/// </summary>
		/// <returns> boolean
		/// </returns>
		public bool isEnableFlood()
		{
			return enableFlood;
		}

		/// <summary>
		/// setStripDuplicates
		/// </summary>
		/// <param name="stripDuplicates">
		/// </param>
		public void setStripDuplicates(bool stripDuplicates)
		{
			this.stripDuplicates = stripDuplicates;
		}

		/// <summary>
		/// isStripDuplicates
		/// </summary>
		/// <returns> boolean
		/// </returns>
		public bool isStripDuplicates()
		{
			return stripDuplicates;
		}

		/// <summary>
		/// setSameTimezone
		/// </summary>
		/// <param name="sameTz">
		/// </param>
		public void setSameTimezone(bool sameTz)
		{
			this.sameTimezone = sameTz;
		}

		/// <summary>
		/// isSameTimezone
		/// </summary>
		/// <returns> boolean
		/// </returns>
		public bool isSameTimezone()
		{
			return sameTimezone;
		}

		/// <summary>
		/// setZigZagEncoding
		/// </summary>
		/// <param name="value">
		/// </param>
		public void setZigZagEncoding(bool value)
		{
			zigZagEncoding = value;
		}

		/// <summary>
		/// setZigzagString
		/// </summary>
		/// <param name="value">
		/// </param>
		public void setZigzagString(bool value)
		{
			zigzagString = value;
		}

		/// <summary>
		/// Signifies that a new command is being processed
		/// </summary>
		public void reset()
		{
			commandTerminated = false;
		}

		/// <summary>
		/// Flushes remaining data in the ByteBuffer to the network.
		/// </summary>
		public void flush()
		{
			dbuf.flip();
			sendEverything(dbuf);
		}

		/// <summary>
		/// Write data to the network.
		/// </summary>
		/// <param name="flushBuf"> the buffer containing data to be written
		/// </param>
		protected void sendEverything(ByteBuffer flushBuf)
		{
			writeEverythingToChannel(flushBuf);
		}

		/// <summary>
		/// Writes data from the flushBuf to the WireEncoderChannel.
		/// </summary>
		protected void writeEverythingToChannel(ByteBuffer flushBuf)
		{
			try
			{
				while (flushBuf.hasRemaining())
				{
					int n = connection.write(flushBuf);

					// A zero-byte write is retried, so the buffer below is only cleared once
					// every byte has been written.
					if (n == 0)
					{
						System.Threading.Thread.Yield(); // Retry until a non-blocking connection accepts the rest
					}
				}
				flushBuf.clear();
			}
			catch (System.IO.IOException e)
			{
				// The connection is marked for closing before the exception is rethrown, so
				// callers see the original IOException.
				connection.registerForClose(e);
				throw;
			}
		}

		/// <summary>
		/// Clean up
		/// </summary>
		public void close()
		{
			if (dbuf != null)
			{
				dbuf.clear();
				dbuf = null;
			}
		}

		
		/// <summary>
		/// writeHeader
		/// </summary>
		public void writeHeader(string name, string sessionId, string requestId)
		{
			if (logger.IsDebugEnabled)
				logger.debug("> " + name + " " + sessionId + " " + requestId);
			writeAscii(name);
			writeAscii(' ');
			writeAscii(sessionId);
			writeAscii(' ');
			writeAscii(requestId);
		}

		/// <summary>
		/// Sends the non-blob arguments
		/// </summary>
		public void writeArg(string arg)
		{
			if (logger.IsDebugEnabled)
				logger.debug(">   " + arg);
			writeAscii(' ');
			writeAscii(arg);
		}

		/// <summary>
		/// Sends the non-blob arguments
		/// </summary>
		public void writeArg(System.Int32 arg)
		{
			writeArg(arg.ToString());
		}

		/// <summary>
		/// Writes only ASCII strings in protocol.
		/// </summary>
		public void writeAscii(string s)
		{
			int len = s.Length;
			char[] chArr = s.ToCharArray();
			for (int i = 0; i < len; i++)
			{
				char ch = chArr[i];
				if (!dbuf.hasRemaining())
				{
					flush();
				}
				// Each char is cast straight to a byte, so only chars up to 0x7F come through
				// intact; higher chars lose their upper bits.
				dbuf.put((byte)ch);
			}
		}

		/// <summary>
		/// Writes a single character to the buffer.
		/// </summary>
		public void writeAscii(char c)
		{
			if (!dbuf.hasRemaining())
			{
				flush();
			}
			dbuf.put((byte)c);
		}

		/// <summary>
		/// Sends the terminator between commands
		/// </summary>
		public void commandEnd()
		{
			if (!dbuf.hasRemaining())
			{
				flush();
			}
			if (logger.IsDebugEnabled)
				logger.debug("> (end of command)");
			dbuf.put((byte)COMMAND_END);
		}

		/// <summary>
		/// Flush if needed so that there is sufficient space to accommodate a field
		/// </summary>
		/// <param name="size">
		/// Space needed in the buffer
		/// </param>
		public void fieldSetup(int size)
		{
			// The first field of a command is preceded by a single COMMAND_END byte, which splits
			// the ASCII header and arguments from the typed fields; reset() re-arms this for the
			// next command.
			if (!commandTerminated)
			{
				commandEnd();
				commandTerminated = true;
			}

			// The size is the fixed header part of a field; payloads that follow, such as string
			// bytes, are flushed piecewise by their own writers.
			if (dbuf.remaining() < size)
			{
				flush();
			}
		}

		public void writeObject(object obj)
		{
			// A null reference and DBNull are both sent as the NULL type code.
			if ((obj == null) || (obj == System.DBNull.Value))
			{
				writeNull();
			}
			else if (obj is byte)
			{
				writeByte((byte)((System.Byte)obj));
			}
			else if (obj is sbyte)
			{
				writeByte((byte)((System.SByte)obj));
			}
			else if (obj is short)
			{
				writeShort((short)((System.Int16)obj));
			}
			else if (obj is ushort)
			{
				// Unsigned values are cast to the signed type of the same width, so the bits are
				// kept but large values arrive negative; for example ushort 65535 is sent as short
				// -1.
				writeShort((short)((System.UInt16)obj));
			}
			else if (obj is int)
			{
				writeInt((int)((System.Int32)obj));
			}
			else if (obj is uint)
			{
				writeInt((int)((System.UInt32)obj));
			}
			else if (obj is long)
			{
				writeLong((long)((System.Int64)obj));
			}
			else if (obj is ulong)
			{
				writeLong((long)((System.UInt64)obj));
			}
			else if (obj is float)
			{
				writeFloat(((float)obj));
			}
			else if (obj is double)
			{
				writeDouble(((double)obj));
			}
			else if (obj is bool)
			{
				writeBoolean(((bool)obj));
			}
			else if (obj is string)
			{
				writeString((string)obj);
			}
			else if (obj is CursorId)
			{
				writeCursorId((CursorId)obj);
			}
			else if (obj is decimal)
			{
				writeBigDecimal((decimal)obj);
			}
			else if (obj is DateTime)
			{
				writeTimestamp((DateTime)obj);
			}
			else if (obj is byte[])
			{
				writeBinary((byte[])obj);
			}
			else if (obj is Composite.Data.Types.CompositeDate)
			{
				writeDate(((Composite.Data.Types.CompositeDate)obj).GetDateTime());
			}
			else if (obj is Composite.Data.Types.CompositeTime)
			{
				writeTime(((Composite.Data.Types.CompositeTime)obj).GetDateTime());
			}
			else if (obj is Composite.Data.Types.CompositeTimeStamp)
			{
				writeTimestamp(((Composite.Data.Types.CompositeTimeStamp)obj).GetDateTime());
			}
			else if (obj is Composite.Data.Types.CompositeBlob)
			{
				writeBlob(((Composite.Data.Types.CompositeBlob)obj).GetValue());
			}
			else if (obj is Composite.Data.Types.CompositeClob)
			{
				writeClob(((Composite.Data.Types.CompositeClob)obj).GetValue());
			}
			else
				throw new UnexpectedException();
		}

		/// <summary>
		/// Writes ROW_DELIMITER to the datatype array.
		/// </summary>
		public void writeRow()
		{
			fieldSetup(1);
			if (logger.IsDebugEnabled)
				logger.debug("> ROW");
			dbuf.put((byte)ROW_DELIMITER);
		}

		/// <summary>
		/// Writes NULL to the datatype array.
		/// </summary>
		public void writeNull()
		{
			fieldSetup(1);
			if (logger.IsDebugEnabled)
				logger.debug("> NULL");
			dbuf.put((byte)NULL);
		}

		/// <summary>
		/// Writes byte datatype to the buffer.
		/// </summary>
		public void writeByte(byte val)
		{
			fieldSetup(2);
			if (logger.IsDebugEnabled)
				logger.debug("> BYTE " + val);
			dbuf.put((byte)BYTE);
			dbuf.put((byte)val);
		}

		/// <summary>
		/// Writes short datatype to the buffer.
		/// </summary>
		public void writeShort(short val)
		{
			fieldSetup(3);
			if (logger.IsDebugEnabled)
				logger.debug("> SHORT " + val);
			dbuf.put((byte)SHORT);
			dbuf.putShort(val);
		}

		/// <summary>
		/// Writes int datatype to the buffer.
		/// </summary>
		public void writeInt(int val)
		{
			if (zigZagEncoding)
			{
				writeZigZagInt(val);
				return;
			}
			fieldSetup(5);
			if (logger.IsDebugEnabled)
				logger.debug("> INT " + val);
			dbuf.put((byte)INT);
			dbuf.putInt(val);
		}

		/// <summary>
		/// writeZigZagInt
		/// </summary>
		/// <param name="val">
		/// </param>
		/// <returns> int
		/// </returns>
		public int writeZigZagInt(int val)
		{
			return writeZigZagInt(val, ZZINT);
		}

		/// <summary>
		/// writeZigZagInt
		/// </summary>
		/// <param name="val">
		/// </param>
		/// <param name="typeCode">
		/// </param>
		/// <returns> int
		/// </returns>
		public int writeZigZagInt(int val, byte typeCode)
		{
			int length = -1;
			byte[] arr = null;
			// Values from -128 to 127 take their varint bytes from the precomputed cache, indexed
			// by value + 128, so -128 maps to slot 0.
			if (val >= System.SByte.MinValue && val < System.SByte.MaxValue + 1)
			{
				arr = zigzagCache[val + 128];
				length = arr.Length;
			}
			else
			{
				arr = i32buf;
				// Zig-zag maps small negative and positive numbers to small unsigned ones (0→0,
				// -1→1, 1→2, -2→3), so they fit in few varint bytes; an int needs at most 5 bytes,
				// the size of i32buf.
				length = intToArray(intToZigZag(val), arr);
			}
			// Type code and varint must share one buffer, so both are reserved together before
			// anything is written.
			fieldSetup(1 + length);
			dbuf.put(typeCode);
			dbuf.put(arr, 0, length);
			return 1 + length;
		}

		/// <summary> Writes a int to byteArray.</summary>
		/// <param name="n">
		/// value
		/// </param>
		/// <param name="i32Buf">
		/// array to write the value to
		/// </param>
		/// <returns> bytes
		/// </returns>
		private static int intToArray(int n, byte[] i32Buf)
		{
			int length = 0;
			while (true)
			{
				// Each output byte holds 7 value bits with the high bit set when more bytes
				// follow; for example 300 becomes 0xAC 0x02.
				if ((n & ~ 0x7F) == 0)
				{
					i32Buf[length++] = (byte)n;
					break;
				}
				else
				{
					i32Buf[length++] = (byte)((n & 0x7f) | unchecked((int)0x80));
					// An unsigned shift is used so a negative input still ends; a signed shift
					// would keep refilling the sign bits.
					n = (int)(((uint)n) >> 7);
				}
			}
			return length;
		}

		private static int intToZigZag(int n)
		{
			// The arithmetic shift n >> 31 gives all ones for negative n and zero otherwise, which
			// flips the bits of negative values after the left shift.
			return (n << 1) ^ (n >> 31);
		}

		private static byte[] copyOf(byte[] source, int newLength)
		{
			byte[] copy = new byte[newLength];
			System.Array.Copy(source, 0, copy, 0, System.Math.Min(source.Length, newLength));
			return copy;
		}

		/// <summary>
		/// Writes float datatype to the buffer.
		/// </summary>
		public void writeFloat(float val)
		{
			fieldSetup(5);
			if (logger.IsDebugEnabled)
				logger.debug("> FLOAT " + val);
			dbuf.put((byte)FLOAT);
			dbuf.putFloat(val);
		}

		/// <summary>
		/// Writes boolean datatype to the buffer.
		/// </summary>
		public void writeBoolean(bool val)
		{
			fieldSetup(2);
			if (logger.IsDebugEnabled)
				logger.debug("> BOOLEAN " + val);
			dbuf.put((byte)BOOLEAN);
			dbuf.put(val ? (byte)1 : (byte)0);
		}

		/// <summary>
		/// Writes char datatype to the buffer.
		/// </summary>
		public void writeChar(char val)
		{
			fieldSetup(3);
			if (logger.IsDebugEnabled)
				logger.debug("> CHAR " + val);
			dbuf.put((byte)CHAR);
			dbuf.putChar(val);
		}

		/// <summary>
		/// Writes long datatype to the buffer.
		/// </summary>
		public void writeLong(long val)
		{
			writeLong(LONG, val);
		}

		/// <summary>
		/// Writex long datatype to the buffer.
		/// </summary>
		private void writeLong(byte typeCode, long val)
		{
			// When zig-zag is on, the type code passed in is dropped and ZZLONG is always written.
			if (zigZagEncoding)
			{
				writeZigZagLong(val);
				return;
			}
			fieldSetup(9);
			if (logger.IsDebugEnabled)
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("> ");
				sb.Append(TypeCodes.toString(typeCode));
				sb.Append(" ");
				sb.Append(val);
				logger.debug(sb.ToString());
			}
			dbuf.put(typeCode);
			dbuf.putLong(val);
		}

		/// <summary>
		/// writeZigZagLong
		/// </summary>
		/// <param name="val">
		/// </param>
		public void writeZigZagLong(long val)
		{
			writeZigZagLong(ZZLONG, val);
		}

		/// <summary>
		/// writeZigZagLong
		/// </summary>
		/// <param name="typeCode">
		/// </param>
		/// <param name="val">
		/// </param>
		/// <returns> int
		/// </returns>
		public int writeZigZagLong(byte typeCode, long val)
		{
			int length = -1;
			byte[] arr = null;
			if (val >= System.SByte.MinValue && val < System.SByte.MaxValue + 1)
			{
				// The range check above makes the cast to int lossless, so small longs share the
				// int cache; their zig-zag bytes are the same.
				arr = zigzagCache[(int)val + 128];
				length = arr.Length;
			}
			else
			{
				arr = varint64out;
				// A zig-zag long needs at most 10 varint bytes, the size of varint64out.
				length = longToArray(longToZigZag(val), arr);
			}
			fieldSetup(1 + length);
			dbuf.put(typeCode);
			dbuf.put(arr, 0, length);
			return 1 + length;
		}

		/// <summary> longToArray</summary>
		/// <param name="n"/>
		/// <param name="array"/>
		private static int longToArray(long n, byte[] array)
		{
			int length = 0;
			while (true)
			{
				if ((n & ~0x7F) == 0)
				{
					array[length++] = (byte)n;
					break;
				}
				else
				{
					array[length++] = (byte)((n & 0x7f) | unchecked((int)(0x80)));
					n = (long)(((ulong)n) >> 7);
				}
			}
			return length;
		}

		private long longToZigZag(long l)
		{
			return (l << 1) ^ (l >> 63);
		}

		/// <summary>
		/// Write java.sql.Date to the buffer.
		/// </summary>
		public void writeDate(DateTime val)
		{
			// stringDateEncoding is readonly and never assigned here, so it keeps its default of
			// false and the binary branch is taken.
			if (stringDateEncoding)
			{
				writeDateString(DATE, val.ToString(dateFormat));
			}
			else
			{
				writeDateTime(DATE, val);
			}
		}

		/// <summary>
		/// Write java.sql.Time to the buffer
		/// </summary>
		public void writeTime(DateTime val)
		{
			if (stringDateEncoding)
			{
				writeDateString(TIME, val.ToString(timeFormat));
			}
			else
			{
				writeDateTime(TIME, val);
			}
		}

		/// <summary>
		/// Write java.sql.Timestamp to the buffer
		/// </summary>
		public void writeTimestamp(DateTime val)
		{
			if (stringDateEncoding)
			{
				writeDateTimeString(val);
			}
			else if (enableNanosecond)
			{
				writeDateTimeWithNanosecond(DATETIME, val);
			}
			else
			{
				writeDateTime(DATETIME, val);
			}
		}

		/// <summary>
		/// writeDateTimeString
		/// </summary>
		/// <param name="val">
		/// </param>
		public void writeDateTimeString(DateTime val)
		{
			writeDateString(DATETIME, val.ToString(dateTimeFormat));
		}

		private void writeDateString(byte typeCode, string val)
		{
			// Five bytes cover the type code and the 4-byte length; writeUTFString reserves its
			// own room again before writing.
			fieldSetup(5);
			if (logger.IsDebugEnabled)
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("> ");
				sb.Append(TypeCodes.toString(typeCode));
				sb.Append(" ");
				sb.Append(val);
				logger.debug(sb.ToString());
			}
			dbuf.put(typeCode);
			writeUTFString(val);
		}

		private void writeDateTime(byte typeCode, DateTime val)
		{
			fieldSetup(9);
			// The subtraction works on ticks and ignores DateTimeKind, so a local time is treated
			// as if it were UTC.
			TimeSpan timeSpan = val.Subtract(epoch);
			long msFromEpoch = Convert.ToInt64(timeSpan.TotalMilliseconds);

			if (logger.IsDebugEnabled)
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("> ");
				sb.Append(TypeCodes.toString(typeCode));
				sb.Append(" ");
				sb.Append(msFromEpoch);
				logger.debug(sb.ToString());
			}
			dbuf.put(typeCode);
			if (sameTimezone)
			{
				dbuf.putLong(msFromEpoch);
			}
			else
			{
				if (sendByteEncodedDate)
				{
					// Packed fields, from high to low bits: year above bit 36, month from 0 to 11
					// at 32, day at 27, hour at 22, minute at 16, second at 10, and milliseconds
					// in the low 10 bits (0–999 fits within 1023).
					long ts = ((long)val.Year << 36) | ((val.Month - 1L) << 32) | ((long)val.Day << 27) | ((long)val.Hour << 22) | ((long)val.Minute << 16) | ((long)val.Second << 10) | (long)val.Millisecond;
					dbuf.putLong(ts);
				}
				else
				{
					dbuf.putLong(msFromEpoch);
				}
			}
		}

		private void writeDateTimeWithNanosecond(byte typeCode, DateTime val)
		{
			// This reserves the 13 bytes written (type code, long, int).
			fieldSetup(13);
			TimeSpan timeSpan = val.Subtract(epoch);
			long msFromEpoch = Convert.ToInt64(timeSpan.TotalMilliseconds);
			// Ticks are 100 ns, so this is what is left of the time below the rounded millisecond,
			// in ticks; it is negative when TotalMilliseconds rounded up.
			long nsFromEpoch = val.Ticks - epoch.Ticks - (msFromEpoch * 10000);
			int ns = (nsFromEpoch < 0 ? 0 : (System.Convert.ToInt32(nsFromEpoch) * 100));
			if (ns >= 0 && ns < 1000000)
			{
				// The result is the full fraction of the second in nanoseconds; for example 123 ms
				// plus 4 leftover ticks gives 123,000,400.
				ns += val.Millisecond * 1000000;
			}
			else
			{
				ns = val.Millisecond * 1000000;
			}
			if (logger.IsDebugEnabled)
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("> ");
				sb.Append(TypeCodes.toString(typeCode));
				sb.Append(" ");
				sb.Append(msFromEpoch);
				sb.Append(" ");
				sb.Append(ns);
				logger.debug(sb.ToString());
			}
			dbuf.put(typeCode);
			if (sameTimezone)
			{
				dbuf.putLong(msFromEpoch);
				dbuf.putInt(ns);
			}
			else
			{
				if (sendByteEncodedDate)
				{
					long ts = ((long)val.Year << 36) | ((val.Month - 1L) << 32) | ((long)val.Day << 27) | ((long)val.Hour << 22) | ((long)val.Minute << 16) | ((long)val.Second << 10) | (long)val.Millisecond;
					dbuf.putLong(ts);
					dbuf.putInt(ns);
				}
				else
				{
					dbuf.putLong(msFromEpoch);
					dbuf.putInt(ns);
				}
			}
		}

		/// <summary>
		/// Writes double datatype to the buffer.
		/// </summary>
		public void writeDouble(double val)
		{
			fieldSetup(9);
			if (logger.IsDebugEnabled)
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("> DOUBLE");
				sb.Append(val);
				logger.debug(sb.ToString());
			}
			dbuf.put((byte)DOUBLE);
			dbuf.putDouble(val);
		}

		/// <summary>
		/// Writes String datatype to the buffer.
		/// </summary>
		public void writeClob(string val)
		{
			if (val == null)
			{
				writeNull();
				return;
			}
			fieldSetup(5);

			if (logger.IsDebugEnabled)
				logger.debug("> CLOB " + val);
			dbuf.put((byte)CLOB);
			writeUTFString(val);
		}

		/// <summary>
		/// writeString
		/// </summary>
		/// <param name="val">
		/// The val to set.
		/// </param>
		public void writeString(string val)
		{
			if (zigzagString)
			{
				writeZigZagString(val);
				return;
			}
			if (val == null)
			{
				writeNull();
				return;
			}
			fieldSetup(5);

			if (logger.IsDebugEnabled)
			{
				// When SecurityProperty is set, string values are left out of the debug log.
				if (!SecurityProperty)
				{
					logger.debug("> STRING " + val);
				}
			}
			
			dbuf.put((byte)STRING);
			writeUTFString(val);
		}

		/// <summary>
		/// writeZigZagString
		/// </summary>
		/// <param name="val">
		/// </param>
		/// <returns> int
		/// </returns>
		public int writeZigZagString(string val)
		{
			if (val == null)
			{
				writeNull();
				// The return value counts bytes the same way as a written string; here it does not
				// match the single NULL byte actually written.
				return 2;
			}
			byte[] arr = getUTFArray(val);
			byte[] varintByteArr = null;
			int varintLen = -1;
			// Lengths below 256 use the unsigned varint cache; the length is not zig-zag encoded,
			// despite the type code's name.
			if (arr.Length < 256)
			{
				varintByteArr = positiveZigzagCache[arr.Length];
				varintLen = varintByteArr.Length;
			}
			else
			{
				varintByteArr = i32buf;
				varintLen = intToArray(arr.Length, varintByteArr);
			}
			fieldSetup(varintLen + 1);
			dbuf.put(ZZSTRING);
			dbuf.put(varintByteArr, 0, varintLen);
			// The bytes are fed through writeBytes, which flushes as needed, so strings longer
			// than the buffer are split across sends.
			writeBytes(arr, 0, arr.Length);
			if (terminateUTF)
			{
				fieldSetup(1);
				dbuf.put((byte)0); //string terminator
				return varintLen + arr.Length + 2;
			}
			return varintLen + arr.Length + 1;
		}

		/// <summary> Writes a java BigDecimal to the buffer.
		/// </summary>
		/// <param name="val">
		/// The BigDecimal to write
		/// </param>
		public void writeBigDecimal(decimal val)
		{
			fieldSetup(5);
			if (logger.IsDebugEnabled)
				logger.debug("> BIG_DECIMAL " + val);
			dbuf.put((byte)BIG_DECIMAL);
			// Invariant culture keeps the decimal point a '.', whatever the thread culture.
			string str = val.ToString(System.Globalization.CultureInfo.InvariantCulture);
			writeUTFString(str);
		}

		/// <summary> Writes a java blob to the buffer.
		/// </summary>
		public void writeBlob(byte[] arr)
		{
			fieldSetup(5);
			if (logger.IsDebugEnabled)
				logger.debug("> BYTE[" + arr.Length + "] " + arr);
			dbuf.put((byte)BLOB);
			dbuf.putInt(arr.Length);
			writeBytes(arr, 0, arr.Length);
		}

		/// <summary> Writes a java binary to the buffer.
		/// </summary>
		public void writeBinary(byte[] arr)
		{
			fieldSetup(5);
			if (logger.IsDebugEnabled)
				logger.debug("> BYTE[" + arr.Length + "] " + arr);
			dbuf.put((byte)BINARY);
			dbuf.putInt(arr.Length);
			writeBytes(arr, 0, arr.Length);
		}

		/// <summary> Writes a java CursorId to the buffer.
		/// </summary>
		public void writeCursorId(CursorId cursorId)
		{
			writeCursorId(cursorId.getId());
		}

		/// <summary> Writes a String as cursorId to the buffer.
		/// </summary>
		public void writeCursorId(string cursorId)
		{
			fieldSetup(5);
			if (logger.IsDebugEnabled)
				logger.debug("> CURSOR_ID " + cursorId);
			dbuf.put((byte)CURSOR_ID);
			writeUTFString(cursorId);
		}

		/// <summary> Adds the END_OF_COMMAND identifier at the end of the command
		/// Flushes the buffer and resets it and makes it ready.
		/// </summary>
		public void sendCommand()
		{
			// A command without fields still gets its COMMAND_END before END_OF_COMMAND, so the
			// server always sees both markers.
			if (!commandTerminated)
			{
				commandEnd();
				commandTerminated = true;
			}

			if (!dbuf.hasRemaining())
			{
				flush();
			}
			dbuf.put((byte)END_OF_COMMAND);
			logger.debug("> END");
			logger.debug("====");

			// The final flush and reset must come after END_OF_COMMAND, so the next command starts
			// with an empty buffer and writes COMMAND_END again.
			flush();

			reset();
		}

		/// <summary>
		/// Preprocess each block of writeUTF with utflen.
		/// </summary>
		/// <param name="chArr">
		/// </param>
		/// <returns> int
		/// </returns>
		private static int utflen(char[] chArr)
		{
			int utflen = 0;
			for (int i = 0; i < chArr.Length; i++)
			{
				int ch = (int)chArr[i];
				// The NUL char is counted as 2 bytes (0xC0 0x80), as in modified UTF-8, so a 0
				// byte never shows up inside the payload and can end the string.
				if (ch >= 0x0001 && ch <= 0x007F)
				{
					utflen++;
				}
				else if (ch > 0x07FF)
				{
					// Surrogate halves are counted one at a time at 3 bytes each, so a character
					// outside the BMP takes 6 bytes, not 4.
					utflen += 3;
				}
				else
				{
					utflen += 2;
				}
			} // for loop
			return utflen;
		}

		/// <summary>
		/// writeUTFString
		/// </summary>
		/// <param name="val">
		/// </param>
		/// <returns> int
		/// </returns>
		public int writeUTFString(string val)
		{ // Based on DataOutStream.writeUTF
			int strlen = val.Length;
			char[] chArr = val.ToCharArray();
			int utfLength = utflen(chArr);
			// Four bytes are for the length prefix; one more is added for the 0 terminator when
			// terminateUTF is set.
			int extralen = 4 + utfLength;
			extralen = (terminateUTF ? extralen + 1 : extralen);
			// Only one flush is tried; a string longer than the buffer is still written, as
			// writeUTF flushes again char by char.
			ensureRemaining(extralen);
			if (dbuf != null)
			{
				dbuf.putInt(utfLength);
				writeUTF(chArr, strlen, utfLength);
				if (terminateUTF)
				{
					dbuf.put((byte)0); //string terminator
				}
			}
			return (utfLength + 4 + (terminateUTF ? 1 : 0));
		}

		private void ensureRemaining(int minRemaining)
		{
			if (dbuf != null && dbuf.remaining() < minRemaining)
			{
				flush();
			}
		}

		private void writeUTF(char[] chArr, int strlen, int utflen)
		{
			for (int i = 0; i < strlen; i ++)
			{
				char ch = chArr[i];
				if (ch >= 0x0001 && ch <= 0x007F)
				{
					if (!dbuf.hasRemaining())
					{
						flush();
					}
					dbuf.put((byte)ch);
				}
				else if (ch > 0x07FF)
				{
					// A multi-byte sequence is never split across flushes.
					if (dbuf.remaining() < 3)
					{
						flush();
					}
					dbuf.put((byte)(0xE0 | ((ch >> 12) & 0x0F)));
					dbuf.put((byte)(0x80 | ((ch >> 6) & 0x3F)));
					dbuf.put((byte)(0x80 | ((ch >> 0) & 0x3F)));
				}
				else
				{
					if (dbuf.remaining() < 2)
					{
						flush();
					}
					dbuf.put((byte)(0xC0 | ((ch >> 6) & 0x1F)));
					dbuf.put((byte)(0x80 | ((ch >> 0) & 0x3F)));
				}
			}
			if (!dbuf.hasRemaining())
			{
				flush();
			}
		}

		private static byte[] getUTFArray(string val)
		{
			// Uses the same modified UTF-8 rules as utflen and writeUTF, so the length prefix
			// matches the bytes.
			MemoryStream mos = new MemoryStream();
			foreach (char ch in val)
			{
				if ((ch >= 0x0001) && (ch <= 0x007F))
				{
					mos.WriteByte((byte)ch);
				}
				else if (ch > 0x07FF)
				{
					mos.WriteByte((byte)(0xE0 | ((ch >> 12) & 0x0F)));
					mos.WriteByte((byte)(0x80 | ((ch >> 6) & 0x3F)));
					mos.WriteByte((byte)(0x80 | ((ch >> 0) & 0x3F)));
				}
				else
				{
					mos.WriteByte((byte)(0xC0 | ((ch >> 6) & 0x1F)));
					mos.WriteByte((byte)(0x80 | ((ch >> 0) & 0x3F)));
				}
			}
			return mos.ToArray();
		}

		private void writeBytes(byte[] val, int offset, int arrlen)
		{
			while (offset < arrlen)
			{
				if (!dbuf.hasRemaining())
				{
					flush();
				}
				// Copies in chunks no bigger than the free space, flushing between chunks.
				int len = Math.Min(dbuf.remaining(), arrlen - offset);
				dbuf.put(val, offset, len);
				offset += len;
			}
		}

		static WireEncoder()
		{
			rb = Resource.getBundle("cs.ADONet.driver.resources.ADONetMessages");
			zigzagCache = new byte[256][];
			positiveZigzagCache = new byte[256][];
			byte[] i32Buf = new byte[5];
			// Fills slots 0 to 255 with the varint of zigZag(i) for i in -128..127; copyOf trims
			// each entry to its true length.
			for (int i = System.SByte.MinValue; i < System.SByte.MaxValue + 1; i++)
			{
				int length = intToArray(intToZigZag(i), i32Buf);
				zigzagCache[i + 128] = copyOf(i32Buf, length);
			}
			// Unsigned varints for 0 to 255, used as string length prefixes.
			for (int i = 0; i < 256; i++)
			{
				int length = intToArray(i, i32Buf);
				positiveZigzagCache[i] = copyOf(i32Buf, length);
			}
		}
	}
}
