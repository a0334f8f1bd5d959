/*
 * Owns one ODBC environment handle, allocated through a driver manager wrapper chosen by operating
 * system, and uses it to list installed drivers and data sources and to open connections.
 * NewEnvironment allocates the handle and sets the environment's ODBC version before returning it,
 * so all later calls run against a configured handle. Connections are built on the same handle and
 * driver manager. CreateConnectionBase then wraps each one in a class picked from the driver's
 * reported ODBC version. Dispose, called directly or from the finalizer, frees the handle at most
 * once.
 */
namespace Elteno.Dxp.Data.Access.Odbc
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using log4net;
    using Elteno.Dxp.Data.Adapters.Internals.Common;

    /// <summary>
    /// Represents an Environment handle and provides a way to manage it.
    /// </summary>
    internal sealed class OdbcEnvironment : IDisposable
    {
        private static readonly ILog Logger;

        private readonly IOdbcDriverManager driverManager;

        private readonly Handle environmentHandle;

        /// <summary>
        /// Guards only the disposed flag, so concurrent Dispose calls, including one from the
        /// finalizer, reach SqlFreeHandle at most once.
        /// </summary>
        private readonly object lockObject = new object();

        private bool disposed;

        /// <summary>
        /// Picks the native wrapper once per process. NewEnvironment reads DefaultDriverManager
        /// when it allocates, so replacing the property later affects only environments created
        /// afterwards.
        /// </summary>
        static OdbcEnvironment()
        {
            Logger = LogManager.GetLogger(typeof(OdbcEnvironment));

            if (DotNetRuntime.IsWindows)
            {
                DefaultDriverManager = new NativeWindowsWrapper();
            }
            else
            {
                DefaultDriverManager = new NativeLinuxWrapper();
            }
        }

        private OdbcEnvironment(Handle handle, IOdbcDriverManager driverManager)
        {
            this.environmentHandle = handle;
            this.driverManager = driverManager;
        }

        /// <summary>
        /// Frees the handle if Dispose was never called; Dispose suppresses this finalizer after
        /// its free call.
        /// </summary>
        ~OdbcEnvironment()
        {
            this.Dispose();
        }

        /// <summary>
        /// The ODBC driver manager to use when calling environment specific native functions.
        /// </summary>
        internal static IOdbcDriverManager DefaultDriverManager { get; set; }

        /// <summary>
        /// Each read yields a new stateless helper bound to this instance. The nested initializer
        /// in NewEnvironment sets OdbcVersion through it, which works even though Attributes has no
        /// setter.
        /// </summary>
        private EnvironmentAttributes Attributes => new EnvironmentAttributes(this);

        public void Dispose()
        {
            lock (this.lockObject)
            {
                if (this.disposed)
                {
                    return;
                }

                // The flag is set inside the lock, but the native free runs outside it; any later
                // caller returns early and never reaches SqlFreeHandle.
                this.disposed = true;
            }

            var rc = this.driverManager.SqlFreeHandle(HandleType.Environment, this.environmentHandle);
            // A failed free is logged at debug level and not thrown, so Dispose and the finalizer
            // complete either way.
            if (rc != ReturnCode.Success && rc != ReturnCode.SuccessWithInfo)
            {
                Logger.DebugFormat("Failed to release ODBC environment handle (return code: {0}).", rc);
            }

            GC.SuppressFinalize(this);
        }

        internal static OdbcEnvironment NewEnvironment()
        {
            var driverManager = DefaultDriverManager;

            var allocatedHandle = Handle.NullHandle;
            // If allocation fails, ThrowIfError raises before any OdbcEnvironment exists, so there
            // is no instance left holding the handle.
            ExceptionHelper.ThrowIfError(driverManager.SqlAllocEnv(ref allocatedHandle), driverManager, HandleType.Environment, allocatedHandle);

            // The nested initializer runs after the constructor and sets version 3.80 through
            // SqlSetEnvAttrLong; an error there throws out of NewEnvironment.
            return new OdbcEnvironment(
                       allocatedHandle,
                       driverManager)
            {
                Attributes =
                {
                    OdbcVersion = DriverManagerOdbcVersion.Version380
                }
            };
        }

        internal List<Driver> ListOdbcDrivers()
        {
            var drivers = new List<Driver>();

            // Query the ODBC layer (driver manager specific) for the drivers.
            var description = new StringBuilder(1024);
            var attributes = new char[1024];
            short descriptionLength = 0;
            short size = 0;
            // First starts the enumeration and Next continues it. The same description builder and
            // attribute array are reused for every driver, and size reports how many attribute
            // characters are valid for the current one.
            var returnCode = this.driverManager.SqlDrivers(this.environmentHandle, Direction.First, description, ref descriptionLength, ref attributes, ref size);

            // Only Success continues the loop, so any other code, including the end of the list or
            // a success with info, stops enumeration and returns the drivers collected so far.
            while (returnCode == ReturnCode.Success)
            {
                var a = ExtractAttributes(attributes, size);

                drivers.Add(new Driver(a, description.ToString()));

                returnCode = this.driverManager.SqlDrivers(this.environmentHandle, Direction.Next, description, ref descriptionLength, ref attributes, ref size);
            }

            return drivers;
        }

        internal List<DataSource> DataSources()
        {
            var list = new List<DataSource>();

            var nameBuffer = new StringBuilder(1024);
            var descriptionBuffer = new StringBuilder(1024);

            // System DSNs are listed first, then user DSNs. Each Next continues the enumeration
            // that the preceding First call started, and both buffers are overwritten for each
            // entry.
            var returnCode = this.driverManager.SqlDataSources(this.environmentHandle, Direction.FirstSystem, nameBuffer, descriptionBuffer);
            while (returnCode == ReturnCode.Success)
            {
                list.Add(new DataSource(nameBuffer.ToString(), descriptionBuffer.ToString(), DsnAccessLevel.System));

                returnCode = this.driverManager.SqlDataSources(this.environmentHandle, Direction.Next, nameBuffer, descriptionBuffer);
            }

            returnCode = this.driverManager.SqlDataSources(this.environmentHandle, Direction.FirstUser, nameBuffer, descriptionBuffer);
            while (returnCode == ReturnCode.Success)
            {
                list.Add(new DataSource(nameBuffer.ToString(), descriptionBuffer.ToString(), DsnAccessLevel.User));

                returnCode = this.driverManager.SqlDataSources(this.environmentHandle, Direction.Next, nameBuffer, descriptionBuffer);
            }

            return list;
        }

        internal Version DriverManagerVersion()
        {
            // The driver manager's ODBC version is read through a new connection object on this
            // environment's handle; no connect call is made first.
            var connection = this.CreateConnection();
            return connection.DriverManagerOdbcVersion();
        }

        internal Connection CreateConnection()
        {
            // Each call creates a separate connection wrapper that shares this environment's
            // handle and driver manager. The open methods below dispose it on their failure paths.
            return new Connection(HandleType.Environment, this.environmentHandle, this.driverManager);
        }

        internal ConnectionBase OpenConnectionWithDriverUI(string connectionString, IntPtr parentWindow, out string resultingConnectionString)
        {
            var connection = this.CreateConnection();
            // Any exception in the try block, including the cancel signal and the version errors
            // from CreateConnectionBase, disposes the connection and is rethrown.
            try
            {
                var result = connection.DriverConnectWithUI(connectionString, out resultingConnectionString, parentWindow);
                if (result == DriverDialogResult.Canceled)
                {
                    throw new OperationCanceledException();
                }

                return CreateConnectionBase(connection);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        internal ConnectionBase OpenConnection(string connectionString)
        {
            var connection = this.CreateConnection();
            // A failed connect disposes the connection and is reported as null instead of an
            // exception.
            if (!connection.DriverConnect(connectionString, out _))
            {
                connection.Dispose();
                return null;
            }

            return CreateConnectionBase(connection);
        }

        private static ConnectionBase CreateConnectionBase(Connection con)
        {
            IInfoProvider infoProvider = new LazyInfoProviderProxy(con);

            // Drivers that cannot answer info queries are rejected with an OdbcException before
            // the version is read.
            if (!con.SupportsGetInfo())
            {
                throw new OdbcException("The installed driver for this data source could not be used to connect.");
            }

            var ver = con.DriverOdbcVersion();

            // Thresholds are checked from highest down, so each version maps to the newest wrapper
            // it reaches. For example, 3.80 or above gives Connection380, 3.52 gives
            // Connection300, 2.50 gives Connection200, and 1.x throws.
            if (ver >= new Version(3, 80))
            {
                return new Connection380(con, infoProvider);
            }

            if (ver >= new Version(3, 0))
            {
                return new Connection300(con, infoProvider);
            }

            if (ver >= new Version(2, 0))
            {
                return new Connection200(con, infoProvider);
            }

            throw new OdbcException("Unsupported driver: Too early driver version. Required version: 2.0 or higher. Driver version: " + ver);
        }

        /// <summary>
        /// The attribute buffer can contain key value pairs in a null terminated array. The key and value are separated by equals ('=') and the pairs are delineated by
        /// nulls ('\0'). The array is terminated by another null.
        /// </summary>
        /// <param name="attributeBuffer">The attributes to cut out.</param>
        /// <param name="size">The size of the attribute buffer.</param>
        /// <returns>A dictionary of the attributes</returns>
        private static Dictionary<string, string> ExtractAttributes(char[] attributeBuffer, int size)
        {
            // Parses key=value pairs until size characters have been read or a null appears where
            // a key is expected. Example: "A=1\0B=2\0\0" with size 10 yields A=1 and B=2, and the
            // last null, read while expecting a key, ends the scan.
            var keyBuilder = new StringBuilder();
            var valueBuilder = new StringBuilder();
            var attributes = new Dictionary<string, string>();
            var isKeyNotValue = true;

            for (var i = 0; i < size; i++)
            {
                if (isKeyNotValue)
                {
                    if (attributeBuffer[i] == '=')
                    {
                        isKeyNotValue = false;
                    }
                    else if (attributeBuffer[i] == '\0')
                    {
                        // A null before any '=' ends parsing, so a trailing key with no '=' is
                        // dropped.
                        break;
                    }
                    else
                    {
                        keyBuilder.Append(attributeBuffer[i]);
                    }
                }
                else if (attributeBuffer[i] == '\0')
                {
                    // Dictionary.Add throws ArgumentException if the buffer lists the same key
                    // twice.
                    attributes.Add(keyBuilder.ToString(), valueBuilder.ToString());
                    keyBuilder.Clear();
                    valueBuilder.Clear();
                    isKeyNotValue = true;
                }
                else
                {
                    valueBuilder.Append(attributeBuffer[i]);
                }
            }

            return attributes;
        }

        /// <summary>
        /// Passes the value as a long and returns the raw return code; the caller decides whether
        /// to throw.
        /// </summary>
        private ReturnCode SetLongAttribute(EnvironmentAttribute attribute, long value)
        {
            long stringLength = 0L;
            return this.driverManager.SqlSetEnvAttrLong(this.environmentHandle, attribute, value, ref stringLength);
        }

        /// <summary>
        /// Helper class for setting attributes.
        /// </summary>
        private class EnvironmentAttributes
        {
            private readonly OdbcEnvironment environment;

            public EnvironmentAttributes(OdbcEnvironment environment)
            {
                this.environment = environment;
            }

            public DriverManagerOdbcVersion OdbcVersion
            {
                set
                {
                    // Errors are turned into exceptions with the environment's own handle, so
                    // diagnostics are read from that handle.
                    ExceptionHelper.ThrowIfError(this.environment.SetLongAttribute(EnvironmentAttribute.OdbcVersion, (long)value), this.environment.driverManager, HandleType.Environment, this.environment.environmentHandle);
                }
            }
        }
    }
}
