using Elteno.Dxp.Internal;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Framework.Utilities
{
	/// <summary>
	/// Error-handling and -feedback methods.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class ErrorUtilities
	{
		/// <summary>
		/// Gets the combined message and stack trace of an exception.
		/// Suitable to produce error output upon saving/loading action failure.
		/// </summary>
		/// <param name="ex">Exception to parse.</param>
		/// <param name="resourceMessage">Primary error message.</param>
		/// <param name="pathName">Analysis where the error occured.</param>
		/// <returns>Formatted string of error messages and stack traces.</returns>
		public static String StackTraceMessage(Exception ex, String resourceMessage, String pathName)
		{
			String stackTraceMessage = ex.Message;
			Exception innerException = ex.InnerException;
			String stackTraceString = ex.StackTrace;

			// Messages and stacks are gathered separately: all messages come first, then the outer
			// stack followed by each inner stack in nesting order.
			while (innerException != null)
			{
				stackTraceMessage += Environment.NewLine + Environment.NewLine + "Inner exception:" + Environment.NewLine + innerException.Message;
				stackTraceString += Environment.NewLine + "Inner stack:" + Environment.NewLine + innerException.StackTrace;
				innerException = innerException.InnerException;
			}
			stackTraceMessage += Environment.NewLine + Environment.NewLine + "Stack trace:" + Environment.NewLine + stackTraceString;

			// resourceMessage is a format string whose {0} receives pathName. Braces that do not
			// form a valid placeholder throw FormatException.
			return String.Format(CultureInfo.InvariantCulture, resourceMessage, pathName) + Environment.NewLine + Environment.NewLine + stackTraceMessage;
		}

		/// <summary>
		/// Some controls seem to have problems creating the window handle when created in a separate thread. Because this
		/// is done in the constructor we can't set up the control until creation has completed, so this method accepts
		/// a delegate to allow the control to be set up in a second attempt if required.
		/// </summary>
		/// <param name="action">The action to invoke.</param>
		public static void SwallowErrorCreatingWindowHandle(Action action)
		{
			try
			{
				action.Invoke();
			}
			catch (Win32Exception x)
			{
				// Only native errors 6 and 0 are swallowed, and the action is not retried here, so
				// the caller has to set the control up again itself. Every other code is rethrown.
				if (x.NativeErrorCode != 6 /*ERROR_INVALIDHANDLE*/ && x.NativeErrorCode != 0 /*ERROR_SUCCESS*/)
				{
					throw;
				}
			}
		}
	}
}
