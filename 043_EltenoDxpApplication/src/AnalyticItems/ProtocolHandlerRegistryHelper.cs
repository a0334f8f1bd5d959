/*
 * Registers the running program as the handler for two URL protocols under HKCU\Software\Classes
 * and checks that registration. Each protocol key gets a description, an empty "URL Protocol"
 * value, a DefaultIcon and a shell\open\command whose default value is the quoted program path
 * followed by the /uri argument. The program path is the one passed to Init, or the current
 * process's main module when Init was never called, so Init must run first for checks and writes
 * to use a specific executable. The public checks require both protocols to pass, and the public
 * setters act on both.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Text;

using log4net;

using Microsoft.Win32;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.AnalyticItems
{
	internal static class ProtocolHandlerRegistryHelper
	{
		/// <summary>
		/// The shell substitutes the invoked URI for %1; this exact suffix is also what the
		/// well-formedness check strips off.
		/// </summary>
		private const string CommandUriArgument = " \"/uri:%1\"";
		private const string MelbeNoProtocol = "melbeno";
		private const string EltenoProtocol = "elteno";
		private static string pathToDxpExeWithConfig;

		private static readonly ILog log = LogManager.GetLogger(typeof(ProtocolHandlerRegistryHelper));

		public static bool IsDefault
		{
			get { return IsDefaultFor(MelbeNoProtocol) && IsDefaultFor(EltenoProtocol); }
		}

		/// <summary>
		/// Only the quoted program path prefix is compared, ignoring case: a command of
		/// "C:\App\x.exe" followed by anything matches when GetProgramPath returns C:\App\x.exe.
		/// </summary>
		internal static bool IsDefaultFor(string protocol)
		{
			string commandString;
			if (!TryGetCurrentDefaultCommand(protocol, out commandString))
				return false;
			string expectedCommandExcludingUri = "\"" + GetProgramPath() + "\"";
			return commandString.StartsWith(expectedCommandExcludingUri, StringComparison.OrdinalIgnoreCase);
		}

		public static bool HasDefault
		{
			get { return HasDefaultFor(MelbeNoProtocol) && HasDefaultFor(EltenoProtocol); }
		}

		/// <summary>
		/// Checks only that the protocol key exists; the listed exceptions are logged and reported
		/// as false, while any other exception propagates.
		/// </summary>
		private static bool HasDefaultFor(string protocol)
		{
			try
			{
				RegistryKey melbeNo = GetMelbeNo(protocol, false);
				return melbeNo != null;
			}
			catch (ArgumentNullException ex)
			{
				log.Error(@"Unable to get the registry key HKCU\\Software\\Classes\\" + protocol, ex);
			}
			catch (NullReferenceException ex)
			{
				// HKCU\Software\Classes itself is missing (as in a fresh Mono registry).
				log.Error(@"Unable to get the registry key HKCU\\Software\\Classes\\" + protocol, ex);
			}
			catch (SecurityException ex)
			{
				log.Error(@"Unable to get the registry key HKCU\\Software\\Classes\\" + protocol, ex);
			}
			catch (ArgumentException ex)
			{
				log.Error(@"Unable to get the registry key HKCU\\Software\\Classes\\" + protocol, ex);
			}
			catch (ObjectDisposedException ex)
			{
				log.Error(@"Unable to get the registry key HKCU\\Software\\Classes\\" + protocol, ex);
			}
			catch (UnauthorizedAccessException ex)
			{
				log.Error(@"Unable to get the registry key HKCU\\Software\\Classes\\" + protocol, ex);
			}
			catch (IOException ex)
			{
				log.Error(@"Unable to get the registry key HKCU\\Software\\Classes\\" + protocol, ex);
			}
			return false;
		}

		public static void Init(string pathToDxpExeWithConfig)
		{
			ProtocolHandlerRegistryHelper.pathToDxpExeWithConfig = pathToDxpExeWithConfig;
		}

		/// <summary>
		/// Walks shell\open\command; a missing key at any step, or a default value that is not a
		/// string, yields false with commandString left empty.
		/// </summary>
		public static bool TryGetCurrentDefaultCommand(string protocol, out string commandString)
		{
			commandString = string.Empty;
			if (!HasDefaultFor(protocol))
				return false;
			RegistryKey melbeNo = GetMelbeNo(protocol, false);
			RegistryKey parent1 = melbeNo.OpenSubKey("shell");
			if (parent1 == null)
				return false;
			RegistryKey parent2 = parent1.OpenSubKey("open");
			if (parent2 == null)
				return false;
			RegistryKey registryKey = parent2.OpenSubKey("command");
			if (registryKey == null)
				return false;
			object value = registryKey.GetValue(string.Empty);
			if (!(value is string))
				return false;
			commandString = (string)value;
			return true;
		}

		public static void SetDefault()
		{
			SetDefaultFor(MelbeNoProtocol);
			SetDefaultFor(EltenoProtocol);
		}

		public static void SetIfNonExisting()
		{
			SetIfNonExistingFor(MelbeNoProtocol);
			SetIfNonExistingFor(EltenoProtocol);
		}

		/// <summary>
		/// Rewrites only when the command is missing, lacks the expected suffix, or names a file
		/// that no longer exists; a valid command for another existing executable is left
		/// unchanged.
		/// </summary>
		private static void SetIfNonExistingFor(string registryKey)
		{
			if (HasWellFormedAndExistingDefaultCommand(registryKey))
				return;
			SetDefaultFor(registryKey);
		}

		private static bool HasWellFormedAndExistingDefaultCommand(string registryKey)
		{
			string commandString;
			if (!TryGetCurrentDefaultCommand(registryKey, out commandString))
				return false;
			if (!commandString.EndsWith(CommandUriArgument, StringComparison.OrdinalIgnoreCase))
				return false;
			// Example: "C:\x.exe" followed by the suffix loses the suffix, then the surrounding
			// quotes are trimmed, leaving C:\x.exe for the existence check.
			string filePath = commandString.Substring(0, commandString.Length - CommandUriArgument.Length).Trim('"');
			return File.Exists(filePath);
		}

		/// <summary>
		/// A missing protocol key is created from scratch; an existing one is repaired in place, so
		/// values other than the icon and command defaults are kept. The listed exceptions are
		/// logged and swallowed, so callers get no failure signal.
		/// </summary>
		private static void SetDefaultFor(string protocol)
		{
			try
			{
				if (!HasDefaultFor(protocol))
				{
					RegistryKey currentUser = GetClasses(true).CreateSubKey(protocol, RegistryKeyPermissionCheck.ReadWriteSubTree);
					// The description plus an empty "URL Protocol" value is what marks the key as
					// a URL protocol handler to Windows.
					currentUser.SetValue(string.Empty, "URL: Elteno protocol");
					currentUser.SetValue("URL Protocol", string.Empty);
					// The ",0" suffix selects the first icon resource in the executable.
					currentUser.CreateSubKey("DefaultIcon").SetValue(string.Empty, "\"" + GetProgramPath() + "\",0");
					RegistryKey command = currentUser.CreateSubKey("shell").CreateSubKey("open").CreateSubKey("command", RegistryKeyPermissionCheck.ReadWriteSubTree);
					SetCommand(command);
				}
				else
				{
					RegistryKey melbeNo = GetMelbeNo(protocol, true);
					RegistryKey registryKey1 = melbeNo.OpenSubKey("DefaultIcon", true);
					if (registryKey1 == null)
						registryKey1 = melbeNo.CreateSubKey("DefaultIcon");
					registryKey1.SetValue(string.Empty, "\"" + GetProgramPath() + "\",0");
					RegistryKey registryKey2 = melbeNo.OpenSubKey("shell", true);
					if (registryKey2 == null)
						registryKey2 = melbeNo.CreateSubKey("shell");
					RegistryKey registryKey3 = registryKey2.OpenSubKey("open", true);
					if (registryKey3 == null)
						registryKey3 = registryKey2.CreateSubKey("open");
					RegistryKey registryKey4 = registryKey3.OpenSubKey("command", true);
					if (registryKey4 == null)
						registryKey4 = registryKey3.CreateSubKey("command");
					SetCommand(registryKey4);
				}
				if (log.IsInfoEnabled)
					log.InfoFormat("Set default protocol handler for '{0}' to : '{1}'", protocol, GetProgramPath());
			}
			catch (ArgumentNullException ex)
			{
				log.Error("Unable to set the default protocol handler.", ex);
			}
			catch (NullReferenceException ex)
			{
				log.Error("Unable to set the default protocol handler.", ex);
			}
			catch (SecurityException ex)
			{
				log.Error("Unable to set the default protocol handler.", ex);
			}
			catch (ArgumentException ex)
			{
				log.Error("Unable to set the default protocol handler.", ex);
			}
			catch (ObjectDisposedException ex)
			{
				log.Error("Unable to set the default protocol handler.", ex);
			}
			catch (UnauthorizedAccessException ex)
			{
				log.Error("Unable to set the default protocol handler.", ex);
			}
			catch (IOException ex)
			{
				log.Error("Unable to set the default protocol handler.", ex);
			}
		}

		/// <summary>
		/// Software is opened read-only and Classes with the requested access; if either key is
		/// missing, OpenSubKey returns null and the chained call throws NullReferenceException,
		/// which callers catch.
		/// </summary>
		private static RegistryKey GetClasses(bool writable)
		{
			return Registry.CurrentUser.OpenSubKey("Software").OpenSubKey("Classes", writable);
		}

		/// <summary>
		/// Classes is opened read-only; the writable flag applies only to the protocol key itself.
		/// </summary>
		private static RegistryKey GetMelbeNo(string protocol, bool writable)
		{
			return GetClasses(false).OpenSubKey(protocol, writable);
		}

		/// <summary>
		/// The path is not cached, so without Init the current process is queried on every call.
		/// </summary>
		private static string GetProgramPath()
		{
			string str = pathToDxpExeWithConfig;
			if (str == null)
			{
				using (Process currentProcess = Process.GetCurrentProcess())
					str = currentProcess.MainModule.FileName;
			}
			// Rewrites a path ending in the first file name so that it ends in the second.
			if (str.EndsWith("Elteno.Dxp.vshost.exe", StringComparison.OrdinalIgnoreCase))
				str = str.ReplaceOrdinal("Elteno.Dxp.vshost.exe", "Elteno.Dxp.exe");
			return str;
		}

		/// <summary>
		/// Produces the quoted program path followed by the argument constant, for example
		/// "C:\x.exe" "/uri:%1".
		/// </summary>
		private static void SetCommand(RegistryKey command)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append('"');
			stringBuilder.Append(GetProgramPath());
			stringBuilder.Append('"');
			stringBuilder.Append(CommandUriArgument);
			command.SetValue(string.Empty, stringBuilder.ToString());
		}
	}
}
