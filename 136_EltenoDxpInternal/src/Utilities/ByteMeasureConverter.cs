using System.Globalization;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Turns a number of bytes into a short text for a reader, such as "512 bytes", "1.5 KB" or
	/// "2.3 GB", counting 1024 bytes to a kilobyte.
	/// </summary>
	internal static class ByteMeasureConverter
	{
		private static readonly string[] Units = { "KB", "MB", "GB", "TB", "PB" };

		/// <summary>
		/// Formats a size in bytes with the largest unit that keeps the value at 1 or more, one
		/// decimal in the current culture; sizes below 1024 are given in whole bytes.
		/// </summary>
		/// <param name="bytes">The size in bytes.</param>
		/// <returns>The size with its unit.</returns>
		internal static string Convert(double bytes)
		{
			if (bytes < 1024 && bytes > -1024)
			{
				return string.Format(CultureInfo.CurrentCulture, "{0:0} bytes", bytes);
			}

			var value = bytes / 1024;
			var unit = 0;
			while ((value >= 1024 || value <= -1024) && unit < Units.Length - 1)
			{
				value /= 1024;
				unit++;
			}

			return string.Format(CultureInfo.CurrentCulture, "{0:0.#} {1}", value, Units[unit]);
		}
	}
}
