using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using log4net;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Data.Import
{
	/// <summary>
	/// Utilities for working with the clipboard.
	/// </summary>
	[DoNotUseOutsideAssembly]
	static class ClipboardImportManager
	{
		private static ILog log = LogManager.GetLogger(typeof(ClipboardImportManager));

		/// <summary>
		/// Returns an object from the clipboard contents if it can be understood.
		/// Returns null otherwise.
		/// </summary>
		public static object GetClipboardObject(bool allowShowUI, DocumentTypes documentTypes, IServiceProvider serviceProvider)
		{
			var persistenceManager = serviceProvider.GetService<UserLevelPersistenceManager>();
			if (!ClipboardHelper.TryGetDataObject(out IDataObject dataObject))
			{
				// The clipboard was in an invalid state
				return null;
			}

			// A file list takes priority over any other clipboard format; only the first file is
			// tried, and null is returned if it cannot be opened as one of the requested types.
			if (dataObject.GetDataPresent(DataFormats.FileDrop))
			{
				// Take only the first file
				string[] dataObjs = (string[])dataObject.GetData(DataFormats.FileDrop);
				IDocumentFile documentFile = null;
				try
				{
					if (persistenceManager.CanOpen(dataObjs[0], documentTypes))
					{
						documentFile = persistenceManager.Open(dataObjs[0]);
					}
				}
				catch (FileLoadException e)
				{
					// The message is attached before rethrowing so the caller can show which file
					// failed.
					ExceptionHelper.SetUserMessage(e, Localization.Format(Resources.FileOpenFailed, dataObjs[0]), true);
					throw;
				}

				return documentFile;
			}

			//Try data import from clipboard
			if (documentTypes.HasFlag(DocumentTypes.Data))
			{
				// The application's own text format is tried first, then spreadsheet formats, then
				// plain text.
				if (dataObject.GetDataPresent("Elteno.DataFormat.Text") && TextClipboardSourceFactory.CanGetDataFromClipboard("Elteno.DataFormat.Text"))
				{
					// Text import only work with tabular data.
					return TextClipboardSourceFactory.GetDataFromClipboard("Elteno.DataFormat.Text", serviceProvider);
				}

				if (dataObject.GetDataPresent("XML Spreadsheet") || dataObject.GetDataPresent("Biff8"))
				{
					if (TextClipboardSourceFactory.CanGetDataFromClipboard("XML Spreadsheet"))
					{
						return TextClipboardSourceFactory.GetDataFromClipboard("XML Spreadsheet", serviceProvider);
					}
					if (TextClipboardSourceFactory.CanGetDataFromClipboard("Biff8"))
					{
						return TextClipboardSourceFactory.GetDataFromClipboard("Biff8", serviceProvider);
					}
				}

				// Unicode text is preferred over CSV and ANSI text whichever of these formats
				// triggered the check.
				if (dataObject.GetDataPresent(DataFormats.CommaSeparatedValue) || dataObject.GetDataPresent(DataFormats.UnicodeText) || dataObject.GetDataPresent(DataFormats.Text))
				{
					// Fallback on unicode text, then ANSI text
					if (TextClipboardSourceFactory.CanGetDataFromClipboard(DataFormats.UnicodeText))
					{
						return TextClipboardSourceFactory.GetDataFromClipboard(DataFormats.UnicodeText, serviceProvider);
					}
					if (TextClipboardSourceFactory.CanGetDataFromClipboard(DataFormats.CommaSeparatedValue))
					{
						return TextClipboardSourceFactory.GetDataFromClipboard(DataFormats.CommaSeparatedValue, serviceProvider);
					}
					if (TextClipboardSourceFactory.CanGetDataFromClipboard(DataFormats.Text))
					{
						return TextClipboardSourceFactory.GetDataFromClipboard(DataFormats.Text, serviceProvider);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns whether the clipboard contains data which the application can make use of.
		/// </summary>
		public static bool ValidDataExists()
		{
			try
			{
				// This check is broader than what GetClipboardObject accepts, so a true result can
				// still yield null there.
				return NativeClipboard.ContainsFileDropList() || NativeClipboard.ContainsText() || NativeClipboard.ContainsData(DataFormats.CommaSeparatedValue)
					   || NativeClipboard.ContainsData("Elteno.DataFormat.Text") || NativeClipboard.ContainsData("Biff8") || NativeClipboard.ContainsData("XML Spreadsheet");
			}
			catch (ExternalException ex)
			{
				// Clipboard access can fail while another process holds it; this is treated as no
				// usable data.
				if (log.IsInfoEnabled)
				{
					log.Info("Failed to access clipboard.", ex);
				}

				// Failed access to clipboard
				return false;
			}
		}
	}
}
