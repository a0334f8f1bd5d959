using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using Microsoft.Win32;

namespace Elteno.Dxp.Data.Adapters.Internals.Common
{
    /// <summary>
    /// Finds which of the ODBC drivers an adapter is configured for is installed on this machine.
    /// </summary>
    static class Configurations
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Configurations));

        /// <summary>
        /// Gives the first configured driver name that an installed ODBC driver has (case-insensitive),
        /// in the order of the settings, or null when none is installed.
        /// </summary>
        /// <param name="driverNames">The configured driver names (a StringCollection or string array).</param>
        /// <param name="adapterName">The adapter's name, for the log.</param>
        internal static string GetInstalledDriver(IEnumerable driverNames, string adapterName)
        {
            return GetInstalledDriver(driverNames, adapterName, (installed, setting) => string.Equals(installed, setting, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gives the installed ODBC driver that the predicate matches with a configured name, trying
        /// the configured names in order, or null when none matches.
        /// </summary>
        /// <param name="driverNames">The configured driver names (a StringCollection or string array).</param>
        /// <param name="adapterName">The adapter's name, for the log.</param>
        /// <param name="matches">Called with an installed driver name and a configured name.</param>
        internal static string GetInstalledDriver(IEnumerable driverNames, string adapterName, Func<string, string, bool> matches)
        {
            var installedDrivers = GetInstalledOdbcDrivers();
            foreach (string setting in (driverNames ?? new string[0]).Cast<string>())
            {
                string installed = installedDrivers.FirstOrDefault(driver => matches(driver, setting));
                if (installed != null)
                {
                    return installed;
                }
            }

            Logger.DebugFormat("No ODBC driver for {0} is installed.", adapterName);
            return null;
        }

        /// <summary>
        /// The names of the installed ODBC drivers: the ODBC Drivers key of the registry on Windows,
        /// the sections of odbcinst.ini (in ODBCSYSINI or /etc) elsewhere.
        /// </summary>
        internal static IList<string> GetInstalledOdbcDrivers()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ODBC\ODBCINST.INI\ODBC Drivers"))
                {
                    return key == null ? new List<string>() : key.GetValueNames().Where(name => "Installed".Equals(key.GetValue(name) as string, StringComparison.OrdinalIgnoreCase)).ToList();
                }
            }

            string iniPath = Path.Combine(Environment.GetEnvironmentVariable("ODBCSYSINI") ?? "/etc", "odbcinst.ini");
            if (!File.Exists(iniPath))
            {
                return new List<string>();
            }

            return File.ReadAllLines(iniPath)
                .Select(line => line.Trim())
                .Where(line => line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                .Select(line => line.Substring(1, line.Length - 2).Trim())
                .Where(name => !string.Equals(name, "ODBC", StringComparison.OrdinalIgnoreCase) && !string.Equals(name, "ODBC Drivers", StringComparison.OrdinalIgnoreCase))
                .ToList();
        }
    }
}
