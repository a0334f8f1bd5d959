/*
 * Wraps one ODBC environment handle, created with the instance and released by Dispose, and uses
 * it to list installed drivers and configured data sources. Data sources are paired with drivers
 * by matching descriptions exactly. On Windows a driver's version is the product version of the
 * library file registered for it, and drivers whose version cannot be found are left out of the
 * driver details results. Linux gets a fixed version string, and any other platform throws
 * PlatformNotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    internal sealed class SystemContext : IDisposable
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(SystemContext));

        /// <summary>
        /// Created together with the instance; every method here works through this same handle,
        /// which Dispose releases.
        /// </summary>
        internal OdbcEnvironment OdbcEnvironment { get; } = OdbcEnvironment.NewEnvironment();

        public void Dispose()
        {
            OdbcEnvironment.Dispose();
        }

        /// <summary>
        /// Reads the Driver keyword and strips braces from both ends, so "Driver={My Driver};..."
        /// gives "My Driver"; braces inside the name are kept.
        /// </summary>
        internal static string GetDriverName(string connectionString)
        {
            var builder = new OdbcConnectionStringBuilder(connectionString);
            return builder.Driver.Trim('{', '}');
        }

        /// <summary>
        /// The connection opened through the driver's dialog is closed straight away; only the
        /// connection string the dialog produced is returned.
        /// </summary>
        internal string GetConnectionStringFromDriverUi(string initialConnectionString, IntPtr windowHandle)
        {
            using (OdbcEnvironment.OpenConnectionWithDriverUI(initialConnectionString, windowHandle, out string finalConnectionString))
            {
                return finalConnectionString;
            }
        }

        /// <summary>
        /// Data sources whose description matches no installed driver's description are dropped.
        /// DSN properties are read for every data source, including the ones that are later
        /// dropped.
        /// </summary>
        internal IReadOnlyList<OdbcDataSource> ListAvailableDataSources()
        {
            var result = new List<OdbcDataSource>();
            var dataSources = OdbcEnvironment.DataSources();
            var drivers = OdbcEnvironment.ListOdbcDrivers();

            foreach (var dataSource in dataSources)
            {
                var properties = OdbcSetup.ReadDsnProperties(dataSource.ServerName);

                var driver = drivers.FirstOrDefault(d => d.Description == dataSource.Description);

                if (driver is not null)
                {
                    var odbcDataSource = new OdbcDataSource(dataSource.ServerName, driver
                        .Description, dataSource.DsnType, properties);

                    result.Add(odbcDataSource);
                }
            }

            return result;
        }

        /// <summary>
        /// Drivers whose version cannot be resolved are skipped rather than listed with an empty
        /// version.
        /// </summary>
        internal IReadOnlyList<DriverDetails> DriverDetails()
        {
            var driverDetailsList = new List<DriverDetails>();
            foreach (var driverName in OdbcEnvironment.ListOdbcDrivers())
            {
                string driverVersion = GetDriverVersion(driverName);
                if (driverVersion != null)
                {
                    driverDetailsList.Add(new DriverDetails(driverName.Description, driverVersion, driverName.Attributes));
                }
            }
            return driverDetailsList;
        }

        /// <summary>
        /// Returns null when no driver has exactly this description (an ordinal, case-sensitive
        /// comparison) and also when the driver's version cannot be resolved.
        /// </summary>
        internal DriverDetails? DriverDetails(string driverName)
        {
            Driver? driver = OdbcEnvironment.ListOdbcDrivers().FirstOrDefault(d => d.Description == driverName);
            if (driver == null)
            {
                Logger.DebugFormat("Could not find driver '{0}'.", driverName);
                return null;
            }
            string driverVersion = GetDriverVersion(driver);
            if (driverVersion == null)
            {
                return null;
            }

            return new DriverDetails(driver.Description, driverVersion, driver.Attributes);
        }

        /// <summary>
        /// On Windows the library path is the Driver value under HKLM
        /// SOFTWARE\ODBC\ODBCINST.INI\&lt;description&gt;, and the version is that file's product
        /// version. A missing key yields null, and so does a missing file or an invalid path, each
        /// caught and logged.
        /// </summary>
        private static string GetDriverVersion(Driver driver)
        {
            var driverDescription = driver.Description;
            string driverLocation;
            string driverVersion;
            if (DotNetRuntime.IsWindows)
            {
                driverLocation = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ODBC\ODBCINST.INI")?.OpenSubKey(driverDescription)?.GetValue("Driver")?.ToString();

                if (driverLocation == null)
                {
                    Logger.DebugFormat("Could not find information about driver '{0}' in registry.", driverDescription);
                    return null;
                }
                try
                {
                    driverVersion = FileVersionInfo.GetVersionInfo(driverLocation).ProductVersion;
                }
                catch (FileNotFoundException)
                {
                    Logger.DebugFormat("Could not find driver for '{0}' at '{1}'.", driverDescription, driverLocation);
                    driverVersion = null;
                }
                catch (ArgumentException)
                {
                    Logger.DebugFormat("Error looking for driver '{0}' at '{1}'.", driverDescription, driverLocation);
                    driverVersion = null;
                }
            }
            else if (DotNetRuntime.IsLinux)
            {
                // place holder for looking up drivers in linux.
                return "99.0.0.0";
            }
            else
            {
                throw new PlatformNotSupportedException("The current runtime platform is not supported.");
            }

            return driverVersion;
        }
    }
}
