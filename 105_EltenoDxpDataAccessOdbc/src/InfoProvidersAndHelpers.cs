/*
 * Turns ODBC return codes into exceptions, using the first diagnostic record of the failing handle
 * when one is given. It also answers driver info queries from an XML-loaded set of values, or
 * caches each answer from another info provider per info type. It maps foreign-key result rows
 * into typed objects and wraps a native handle pointer. FileInfoProvider.Load deserializes a
 * DriverComplement and copies its three lists into dictionaries. LazyInfoProviderProxy can sit in
 * front of any IInfoProvider so that each info type is asked of its source through a single Lazy
 * instance.
 */
using System;
using System.Linq;
using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Access.Odbc.Info;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;

namespace Elteno.Dxp.Data.Access.Odbc
{
	internal static class ExceptionHelper
	{
		const int MessageLength = 1024;

		/// <summary>
		/// Success codes pass through unchanged. The four failure codes throw with a generic
		/// message. Any other code is returned so the caller can inspect it.
		/// </summary>
		internal static ReturnCode ThrowIfError(this ReturnCode code)
		{
			switch (code)
			{
				case ReturnCode.Success:
				case ReturnCode.SuccessWithInfo:
					return code;
				case ReturnCode.InvalidHandle:
				case ReturnCode.Error:
				case ReturnCode.NeedData:
				case ReturnCode.StillExecuting:
					throw new OdbcException(string.Format("Unexpected return code: {0}", code));
				default:
					return code;
			}
		}

		/// <summary>
		/// Follows the same rule as the overload above, but Error, StillExecuting and NeedData
		/// build the exception from the handle's diagnostic record. InvalidHandle gets a fixed
		/// message, since that handle cannot be queried for diagnostics.
		/// </summary>
		internal static ReturnCode ThrowIfError(this ReturnCode code, IOdbcDriverManager manager, HandleType type, Handle handle)
		{
			switch (code)
			{
				case ReturnCode.Success:
				case ReturnCode.SuccessWithInfo:
					return code;

				case ReturnCode.Error:
				case ReturnCode.StillExecuting:
				case ReturnCode.NeedData:
					throw CreateExceptionFromDiagnosticRecord(manager, type, handle, MessageLength);

				case ReturnCode.InvalidHandle:
					throw new OdbcException("Invalid handle.");

				default:
					return code;
			}
		}

		/// <summary>
		/// Reads only record 1. On Success it returns the message with its SQLSTATE.
		/// SuccessWithInfo means the message did not fit the buffer, so the method calls itself
		/// again with a buffer sized from textLength: a reported length of 1500 gives a second call
		/// with capacity 1502. If the diagnostic call itself fails, the exception carries that
		/// call's return code, not the original one.
		/// </summary>
		private static OdbcException CreateExceptionFromDiagnosticRecord(IOdbcDriverManager odbcDriverManager, HandleType type, Handle handle, int messageLength = MessageLength)
		{
			const short recNumber = 1;
			// SQLSTATE values are five characters long.
			var sqlState = new System.Text.StringBuilder(5);
			var message = new System.Text.StringBuilder(messageLength);
			IntPtr nativeError = IntPtr.Zero;
			// The driver manager fills this by ref, and the SuccessWithInfo branch uses it to size
			// the retry buffer.
			IntPtr textLength = IntPtr.Zero;

			var returnCode = odbcDriverManager.GetDiagnosticRecord(type, handle, recNumber, sqlState,
				ref nativeError, message, ref textLength);

			switch (returnCode)
			{
				case ReturnCode.Success:
					return new OdbcException(message.ToString(), (SqlState)sqlState.ToString());
				case ReturnCode.SuccessWithInfo:
					// We do not expect that the exception message will exceed MessageLength,
					// however if it is longer, we will read the exception with larger length.
					return CreateExceptionFromDiagnosticRecord(odbcDriverManager, type, handle, textLength.ToInt32() + 2);
				case ReturnCode.InvalidHandle:
				case ReturnCode.Error:
				case ReturnCode.StillExecuting:
				case ReturnCode.NeedData:
				default:
					throw new OdbcException(string.Format("Unexpected return code: {0}", returnCode));
			}
		}
	}

	/// <summary>
	/// Answers info queries from three fixed dictionaries. An info type missing from the matching
	/// dictionary yields Undefined rather than throwing.
	/// </summary>
	internal class FileInfoProvider : IInfoProvider
	{
		readonly IReadOnlyDictionary<InfoType, string> stringValues;
		readonly IReadOnlyDictionary<InfoType, int> intValues;
		readonly IReadOnlyDictionary<InfoType, bool> boolValues;

