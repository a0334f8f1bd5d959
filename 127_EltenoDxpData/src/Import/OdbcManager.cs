using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// Reads the Open Data Base Connectivity (ODBC) Data Source Names (DSNs) that are set up on
    /// this machine, as the ODBC administrator writes them into the registry.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal static class OdbcManager
    {
        private const string OdbcIniKey = @"SOFTWARE\ODBC\ODBC.INI";
        private const string DataSourcesKey = OdbcIniKey + @"\ODBC Data Sources";
        private const string FileDsnKey = OdbcIniKey + @"\ODBC File DSN";

        /// <summary>
        /// Gets the system DSNs, those set up for every user of the machine.
        /// </summary>
        /// <returns>The system DSNs, sorted by name; none if there are none.</returns>
        internal static IList<OdbcDsn> GetSystemDsnList()
        {
            return GetDsnList(Registry.LocalMachine);
        }

        /// <summary>
        /// Gets the user DSNs, those set up for the current user only.
        /// </summary>
        /// <returns>The user DSNs, sorted by name; none if there are none.</returns>
        internal static IList<OdbcDsn> GetUserDsnList()
        {
            return GetDsnList(Registry.CurrentUser);
        }

        /// <summary>
        /// Gets the folder where file DSNs are kept by default.
        /// </summary>
        /// <returns>The folder set by the ODBC administrator, else the common ODBC data sources folder.</returns>
        internal static string GetDefaultFileDsnDirectory()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(FileDsnKey))
                {
                    string directory = key?.GetValue("DefaultDSNDir") as string;
                    if (!string.IsNullOrEmpty(directory))
                    {
                        return directory;
                    }
                }
            }
            catch (Exception e) when (e is System.Security.SecurityException || e is UnauthorizedAccessException || e is IOException)
            {
                // An unreadable registry gives the default folder below.
            }

            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "ODBC", "Data Sources");
        }

        private static IList<OdbcDsn> GetDsnList(RegistryKey root)
        {
            var result = new List<OdbcDsn>();
            try
            {
                using (RegistryKey sources = root.OpenSubKey(DataSourcesKey))
                {
                    if (sources == null)
                    {
                        return result;
                    }

                    foreach (string name in sources.GetValueNames().OrderBy(n => n, StringComparer.OrdinalIgnoreCase))
                    {
                        string driverName = sources.GetValue(name) as string;
                        string[] elements = new string[0];
                        string[] values = new string[0];
                        using (RegistryKey dsnKey = root.OpenSubKey(OdbcIniKey + @"\" + name))
                        {
                            if (dsnKey != null)
                            {
                                elements = dsnKey.GetValueNames();
                                values = elements.Select(e => Convert.ToString(dsnKey.GetValue(e))).ToArray();
                            }
                        }

                        result.Add(OdbcDsn.CreateOdbcDsn(name, driverName, elements, values));
                    }
                }
            }
            catch (Exception e) when (e is System.Security.SecurityException || e is UnauthorizedAccessException || e is IOException)
            {
                // An unreadable registry lists no DSNs.
            }

            return result;
        }
    }
}
