/*
 * Reports whether System.Drawing can be used on the current platform. The answer is computed once
 * and cached: Windows always passes, and other systems are checked by creating a small bitmap.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Elteno.Dxp.Drawing
{
	internal static class LibGdiPlusUtility
	{
		/// <summary>
		/// ExecutionAndPublication runs the probe only once, even on concurrent first access; a
		/// null message means supported.
		/// </summary>
		static readonly Lazy<string> systemDrawingErrorMessage = new Lazy<string>(GetErrorMessage, LazyThreadSafetyMode.ExecutionAndPublication);

		public static bool IsSystemDrawingSupported =>
			string.IsNullOrEmpty(systemDrawingErrorMessage.Value);

		public static string ErrorMessage =>
			systemDrawingErrorMessage.Value;

		static string GetErrorMessage()
		{
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				return null;
			}

			if (HasLibGdiPlusInstalled())
			{
				return null;
			}

			return $"LibGdiPlus not supported on {RuntimeInformation.OSDescription}";
		}

		static bool HasLibGdiPlusInstalled()
		{
			try
			{
				using (_ = new System.Drawing.Bitmap(10, 10))
				{
					return true;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