		public FileInfoProvider(IReadOnlyDictionary<InfoType, string> stringValues, IReadOnlyDictionary<InfoType, int> intValues, IReadOnlyDictionary<InfoType, bool> boolValues)
		{
			this.stringValues = stringValues;
			this.intValues = intValues;
			this.boolValues = boolValues;
		}

		public static void Save(Stream stream, DriverComplement model)
		{
			XmlSerializer ser = new XmlSerializer(typeof(DriverComplement));
			ser.Serialize(stream, model);
		}

		/// <summary>
		/// If the same key appears twice in any of the three lists, ToDictionary throws
		/// ArgumentException, so a file must hold each info type at most once per value kind.
		/// </summary>
		public static FileInfoProvider Load(Stream stream)
		{
			XmlSerializer ser = new XmlSerializer(typeof(DriverComplement));
			var model = (DriverComplement)ser.Deserialize(stream);
			var stringValues = model.StringValues.ToDictionary(stringEntry => stringEntry.Key, stringEntry => stringEntry.Value);
			var boolValues = model.BoolValues.ToDictionary(boolEntry => boolEntry.Key, boolEntry => boolEntry.Value);
			var intValues = model.IntValues.ToDictionary(intEntry => intEntry.Key, intEntry => intEntry.Value);
			return new FileInfoProvider(stringValues, intValues, boolValues);
		}

		public Optional<bool> GetInfoBool(InfoType infotype)
		{
			bool boolvalue;
			if (!boolValues.TryGetValue(infotype, out boolvalue))
				return Optional<bool>.Undefined;

			return boolvalue;
		}

		public Optional<int> GetInfoInt(InfoType infotype)
		{
			int intvalue;
			if (!intValues.TryGetValue(infotype, out intvalue))
				return Optional<int>.Undefined;

			return intvalue;
		}

		public Optional<string> GetInfoString(InfoType infotype)
		{
			string stringvalue;
			if (!stringValues.TryGetValue(infotype, out stringvalue))
				return Optional<string>.Undefined;

			return stringvalue;
		}
	}

	/// <summary>
	/// Collects foreign-key rows from a DataTable into ForeignKeySet objects. Content exposes the
	/// underlying list.
	/// </summary>
	internal class ForeignKeysResultSet
	{
		internal IEnumerable<ForeignKeySet> Content
		{
			get
			{
				return content;
			}
		}

		/// <summary>
		/// Appends to the existing content, so calling Load twice keeps the rows from both tables.
		/// </summary>
		public void Load(System.Data.DataTable result)
		{
			foreach (System.Data.DataRow dr in result.Rows)
			{
				content.Add(ForeignKeySet.Load(dr));
			}
		}

		List<ForeignKeySet> content = new List<ForeignKeySet>();

		internal class ForeignKeySet : ResultSetRow
		{
			internal String PrimaryKeyCatalogName { get; set; }
			internal String PrimaryKeySchemaName { get; set; }
			internal String PrimaryKeyTableName { get; set; }
			internal String PrimaryKeyColumnName { get; set; }
			internal String ForeignKeyCatalogName { get; set; }
			internal String ForeignKeySchemaName { get; set; }
			internal String ForeignKeyTableName { get; set; }
			internal String ForeignKeyColumnName { get; set; }
			internal Int32 ColumnSequenceNumber { get; set; }
			internal String ForeignKeyName { get; set; }
			internal String PrimaryKeyName { get; set; }

			/// <summary>
			/// Reads columns by zero-based position. Columns 1 to 9 fill the key, table and
			/// sequence fields, and 12 and 13 fill the key names. Columns 0, 10 and 11 are not
			/// read.
			/// </summary>
			internal static ForeignKeySet Load(System.Data.DataRow row)
			{
				return new ForeignKeySet { PrimaryKeyCatalogName = ReadAsString(row[1]), PrimaryKeySchemaName = ReadAsString(row[2]), PrimaryKeyTableName = ReadAsString(row[3]), PrimaryKeyColumnName = ReadAsString(row[4]), ForeignKeyCatalogName = ReadAsString(row[5]), ForeignKeySchemaName = ReadAsString(row[6]), ForeignKeyTableName = ReadAsString(row[7]), ForeignKeyColumnName = ReadAsString(row[8]), ColumnSequenceNumber = ReadAsInteger(row[9]), ForeignKeyName = ReadAsString(row[12]), PrimaryKeyName = ReadAsString(row[13]) };
			}
		}
	}

	/// <summary>
	/// Wraps a raw native pointer. NullHandle holds the zero pointer.
	/// </summary>
	[Serializable]
	struct Handle
	{
		public Handle(IntPtr handle)
		{
			this.handle = handle;
		}

