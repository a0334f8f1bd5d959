using System;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Framework.Utilities
{
	/// <summary>
	/// Gives the user message for an exception the framework raised while a file was read.
	/// </summary>
	internal static class FrameworkExceptionHelper
	{
		/// <summary>
		/// Returns the message of a framework exception from reading <paramref name="fileName"/>:
		/// a library error gives its message and fault code, an unreadable or malformed file its
		/// message (fault code 0). Any other exception gives null and fault code -1, so the caller
		/// picks its own message.
		/// </summary>
		internal static string GetMessage(Exception exception, string fileName, out int faultCode)
		{
			switch (exception)
			{
				case LibraryException libraryException:
					faultCode = (int)libraryException.FaultCode;
					return libraryException.Message;
				case FileReadException _:
				case DxpFileFormatException _:
					faultCode = 0;
					return exception.Message;
				default:
					faultCode = -1;
					return null;
			}
		}

		/// <summary>
		/// Returns the message shown when the item <paramref name="title"/> was saved in the format
		/// <paramref name="formatVersion"/>, which this client cannot read.
		/// </summary>
		internal static string LoadFileIncompatibleVersion(string title, string formatVersion)
		{
			return string.Format(System.Globalization.CultureInfo.CurrentCulture, "'{0}' could not be loaded because it was saved in a newer format ({1}) than this client can read.", title, formatVersion);
		}

		/// <summary>
		/// Returns the message shown when the library item <paramref name="title"/> could not be loaded.
		/// </summary>
		internal static string LibraryFailedLoad(string title)
		{
			return string.Format(System.Globalization.CultureInfo.CurrentCulture, "The library item '{0}' could not be loaded.", title);
		}

		/// <summary>
		/// Returns the message shown when the file <paramref name="fileName"/> could not be loaded for a reason not known.
		/// </summary>
		internal static string LoadFileUnknownError(string fileName)
		{
			return string.Format(System.Globalization.CultureInfo.CurrentCulture, "The file '{0}' could not be loaded because of an unknown error.", fileName);
		}

		/// <summary>
		/// Gets the message shown when a file could not be loaded because the user may not read it.
		/// </summary>
		internal static string LoadFileNoPermissions
		{
			get { return "The file could not be loaded because you do not have permission to read it."; }
		}
	}
}
