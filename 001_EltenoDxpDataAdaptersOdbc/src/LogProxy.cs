/*
 * Wraps an ODBC driver manager, delegates each overridden call to it, and logs handle allocation,
 * environment allocation, disconnect and handle release with their arguments and return code. Only
 * SqlFreeHandle checks its result. For that call, an error return code or either of the two caught
 * exception types is logged, and the return code is handed back instead of an exception. The other
 * calls return the base result unchanged.
 */
using System;
using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.Odbc 
{
	internal class LogProxy : OdbcDriverManagerProxy
	{
		/// <summary>
		/// The logger is named after IOdbcDriverManager rather than this class, so log
		/// configuration for that name controls these entries.
		/// </summary>
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(IOdbcDriverManager));

		public LogProxy(IOdbcDriverManager root) : base (root)
		{
		}
		public override ReturnCode SqlFreeHandle(HandleType handleType, Handle handle)
		{
			// Starts at 0, so if the base call itself throws, the logged code is 0.
			ReturnCode returnCode = 0;
			try
			{
				returnCode = base.SqlFreeHandle(handleType, handle);
				// Turns an error return code into an exception here so that the handlers below log
				// its message.
				ExceptionHelper.ThrowIfError(returnCode, this, handleType, handle);
			}
			catch (OdbcException ex)
			{
				Logger.TraceFormat(
					"SqlFreeHandle(handleType: {0}, handle: {1}) -> {2} ({3})",
					handleType,
					handle,
					returnCode,
					ex.Message);
				// Release failures are logged and not rethrown; the caller receives the code
				// instead of an exception.
				return returnCode;
			}
			catch (ArgumentOutOfRangeException ex)
			{
				Logger.TraceFormat(
					"SqlFreeHandle(handleType: {0}, handle: {1}) -> {2} ({3})",
					handleType,
					handle,
					returnCode,
					ex.Message);
				return returnCode;
			}

			Logger.TraceFormat(
				"SqlFreeHandle(handleType: {0}, handle: {1}) -> {2}",
				handleType,
				handle,
				returnCode);
			return returnCode;
		}

		public override ReturnCode SqlAllocHandle(HandleType handleType, Handle inputHandle, ref Handle outputHandle)
		{
			// Logs after the call so that outputHandle shows the handle the driver manager wrote.
			var returnCode = base.SqlAllocHandle(handleType, inputHandle, ref outputHandle);
			Logger.TraceFormat(
				"SqlAllocHandle(handleType: {0}, inputHandle: {1}, outputHandle: {2}) -> {3}",
				handleType,
				inputHandle,
				outputHandle,
				returnCode);
			return returnCode;
		}

		public override ReturnCode SqlAllocEnv(ref Handle envHandle)
		{
			var returnCode = base.SqlAllocEnv(ref envHandle);
			Logger.TraceFormat(
				"SqlAllocEnv(envHandle: {0}) -> {1}",
				envHandle,
				returnCode);
			return returnCode;
		}

		public override ReturnCode SqlDisconnect(Handle connectionHandle)
		{
			var returnCode = base.SqlDisconnect(connectionHandle);
			Logger.TraceFormat(
				"SqlDisconnect(connectionHandle: {0}) -> {1}",
				connectionHandle,
				returnCode);
			return returnCode;
		}
	}
}
