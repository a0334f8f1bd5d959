/*
 * Wraps the WinForms Clipboard calls so that an ExternalException, raised when the system
 * clipboard cannot be opened, is logged at error level and swallowed instead of thrown. Query
 * methods then return false. The Try methods report failure through their return value and, for
 * the getters, a null out value. TrySetText builds a text DataObject and goes through
 * TrySetDataObject, but clears the clipboard instead when the text is null or empty.
 */
using Elteno.Dxp.Internal.Utilities;
using log4net;
using System;
using System.Windows.Forms;
using System.Drawing;


namespace Elteno.Dxp.Forms.Framework.Utilities
{
	internal static class ClipboardHelper
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(ClipboardHelper));

		public static void Clear()
		{
			try
			{
				Clipboard.Clear();
			}
			catch (System.Runtime.InteropServices.ExternalException ex)
			{
				if (Logger.IsErrorEnabled)
				{
					Logger.Error("Failed to clear clipboard data", ex);
				}
			}
		}

		public static Boolean ContainsData(string format)
		{
			try
			{
				return Clipboard.ContainsData(format);
			}
			catch (System.Runtime.InteropServices.ExternalException ex)
			{
				if (Logger.IsErrorEnabled)
				{
					Logger.Error("Failed to determine whether the following data format is in the clipboard: " + format, ex);
				}
			}
			return false;
		}

		public static Boolean ContainsImage()
		{
			try
			{
				return Clipboard.ContainsImage();
			}
			catch (System.Runtime.InteropServices.ExternalException ex)
			{
				if (Logger.IsErrorEnabled)
				{
					Logger.Error("Failed to determine wheter there is image data on the clipboard.", ex);
				}
			}
			return false;
		}

		public static Boolean ContainsText()
		{
			try
			{
				return Clipboard.ContainsText();
			}
			catch (System.Runtime.InteropServices.ExternalException ex)
			{
				if (Logger.IsErrorEnabled)
				{
					Logger.Error("Failed to determine wheter there is text data on the clipboard.", ex);
				}
			}
			return false;

		}

		/// <summary>
		/// Returns true whenever the call does not throw, even if the clipboard gave back no
		/// object. Check clipboardObject for null as well.
		/// </summary>
		public static Boolean TryGetDataObject(out IDataObject clipboardObject)
		{
			clipboardObject = null;
			try
			{
				clipboardObject = Clipboard.GetDataObject();
				return true;
			}
			catch (System.Runtime.InteropServices.ExternalException ex)
			{
				if (Logger.IsErrorEnabled)
				{
					Logger.Error("Failed to get clipboard data", ex);
				}
			}
			return false;
		}

		/// <summary>
		/// Returns false both when the call fails and when the clipboard holds no image.
		/// </summary>
		public static Boolean TryGetImage(out Image image)
		{
			try
			{
				image = Clipboard.GetImage();
			}
			catch (System.Runtime.InteropServices.ExternalException ex)
			{
				if (Logger.IsErrorEnabled)
				{
					Logger.Error("Failed to get image data from the clipboard.", ex);
				}
				image = null;
			}
			return image != null;
		}

		public static Boolean TrySetDataObject(object data, Boolean copy = true, Boolean retryOnError = false)
		{
			try
			{
				// A clipboard held by another program is asked again a few times when retryOnError is set.
				if (retryOnError)
				{
					// Clipboard.SetDataObject with these arguments makes up to 10 attempts, 100
					// milliseconds apart, before throwing.
					Clipboard.SetDataObject(data, copy, 10, 100);
				}
				else
				{
					Clipboard.SetDataObject(data, copy);
				}
				return true;
			}
			catch (System.Runtime.InteropServices.ExternalException ex)
			{
				if (Logger.IsErrorEnabled)
				{
					Logger.Error("Failed to set clipboard data", ex);
				}
			}
			return false;
		}

		public static Boolean TrySetText(string data, Boolean copy = true, Boolean retryOnError = false)
		{
			// Null or empty text clears the clipboard and returns true, even if clearing failed
			// and was only logged.
			if (String.IsNullOrEmpty(data))
			{
				Clear();
				return true;
			}
			DataObject dataObj = new DataObject();
			dataObj.SetText(data);
			return TrySetDataObject(dataObj, copy, retryOnError);
		}
	}
}
