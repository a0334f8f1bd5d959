using System;
using System.Linq;
using log4net;
using Microsoft.Win32;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Reads and writes registry values, treating a missing key or value, or a failed access, as
	/// "not there" instead of an error.
	/// </summary>
	internal static class RegistrySettings
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(RegistrySettings));

		/// <summary>
		/// Returns whether the value <paramref name="valueName"/> exists under
		/// <paramref name="path"/> + <paramref name="subKeyName"/> of <paramref name="root"/>;
		/// when <paramref name="acceptedValues"/> is not empty, the value must also be one of them.
		/// </summary>
		internal static bool HasRegistryValue(string valueName, RegistryKey root, string path, string subKeyName, int[] acceptedValues, bool logFailures)
		{
			try
			{
				using (var key = root.OpenSubKey(path + subKeyName, false))
				{
					var value = key?.GetValue(valueName);
					if (value == null)
					{
						return false;
					}
					return acceptedValues.Length == 0 || (value is int intValue && acceptedValues.Contains(intValue));
				}
			}
			catch (Exception e)
			{
				if (logFailures)
				{
					Log.Debug("Could not read registry value " + path + subKeyName + "\\" + valueName + ".", e);
				}
				return false;
			}
		}

		/// <summary>
		/// Sets the DWORD <paramref name="valueName"/> under <paramref name="path"/> +
		/// <paramref name="subKeyName"/> of each of <paramref name="roots"/> to
		/// <paramref name="value"/>; returns whether all writes succeeded.
		/// </summary>
		internal static bool TryModifyRegistry(RegistryKey[] roots, string valueName, string path, string subKeyName, int value)
		{
			bool allWritten = true;
			foreach (var root in roots)
			{
				try
				{
					using (var key = root.CreateSubKey(path + subKeyName))
					{
						key.SetValue(valueName, value, RegistryValueKind.DWord);
					}
				}
				catch (Exception e)
				{
					Log.Debug("Could not write registry value " + path + subKeyName + "\\" + valueName + ".", e);
					allWritten = false;
				}
			}
			return allWritten;
		}

		/// <summary>
		/// Reads <paramref name="valueName"/> under <paramref name="path"/> of
		/// <paramref name="hive"/> (the 64-bit view when <paramref name="use64BitView"/> is set);
		/// returns false and <paramref name="defaultValue"/> when it is missing or not a
		/// <typeparamref name="T"/>.
		/// </summary>
		internal static bool TryGetRegistryValue<T>(RegistryHive hive, string path, string valueName, T defaultValue, out T value, bool use64BitView)
		{
			value = defaultValue;
			try
			{
				using (var root = RegistryKey.OpenBaseKey(hive, use64BitView ? RegistryView.Registry64 : RegistryView.Default))
				using (var key = root.OpenSubKey(path, false))
				{
					var raw = key?.GetValue(valueName);
					if (raw is T typed)
					{
						value = typed;
						return true;
					}
					return false;
				}
			}
			catch (Exception e)
			{
				Log.Debug("Could not read registry value " + path + "\\" + valueName + ".", e);
				return false;
			}
		}
	}
}
