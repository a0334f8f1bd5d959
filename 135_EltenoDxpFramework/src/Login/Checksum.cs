using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Login
{
	/// <summary>
	/// Guards the time of the last login of a portable installation against being changed by hand:
	/// the time is valid only while the checksum stored beside the saved logins matches it.
	/// </summary>
	internal static class Checksum
	{
		/// <summary>
		/// The file, in the settings folder, that holds the checksum of the last login time.
		/// </summary>
		private const string ChecksumFileName = "LastLogin.checksum";

		/// <summary>
		/// True when the stored checksum matches <paramref name="lastLogin"/>. A missing, unreadable or
		/// different checksum gives false, so the offline time limit then counts as reached.
		/// </summary>
		public static bool ChecksumIsOk(DateTime lastLogin)
		{
			string path = Path.Combine(ProductConstants.GetLocalApplicationSettingsDirectory(), ChecksumFileName);
			try
			{
				if (!File.Exists(path))
				{
					return false;
				}
				string stored = File.ReadAllText(path).Trim();
				return string.Equals(stored, Compute(lastLogin), StringComparison.Ordinal);
			}
			catch (IOException)
			{
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
		}

		/// <summary>
		/// The checksum of a login time: the SHA-256 of its UTC ticks and the machine name.
		/// </summary>
		private static string Compute(DateTime lastLogin)
		{
			string text = lastLogin.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture) + "|" + Environment.MachineName;
			using (var sha = SHA256.Create())
			{
				return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
			}
		}
	}
}
