/*
 * Wraps one ODBC connection handle and routes every operation through the IOdbcDriverManager:
 * browse, prompted or silent connect, driver info, connection attributes, function support, native
 * SQL translation and statement allocation. The constructor either allocates the handle from an
 * environment handle or adopts an existing connection handle. Failures are classified by the
 * SQLSTATE of the first diagnostic record, which Diagnostic reads. Some states become an Undefined
 * Optional instead of an exception. The info and function-support methods throw once Disposed is
 * set. Disposal disconnects and frees the handle, whether it comes from Dispose or from the
 * finalizer.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using log4net;
using Elteno.Dxp.Data.Access.Odbc.Info;
namespace Elteno.Dxp.Data.Access.Odbc
{
	internal class Connection : IDisposable, IInfoProvider, IFunctionSupportProvider
	{
		/// <summary>
		/// Thin view over the owning connection's attribute helpers. ConnectionAttributes builds a
		/// new instance on each access, so it holds no state besides the connection.
		/// </summary>
		internal class Attributes
		{
			private readonly Connection connection;
			internal bool MetadataId
			{
				get
				{
					// A failed read yields null, which GetValueOrDefault turns into false.
					return this.connection.GetAttributeBool(ConnectionAttribute.MetadataId).GetValueOrDefault();
				}
				set
				{
					this.connection.SetAttributeBool(ConnectionAttribute.MetadataId, value);
				}
			}
			internal string CurrentCatalog
			{
				get
				{
					return this.connection.GetAttributeString(ConnectionAttribute.CurrentCatalog);
				}
			}
			public Attributes(Connection connection)
			{
				this.connection = connection;
			}
		}
		private const int ConnectionStringMaxLength = 1024;
		private const int InfoValueInitialBufferSize = 128;
		private const int MinAttributeLength = 128;
		private static readonly ILog Logger = LogManager.GetLogger(typeof(Connection));
		private readonly Handle connectionHandle = Handle.NullHandle;
		/// <summary>
		/// An environment handle serves as the parent for allocating a new connection handle, and a
		/// connection handle is taken over as it is. Any other handle type throws. Only an Error
		/// return from the allocation raises OdbcException.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Review - OdbcInfo instantiated by reflection, adds coupling")]
		internal Connection(HandleType type, Handle handle, IOdbcDriverManager driverManager)
		{
			this.DriverManager = driverManager;
			if (type != HandleType.Environment)
			{
				if (type == HandleType.Connection)
				{
					this.connectionHandle = handle;
					return;
				}
				throw new ArgumentOutOfRangeException("type", type, "Unsupported handle type");
			}
			else
			{
				if (this.DriverManager.SqlAllocHandle(HandleType.Connection, handle, ref this.connectionHandle) == ReturnCode.Error)
				{
					throw new OdbcException("Unable to allocate connection handle.");
				}
				return;
			}
		}
		/// <summary>
		/// The finalizer also releases the native handle, because Dispose(false) disconnects and
		/// frees exactly as Dispose(true) does.
		/// </summary>
		~Connection()
		{
			this.Dispose(false);
		}
		internal bool Disposed
		{
			get;
			private set;
		}
		internal Attributes ConnectionAttributes
		{
			get
			{
				return new Attributes(this);
			}
		}
		internal IOdbcDriverManager DriverManager
		{
			get;
		}
		/// <summary>
		/// Sends the connection string to SQLBrowseConnect and copies the driver's output, limited
		/// to the 1024-character buffer, into result. NeedData counts as success along with Success
		/// and SuccessWithInfo. Under the ODBC browse protocol, result then lists the attributes
		/// still required for the next call on the same handle.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Refactoring required")]
		public bool TryBrowseConnect(string connectionString, out string result)
		{
			StringBuilder @in = new StringBuilder(1024);
			@in.Append(connectionString);
			StringBuilder stringBuilder = new StringBuilder(1024);
			nint num = IntPtr.Zero;
			ReturnCode returnCode = this.DriverManager.SqlBrowseConnect(this.connectionHandle, @in, connectionString.Length, stringBuilder, stringBuilder.Capacity, num);
			result = stringBuilder.ToString();
			if (returnCode != ReturnCode.Success && returnCode != ReturnCode.SuccessWithInfo)
			{
				return returnCode == ReturnCode.NeedData;
			}
			return true;
		}
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		public Optional<string> GetInfoString(InfoType infotype)
		{
			return this.GetInfoString(infotype, 128);
		}
		/// <summary>
		/// Reads a 4-byte info value. Success returns it and SuccessWithInfo throws. An Error with
		/// SQLSTATE HYC00 or HY096 yields Undefined, so the item is treated as unavailable; any
		/// other error or return code throws.
		/// </summary>
		public Optional<int> GetInfoInt(InfoType infotype)
		{
			if (this.Disposed)
			{
				throw new ObjectDisposedException("Connection");
			}
			int infoValue = 0;
			nint stringLengthPtr = IntPtr.Zero;
			nint bufferLength = new IntPtr(4);
			ReturnCode infoInt = this.DriverManager.SqlGetInfoInt(this.connectionHandle, infotype, ref infoValue, bufferLength, ref stringLengthPtr);
			switch (infoInt)
			{
			case ReturnCode.Success:
				return infoValue;
			case ReturnCode.SuccessWithInfo:
				throw new OdbcException(string.Format("Unexpected error from external system getting info '{0}'.", infotype));
			case ReturnCode.Error:
				{
					SqlState state = (SqlState)this.Diagnostic();
					if ((string)state == "HYC00" || (string)state == "HY096")
					{
						return Optional<int>.Undefined;
					}
					throw new OdbcException(string.Format("Unhandled error from external system when getting info '{0}': {1}", infotype, state), state);
				}
			default:
				throw new OdbcException(string.Format("Unhandled return code in GetInfo ('{0}'): {1}", infotype, infoInt));
			}
		}
		public Optional<bool> GetInfoBool(InfoType infotype)
		{
			if (this.Disposed)
			{
				throw new ObjectDisposedException("Connection");
			}
			// Boolean info items arrive as integers; only 89 maps to true, and any other defined
			// value maps to false.
			return this.GetInfoInt(infotype).Exec((int buffer) => buffer == 89);
		}
		public bool GetSupportsFunction(FunctionId functionId)
		{
			if (this.Disposed)
			{
				throw new ObjectDisposedException("Connection");
			}
			short supported = 0;
			// The call's return code goes through ExceptionHelper.ThrowIfError. The answer is true
			// only when the driver sets the flag to exactly 1.
			ReturnCode functions = DriverManager.GetFunctions(this.connectionHandle, functionId, ref supported);
			ExceptionHelper.ThrowIfError(functions, DriverManager, HandleType.Connection, connectionHandle);
			return supported == 1;
		}
		/// <summary>
		/// Reads only the first diagnostic record for the given connection handle and returns its
		/// SQLSTATE. The message text and native error are fetched but discarded.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:CatchGeneralExceptionTypes", Justification = "Ignoring exception is intentional")]
		internal static string Diagnostic(Handle connectionHandle, IOdbcDriverManager odbcDriverManager)
		{
			int recordNumber = 1;
			int capacity = 1024;
			StringBuilder sqlState = new StringBuilder(5);
			StringBuilder messageText = new StringBuilder(capacity);
			nint nativeError = IntPtr.Zero;
			nint textLength = IntPtr.Zero;
			odbcDriverManager.GetDiagnosticRecord(HandleType.Connection, connectionHandle, recordNumber, sqlState, ref nativeError, messageText, ref textLength);
			return sqlState.ToString();
		}
		internal Version DriverOdbcVersion()
		{
			// A driver that reports no version string gives 0.0.0.0. Otherwise Version parses the
			// text, so "03.80" becomes major 3, minor 80.
			string text = GetInfoString(InfoType.SQL_DRIVER_ODBC_VER).Value;
			if (text == null)
			{
				return new Version(0, 0, 0, 0);
			}
			return new Version(text);
		}
		internal Version DriverManagerOdbcVersion()
		{
			return new Version(GetInfoString(InfoType.SQL_ODBC_VER).Value);
		}
		internal Optional<CorrelationNameSupport> SupportsCorrelationName()
		{
			return GetInfoInt(InfoType.SQL_CORRELATION_NAME).Cast<CorrelationNameSupport>();
		}
		internal bool SupportsGetInfo()
		{
			return GetSupportsFunction(FunctionId.SqlGetInfo);
		}
		internal bool SupportsGetTypeInfo()
		{
			return GetSupportsFunction(FunctionId.SqlGetTypeInfo);
		}
		internal bool SupportsCatalogTables()
		{
			return GetSupportsFunction(FunctionId.SqlTables);
		}
		internal bool SupportsGetColumns()
		{
			return GetSupportsFunction(FunctionId.SqlColumns);
		}
		/// <summary>
		/// Connects with DriverCompletion.Prompt, which lets the driver show its dialog under
		/// parentHandle. Success and SuccessWithInfo map to Success, NoData (the user cancelled the
		/// dialog) maps to Canceled, and every other code maps to Error, without throwing.
		/// connectString receives the completed string from the 1024-character buffer.
		/// </summary>
		internal DriverDialogResult DriverConnectWithUI(string connectionString, out string connectString, nint parentHandle)
		{
			StringBuilder stringBuilder = new StringBuilder(1024);
			int stringLength2Ptr = 0;
			ReturnCode returnCode = DriverManager.DriverConnect(connectionHandle, parentHandle, connectionString, stringBuilder, ref stringLength2Ptr, DriverCompletion.Prompt);
			if (returnCode == ReturnCode.Error || returnCode == ReturnCode.SuccessWithInfo)
			{
				Diagnostic();
			}
			connectString = stringBuilder.ToString();
			switch (returnCode)
			{
			case ReturnCode.Success:
				return DriverDialogResult.Success;
			case ReturnCode.SuccessWithInfo:
				Diagnostic();
				return DriverDialogResult.Success;
			default:
				if (returnCode == ReturnCode.NoData)
				{
					return DriverDialogResult.Canceled;
				}
				return DriverDialogResult.Error;
			}
		}
		/// <summary>
		/// Connects without a prompt or parent window. The return code first goes through
		/// ExceptionHelper.ThrowIfError; after that, the result is true for Success or
		/// SuccessWithInfo and false for any other code that comes back.
		/// </summary>
		internal bool DriverConnect(string connectionString, out string connectString)
		{
			StringBuilder stringBuilder = new StringBuilder(1024);
			int stringLength2Ptr = 0;
			ReturnCode returnCode = ExceptionHelper.ThrowIfError(DriverManager.DriverConnect(connectionHandle, IntPtr.Zero, connectionString, stringBuilder, ref stringLength2Ptr, DriverCompletion.NoPrompt), DriverManager, HandleType.Connection, connectionHandle);
			if (returnCode == ReturnCode.Error)
			{
				Diagnostic();
			}
			connectString = stringBuilder.ToString();
			if (returnCode != ReturnCode.Success)
			{
				return returnCode == ReturnCode.SuccessWithInfo;
			}
			return true;
		}
		/// <summary>
		/// Allocates a statement handle under this connection and hands it, with the driver manager
		/// and this connection, to a new Statement. The allocation's return code goes through
		/// ThrowIfError.
		/// </summary>
		internal Statement NewStatement()
		{
			Handle handle = Handle.NullHandle;
			ExceptionHelper.ThrowIfError(DriverManager.SqlAllocHandle(HandleType.Statement, connectionHandle, ref handle), DriverManager, HandleType.Connection, connectionHandle);
			return new Statement(handle, DriverManager, this);
		}
		/// <summary>
		/// The driver writes its native translation of inStatement into outStringBuilder; the
		/// return code is checked before it is returned.
		/// </summary>
		internal ReturnCode NativeSql(string inStatement, StringBuilder outStringBuilder)
		{
			return ExceptionHelper.ThrowIfError(DriverManager.NativeSql(connectionHandle, inStatement, outStringBuilder), DriverManager, HandleType.Connection, connectionHandle);
		}
		/// <summary>
		/// Disposed is set first, so a second call or the finalizer returns at once. The handle is
		/// disconnected and then freed. Freeing is skipped when the disconnect reports
		/// InvalidHandle, and a warning with the SQLSTATE is logged only if the free returns Error.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Handle are checked by driver manager and throws OdbcException")]
		protected virtual void Dispose(bool disposing)
		{
			if (this.Disposed)
			{
				return;
			}
			this.Disposed = true;
			if (DriverManager.SqlDisconnect(connectionHandle) != ReturnCode.InvalidHandle && DriverManager.SqlFreeHandle(HandleType.Connection, connectionHandle) == ReturnCode.Error)
			{
				Logger.WarnFormat("Unable to free ODBC connection handle. {0}", Diagnostic());
			}
		}
		/// <summary>
		/// Reads a string info item into a buffer of bufferLength characters, 128 when called
		/// through the public overload. Only HYC00 yields Undefined here, while GetInfoInt also
		/// accepts HY096. Other SuccessWithInfo states and other errors throw.
		/// </summary>
		private Optional<string> GetInfoString(InfoType infotype, int bufferLength)
		{
			if (this.Disposed)
			{
				throw new ObjectDisposedException("Connection");
			}
			StringBuilder stringBuilder = new StringBuilder(bufferLength);
			IntPtr stringLengthPtr = IntPtr.Zero;
			nint nativeBufferLength = new IntPtr(bufferLength);
			ReturnCode infoString = this.DriverManager.SqlGetInfoString(this.connectionHandle, infotype, stringBuilder, nativeBufferLength, ref stringLengthPtr);
			switch (infoString)
			{
			case ReturnCode.Success:
				return stringBuilder.ToString();
			case ReturnCode.SuccessWithInfo:
			{
				SqlState sqlState = (SqlState)Diagnostic(this.connectionHandle, DriverManager);
				// 01004 means the value was truncated; stringLengthPtr holds the full length, so the call
				// retries with that size plus room for a terminator: 300 bytes retries with 302.
				if ((string)sqlState == "01004")
				{
					return this.GetInfoString(infotype, stringLengthPtr.ToInt32() + 2);
				}
				throw new OdbcException("Unexpected state when executing SQLGetInfo.", sqlState);
			}
			case ReturnCode.Error:
			{
				SqlState state = (SqlState)Diagnostic();
				if ((string)state == "HYC00")
				{
					return Optional<string>.Undefined;
				}
				throw new OdbcException("Unhandled SQL STATE from external system: " + (string)state);
			}
			default:
				throw new OdbcException("Unhandled return code in GetInfoString: " + infoString);
			}
		}
		/// <summary>
		/// Any return code other than Success gives null; otherwise only a value of 1 counts as
		/// true.
		/// </summary>
		private bool? GetAttributeBool(ConnectionAttribute attribute)
		{
			long value;
			ReturnCode connectAttributeInt = this.DriverManager.GetConnectAttributeInt(this.connectionHandle, attribute, out value);
			if (connectAttributeInt != ReturnCode.Success)
			{
				Diagnostic();
				return null;
			}
			return value == 1;
		}
		private string GetAttributeString(ConnectionAttribute attribute)
		{
			// The buffer is sized from the driver's maximum catalog name length but never below
			// 128: a reported 256 gives 256, while 0 or an undefined item gives 128.
			int maxCatalogNameLength = GetInfoInt(InfoType.SQL_MAX_CATALOG_NAME_LEN).ValueOrDefault(0);
			int capacity = Math.Max(maxCatalogNameLength, 128);
			StringBuilder value = new StringBuilder(capacity);
			ReturnCode connectAttributeString = this.DriverManager.GetConnectAttributeString(this.connectionHandle, attribute, value);
			if (connectAttributeString != ReturnCode.Success)
			{
				Diagnostic();
				return null;
			}
			return value.ToString();
		}
		/// <summary>
		/// Writes 1 or 0. A failed write is not reported to the caller.
		/// </summary>
		private void SetAttributeBool(ConnectionAttribute attribute, bool value)
		{
			ReturnCode returnCode = this.DriverManager.SetConnectAttributeInt(this.connectionHandle, attribute, value ? 1 : 0);
			if (returnCode != ReturnCode.Success)
			{
				Diagnostic();
			}
		}
		private string Diagnostic()
		{
			return Diagnostic(this.connectionHandle, this.DriverManager);
		}
	}
}
