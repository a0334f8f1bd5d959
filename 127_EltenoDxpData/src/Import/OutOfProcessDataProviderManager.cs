/*
 * Exposes the schema-discovery members of IDataProviderManager by forwarding every call through
 * one callback instead of doing the work itself. Each member builds an object array whose first
 * element is its own name, followed by its arguments. It casts whatever the callback returns to
 * the member's return type. No state is kept apart from the callback, so every property read and
 * method call makes a fresh invocation.
 */
using System;
using System.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Import
{
	using DataTable = System.Data.DataTable;

	/// <summary>
	/// The OleDbSchemaProvider/GdaSchemaProvider that we use from the GUI-thread discovers schema information
	/// with the help of the DatabaseToImportController.exe process. That process can end up doing unmanaged interop 
	/// (via System.Data.OleDb or Elteno.Data.Cxx).
	/// If we were to perform that interop (most notably with OLE DB, but https://docs.microsoft.com/en-us/dotnet/standard/data/sqlite/threading-and-thread-safety 
	/// implies that the SQLite provider also needs this) on our threadpool threads, there is 
	/// a risk that those threads get abruptly killed as the threadpool come under pressure, without a chance of closing 
	/// connections. This class represents, on the GUI-thread, the methods which need unmanaged interop, but does 
	/// those in the controller process, which has time to let go of connections if itRE-requested to terminate.
	/// </summary>
	[DoNotUseOutsideAssembly]
	class OutOfProcessDataProviderManager: IDataProviderManager
	{
		/// <summary>
		/// A Func&lt;object, object&gt; converts to this type through delegate contravariance, so
		/// the callback receives the whole argument array as its single object parameter.
		/// </summary>
		private readonly Func<object[], object> invocationCallback;

		public OutOfProcessDataProviderManager(Func<object, object> callback)
		{
			invocationCallback = callback;
		}

		/// <summary>
		/// If the callback returns null, unboxing to bool throws NullReferenceException. A value of
		/// another type throws InvalidCastException.
		/// </summary>
		public bool IsOleDbProvider => (bool)Invoke("IsOleDbProvider");

		public string SchemaSeparator => (string)Invoke("SchemaSeparator");

		public DataTable GetSchemas()
		{
			return (DataTable)Invoke("GetSchemas");
		}

		public DataTable GetTables()
		{
			return (DataTable)Invoke("GetTables");
		}

		public DataTable GetLinkedTables()
		{
			return (DataTable)Invoke("GetLinkedTables");
		}

		public DataTable GetViews()
		{
			return (DataTable)Invoke("GetViews");
		}

		public DataTable GetColumns(string tableCatalog, string tableSchema, string tableOrViewName)
		{
			// The array received is ["GetColumns", tableCatalog, tableSchema, tableOrViewName], in
			// this order.
			return (DataTable)Invoke("GetColumns", tableCatalog, tableSchema, tableOrViewName);
		}

		public string[] GetPrimaryKeys(string tableName)
		{
			return (string[])Invoke("GetPrimaryKeys", tableName);
		}

		public string QuoteIdentifier(string identifier)
		{
			return (string)Invoke("QuoteIdentifier", identifier);
		}

		public bool IsSupportedType(object dataType)
		{
			return (bool)Invoke("IsSupportedType", dataType);
		}

		/// <summary>
		/// With params, each call site passes its member name and arguments as one array, which is
		/// handed unchanged to the callback.
		/// </summary>
		private object Invoke(params object[] args)
		{
			return invocationCallback(args);
		}
	}
}