		internal static Handle NullHandle = new Handle(IntPtr.Zero);

		private readonly IntPtr handle;

		public override int GetHashCode()
		{
			return this.handle.GetHashCode();
		}

		/// <summary>
		/// Prints the pointer as a 64-bit hex value, so a pointer of 0x1F gives "Handle 1F".
		/// </summary>
		public override string ToString()
		{
			return string.Format("Handle {0:X}", (this.handle).ToInt64());
		}
	}

	/// <summary>
	/// Shortcuts that ask a function support provider about two specific ODBC catalog functions.
	/// </summary>
	static class FunctionSupportOverloads
	{
		public static bool SupportsPrimaryKeys(this IFunctionSupportProvider provider)
		{
			return provider.GetSupportsFunction(FunctionId.SqlPrimaryKeys);
		}

		public static bool SupportsForeignKeys(this IFunctionSupportProvider provider)
		{
			return provider.GetSupportsFunction(FunctionId.SqlForeignKeys);
		}
	}

	/// <summary>
	/// The parameterless constructor and the public setters are what XmlSerializer needs to create
	/// and fill an instance.
	/// </summary>
	public class KeyValue<TKey, TValue>
	{
		public KeyValue(TKey key, TValue value)
		{
			this.Key = key;
			this.Value = value;
		}

		public KeyValue()
		{
		}

		public TKey Key { get; set; }

		public TValue Value { get; set; }
	}

	/// <summary>
	/// The purpose of this class is to lazy-load the GetInfo... functions of
	/// the <see cref="IInfoProvider"/> interface and cache the output.
	/// </summary>
	internal class LazyInfoProviderProxy : IInfoProvider
	{
		private readonly IInfoProvider source;

		/// <summary>
		/// Holds one Lazy per info type. Each dictionary's lock guards only its lookup and
		/// insertion. Lazy's default thread-safe mode makes concurrent callers for the same type
		/// wait on a single source call. If that call throws, the exception is cached and thrown
		/// again on later requests.
		/// </summary>
		private readonly Dictionary<InfoType, Lazy<Optional<bool>>> boolInfoCache = new Dictionary<InfoType, Lazy<Optional<bool>>>();
		private readonly Dictionary<InfoType, Lazy<Optional<int>>> intInfoCache = new Dictionary<InfoType, Lazy<Optional<int>>>();
		private readonly Dictionary<InfoType, Lazy<Optional<string>>> stringInfoCache = new Dictionary<InfoType, Lazy<Optional<string>>>();

		public LazyInfoProviderProxy(IInfoProvider source)
		{
			this.source = source;
		}

		/// <inheritdoc />
		public Optional<bool> GetInfoBool(InfoType infotype)
		{
			Lazy<Optional<bool>> cacheElem;

			lock (this.boolInfoCache)
			{
				// The Lazy is created and added under the lock, but its Value is read after the
				// lock is released. A slow source query therefore does not block callers asking
				// for other info types.
				if (!this.boolInfoCache.TryGetValue(infotype, out cacheElem))
				{
					cacheElem = new Lazy<Optional<bool>>(() => this.source.GetInfoBool(infotype));
					this.boolInfoCache.Add(infotype, cacheElem);
				}
			}

			return cacheElem.Value;
		}


		/// <inheritdoc />
		public Optional<int> GetInfoInt(InfoType infotype)
		{
			Lazy<Optional<int>> cacheElem;

			lock (this.intInfoCache)
			{
				// On a hit, the cached value is read while the lock is still held. On a miss, the
				// new Lazy is added, and it is evaluated only after the lock is released.
				if (this.intInfoCache.TryGetValue(infotype, out cacheElem))
					return cacheElem.Value;

				cacheElem = new Lazy<Optional<int>>(() => this.source.GetInfoInt(infotype));
				this.intInfoCache.Add(infotype, cacheElem);
			}

			return cacheElem.Value;
		}

		/// <inheritdoc />
		public Optional<string> GetInfoString(InfoType infotype)
		{
			Lazy<Optional<string>> cacheElem;

			lock (this.stringInfoCache)
			{
				// Follows the same hit and miss pattern as GetInfoInt, using its own dictionary
				// and lock.
				if (this.stringInfoCache.TryGetValue(infotype, out cacheElem))
					return cacheElem.Value;

				cacheElem = new Lazy<Optional<string>>(() => this.source.GetInfoString(infotype));
				this.stringInfoCache.Add(infotype, cacheElem);
			}

			return cacheElem.Value;
		}
	}
}
