using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository;
using log4net.Repository.Hierarchy;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Essbase.Internal;
using Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer;

namespace Elteno.Dxp.Data.Adapters.Essbase
{
    /// <summary>
    /// Provides connections to Essbase APIs.
    /// </summary>
    internal sealed class EssbaseClientManager : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(EssbaseClientManager));

        private const char Delimiter = '\u001F';

        private static readonly SHA512CryptoServiceProvider Sha512Provider = new SHA512CryptoServiceProvider();
        // instance of this singleton
        private static EssbaseClientManager instance;

        // settings (assigned in the constructor)
        private readonly double dropConnectionsIntervalTime;
        private readonly int operationTimeout;
        private readonly int connectionDefinitionTimeout;

        // state
        private readonly HashSet<EssbaseClient> busyClients = new HashSet<EssbaseClient>(); // clients currently executing requests
        private readonly HashSet<EssbaseClient> idleClients = new HashSet<EssbaseClient>(); // clients currently idle
        private readonly Dictionary<string, HashSet<EssbaseClient>> connectionsMap = new Dictionary<string, HashSet<EssbaseClient>>(); // connectionId -> set of clients
        private readonly Dictionary<string, DateTime> touchMap = new Dictionary<string, DateTime>(); // connectionId => timestamp
        private bool isEssbaseCApiInstalled; // flag indicating basic condition true - essbase is installed
        private Thread dropConnectionsTask; // task dropping old connections
        private Semaphore idleProcessesLeft; // the number of free idle processes left - throttles the calls to us
        private int maxClients; // assigned in SetUpClients, used to create (max #) semaphore slots
        private volatile bool disposed; // flag to indicate that the service has terminated.
        private volatile bool disposing; // flag to indicate that the service is terminating.

        private EssbaseClientManager()
        {
            dropConnectionsIntervalTime = Properties.Settings.Default.DropConnectionsInterval;
            operationTimeout = DefaultOperationTimeoutFromSetting;
            // The setting is in seconds and is stored in milliseconds. For example, 30 becomes
            // 30000.
            connectionDefinitionTimeout = Properties.Settings.Default.ConnectionDefinitionTimeout * 1000;
        }

        ~EssbaseClientManager()
        {
            Dispose(false);
        }

        public static int DefaultOperationTimeout => instance?.operationTimeout ?? DefaultOperationTimeoutFromSetting;

        /// <summary>
        /// This throws NullReferenceException if read before Initialize or after Release, unlike
        /// DefaultOperationTimeout, which falls back to the setting.
        /// </summary>
        public static int ConnectionDefinitionTimeout => instance.connectionDefinitionTimeout;

        /// <summary>
        /// The setting is in minutes, possibly fractional, and is converted to milliseconds. For
        /// example, 2.5 becomes 150000.
        /// </summary>
        private static int DefaultOperationTimeoutFromSetting
            => (int)Math.Round(Properties.Settings.Default.OperationTimeout * 60d * 1000d);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal static DataAdapterMethodError DiscoverCubes(string serverAddress, AdapterCredentialsValue authenticationSettings, int operationTimeout, out IDictionary<string, SortedSet<string>> result)
        {
            // Empty application and cube names give a server-level connection id. It is shared by
            // every server-wide call made with the same credentials.
            if (!instance.Acquire(serverAddress, authenticationSettings, string.Empty, string.Empty, operationTimeout, out EssbaseConnection connection, out DataAdapterMethodError error))
            {
                result = null;
                return error;
            }

            instance.Touch(connection.ConnectionId);
            bool isSuccess = false;
            try
            {
                isSuccess = connection.Client.DiscoverCubes(connection.ConnectionId, operationTimeout, out result, out error);
                return error;
            }
            finally
            {
                if (isSuccess)
                {
                    instance.BecomeIdle(connection.Client);
                }
                else
                {
                    instance.Abort(connection.Client);
                }
            }
        }

        internal static DataAdapterMethodError ListDatabaseInformation(string serverAddress, AdapterCredentialsValue authenticationSettings, string applicationName, string databaseName, int operationTimeout, out DatabaseInformation databaseInformation)
        {
            if (!instance.Acquire(serverAddress, authenticationSettings, string.Empty, string.Empty, operationTimeout, out EssbaseConnection connection, out DataAdapterMethodError error))
            {
                databaseInformation = null;
                return error;
            }

            instance.Touch(connection.ConnectionId);
            bool isSuccess = false;
            try
            {
                isSuccess = connection.Client.ListDatabaseInformation(connection.ConnectionId, applicationName, databaseName, operationTimeout, out databaseInformation, out error);
                // Unlike DiscoverCubes, this method returns null on success even when the client
                // filled in an error.
                return isSuccess ? null : error;
            }
            finally
            {
                if (isSuccess)
                {
                    instance.BecomeIdle(connection.Client);
                }
                else
                {
                    instance.Abort(connection.Client);
                }
            }
        }

        internal static bool CheckOutline(string serverAddress, AdapterCredentialsValue authenticationSettings, string applicationName, string cubeName, bool useAliases, string aliasTableName, int operationTimeout, out bool hasAccountDimension, out DimensionNameInformation[] allDimensions, out DataAdapterMethodError error)
        {
            if (!instance.Acquire(serverAddress, authenticationSettings, applicationName, cubeName, operationTimeout, out EssbaseConnection connection, out error))
            {
                // On acquire failure, hasAccountDimension is reported as true and the dimension
                // list is empty.
                hasAccountDimension = true;
                allDimensions = Array.Empty<DimensionNameInformation>();
                return false;
            }

            bool isSuccess = false;
            try
            {
                isSuccess = connection.Client.CheckOutline(connection.ConnectionId, useAliases, aliasTableName, operationTimeout, out hasAccountDimension, out allDimensions, out error);
                return isSuccess;
            }
            finally
            {
                if (isSuccess)
                {
                    instance.BecomeIdle(connection.Client);
                }
                else
                {
                    instance.Abort(connection.Client);
                }
            }
        }

        internal static bool LoadMetadata(string serverAddress, AdapterCredentialsValue authenticationSettings, string applicationName, string cubeName, bool useAliases, string aliasTableName, int operationTimeout, out OutlineMetadata metadata, out DataAdapterMethodError error)
        {
            if (!instance.Acquire(serverAddress, authenticationSettings, applicationName, cubeName, operationTimeout, out EssbaseConnection connection, out error))
            {
                metadata = null;
                return false;
            }

            bool isSuccess = false;
            try
            {
                isSuccess = connection.Client.LoadMetadata(connection.ConnectionId, useAliases, aliasTableName, operationTimeout, out metadata, out error);
                return isSuccess;
            }
            finally
            {
                if (isSuccess)
                {
                    instance.BecomeIdle(connection.Client);
                }
                else
                {
                    instance.Abort(connection.Client);
                }
            }
        }

        internal static bool LoadDesignatedAccountDimension(string serverAddress, AdapterCredentialsValue authenticationSettings, string applicationName, string cubeName, string dimensionName, bool useAliases, string aliasTableName, int operationTimeout, out OutlineMetadata metadata, out DataAdapterMethodError error)
        {
            if (!instance.Acquire(serverAddress, authenticationSettings, applicationName, cubeName, operationTimeout, out EssbaseConnection connection, out error))
            {
                metadata = null;
                return false;
            }

            bool isSuccess = false;
            try
            {
                isSuccess = connection.Client.LoadDesignatedAccountDimension(connection.ConnectionId, dimensionName, useAliases, aliasTableName, operationTimeout, out metadata,
                                                                             out error);
                return isSuccess;
            }
            finally
            {
                if (isSuccess)
                {
                    instance.BecomeIdle(connection.Client);
                }
                else
                {
                    instance.Abort(connection.Client);
                }
            }
        }

        internal static bool PrepareQuery(string mdxQueryString, string serverAddress, AdapterCredentialsValue authenticationSettings, string applicationName, string cubeName, bool useAliases, string aliasTableName, int operationTimeout, out MdxQuery mdxQuery, out DataAdapterMethodError error)
        {
            if (!instance.Acquire(serverAddress, authenticationSettings, applicationName, cubeName, operationTimeout, out EssbaseConnection connection, out error))
            {
                mdxQuery = null;
                return false;
            }

            // On success the client stays busy and keeps its semaphore slot. ExecuteQuery on
            // mdxQuery must follow, because that is where the client is returned or aborted. Touch
            // is not called, so this connection is not scheduled for idle dropping.
            if (!connection.Client.PrepareQuery(mdxQueryString, connection.ConnectionId, useAliases, aliasTableName, operationTimeout, out mdxQuery, out error))
            {
                instance.Abort(connection.Client);
                return false;
            }

            return true;
        }

        internal static bool ExecuteQuery(MdxQuery mdxQuery, int operationTimeout, out MdxQueryResult queryResult, out bool isCancelled, out DataAdapterMethodError error)
        {
            EssbaseClient client = mdxQuery.Client;
            bool isSuccess = false;
            try
            {
                isSuccess = mdxQuery.Client.ExecuteQuery(mdxQuery.QueryHandle, operationTimeout, out queryResult, out isCancelled, out error);
                return isSuccess;
            }
            finally
            {
                if (isSuccess)
                {
                    instance.BecomeIdle(client);
                }
                else
                {
                    instance.Abort(client);
                }
            }
        }

        internal static void CancelQuery(MdxQuery mdxQuery, int operationTimeout)
        {
            // This runs without the manager lock and does not change pool state. The client is
            // still owned by the pending ExecuteQuery.
            mdxQuery.Client.CancelQuery(mdxQuery.QueryHandle, operationTimeout);
        }

        internal static DataAdapterMethodError TestConnection(string serverAddress, AdapterCredentialsValue credentials, int timeout)
        {
            return DiscoverCubes(serverAddress, credentials, timeout, out _);
        }

        /// <summary>
        /// Initializes the Essbase environment.
        /// </summary>
        internal static bool Initialize()
        {
            if (instance == null)
            {
                instance = new EssbaseClientManager();
                // The handler is registered only when the instance is first created. After Release
                // sets instance to null, the next Initialize builds a new instance and adds
                // another handler.
                AppDomain.CurrentDomain.DomainUnload += (sender,e) => Release();
            }

            if (!instance.SetUpClients())
            {
                return false;
            }

            // Keep the Essbase client logging in sync with the log configuration
            ILoggerRepository log4NetRepo = LogManager.GetRepository();
            // A handler is added on every call, including repeated Initialize calls. The lambda
            // reads the static instance, so it goes through whichever instance is current when the
            // configuration changes.
            log4NetRepo.ConfigurationChanged += (s, e) => ConfigureEssbaseLoggers(DefaultOperationTimeout);

            return true;
        }

        internal static void Release()
        {
            if (instance != null)
            {
                instance.Dispose();
                instance = null;
            }
        }

        private static string GetConnectionId(string serverAddress, AdapterCredentialsValue authenticationSettings, string applicationName, string cubeName)
        {
            // Fields are joined with the unit separator (U+001F) so that names holding '/' or
            // other printable characters cannot run together into the same key. For example,
            // server "s", user "u", app "a", cube "c" gives s␟u␟<hash>␟a␟c.
            StringBuilder connectionId = new StringBuilder(1024);

            // Server always included
            connectionId.Append(serverAddress).Append(Delimiter);

            // Authentication
            if (authenticationSettings != null)
            {
                // Username
                connectionId.Append(authenticationSettings.Username);

                // Password
                byte[] passwordBytes = Array.Empty<byte>();
                // If GetBytes or ComputeHash throws, the finally still runs on whatever
                // passwordBytes holds. When nothing was assigned yet, that is the empty array, and
                // clearing it does nothing.
                try
                {
                    Encoding unicode = Encoding.Unicode;
                    passwordBytes = unicode.GetBytes(authenticationSettings.Password);
                    byte[] hash;
                    lock (Sha512Provider)
                    {
                        hash = Sha512Provider.ComputeHash(passwordBytes);
                    }
                    // The hash is turned into a string with UTF-16 decoding only so it can sit
                    // inside the key. Any byte pairs that are not valid UTF-16 are decoded the
                    // same way each time, so the key stays deterministic for equal passwords. The
                    // plain password never goes into the key.
                    connectionId.Append(Delimiter).Append(unicode.GetString(hash));
                }
                finally
                {
                    // Overwrite sensitive in-memory data
                    Array.Clear(passwordBytes, 0, passwordBytes.Length);
                }
            }

            // Application, Cube
            connectionId.Append(Delimiter).Append(applicationName).Append(Delimiter).Append(cubeName);

            return connectionId.ToString();
        }

        /// <summary>
        /// Gets a dictionary of Essbase logger names and their configured logging level.
        /// </summary>
        private static Dictionary<string, Level> GetEssbaseLoggersConfiguration()
        {
            Dictionary<string, Level> essbaseLoggers = new Dictionary<string, Level>();

            foreach (ILog logger in LogManager.GetCurrentLoggers())
            {
                ILogger l = logger.Logger;

                // Only loggers with an explicitly set level are passed on. Loggers that inherit
                // their level are left out.
                if (IsEssbaseLogger(l) && l is Logger hl && hl.Level != null)
                {
                    essbaseLoggers[l.Name] = hl.Level;
                }
            }

            return essbaseLoggers;
        }

        /// <summary>
        /// Passes the configured Essbase logger levels on to all Essbase client processes.
        /// </summary>
        private static void ConfigureEssbaseLoggers(int operationTimeout)
        {
            Dictionary<string, Level> essbaseLoggers = GetEssbaseLoggersConfiguration();

            // Communicate with the Essbase processes

            EssbaseClientManager manager = instance;
            if (manager == null)
            {
                return;
            }

            lock (manager)
            {
                foreach (EssbaseClient client in manager.idleClients)
                {
                    client.ConfigureNativeLogging(essbaseLoggers, operationTimeout);
                }

                foreach (EssbaseClient client in manager.busyClients)
                {
                    client.ConfigureNativeLogging(essbaseLoggers, operationTimeout);
                }
            }
        }

        private static bool IsEssbaseLogger(ILogger logger)
        {
            // Matches the logger "Essbase" itself and its dotted descendants, ignoring case, but
            // not names like "EssbaseX".
            return logger.Name.Equals("Essbase", StringComparison.OrdinalIgnoreCase) ||
                   logger.Name.StartsWith("Essbase.", StringComparison.OrdinalIgnoreCase);
        }

        private static bool CheckEnvironment()
        {
            string pathVariable = Environment.GetEnvironmentVariable("PATH");
            string modernEssbaseRootDirectory = Environment.GetEnvironmentVariable("DXP_ESSBASEPATH") ?? "";
            string modernEpmHomeDirectory = Environment.GetEnvironmentVariable("DXP_EPM_HOME");
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("DXP_ESSBASEPATH" + modernEssbaseRootDirectory);
                Logger.Debug("DXP_EPM_HOME" + modernEpmHomeDirectory);
                Logger.Debug("PATH=" + pathVariable);
            }

            // Check Modern Essbase environment
            if (!string.IsNullOrWhiteSpace(modernEssbaseRootDirectory) || !string.IsNullOrWhiteSpace(modernEpmHomeDirectory))
            {
                // Once either of the newer variables is set, both must point to existing
                // directories, and the legacy ESSBASEPATH/ARBORPATH check is skipped entirely.
                if (string.IsNullOrWhiteSpace(modernEssbaseRootDirectory) || !new DirectoryInfo(modernEssbaseRootDirectory).Exists)
                {
                    Logger.Error("The environment variable DXP_ESSBASEPATH (" + modernEssbaseRootDirectory + ") is missing or not a valid directory.");
                    return false;
                }

                if (string.IsNullOrWhiteSpace(modernEpmHomeDirectory) || !new DirectoryInfo(modernEpmHomeDirectory).Exists)
                {
                    Logger.Error("The environment variable DXP_EPM_HOME (" + modernEpmHomeDirectory + ") is missing or not a valid directory.");
                    return false;
                }

                if (!IsEssbaseLibDirectory(Path.Combine(modernEssbaseRootDirectory, "bin")))
                {
                    Logger.Error("%DXP_ESSBASEPATH\\bin does not contain Essbase files.");
                    return false;
                }

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("The Essbase environment check passed.");
                }

                return true;
            }

            // Check Legacy Essbase environment
            string essbaseRootDirectory = Environment.GetEnvironmentVariable("ESSBASEPATH");
            string arborRootDirectory = Environment.GetEnvironmentVariable("ARBORPATH");
            if (string.IsNullOrWhiteSpace(essbaseRootDirectory) || string.IsNullOrWhiteSpace(arborRootDirectory))
            {
                // A missing legacy variable fails without an error log, so a machine with no
                // client install stays quiet.
                return false;
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("ESSBASEPATH=" + essbaseRootDirectory);
                Logger.Debug("ARBORPATH=" + arborRootDirectory);
            }

            if (!new DirectoryInfo(essbaseRootDirectory).Exists)
            {
                Logger.Error("The environment variable ESSBASEPATH (" + essbaseRootDirectory + ") is not a valid directory.");
                return false;
            }

            if (!new DirectoryInfo(arborRootDirectory).Exists)
            {
                Logger.Error("The environment variable ARBORPATH (" + arborRootDirectory + ") is not a valid directory.");
                return false;
            }

            // Only one of the two bin directories needs the library, but PATH must also contain
            // some directory that has it.
            if (!IsEssbaseLibDirectory(Path.Combine(essbaseRootDirectory, "bin")) &&
                !IsEssbaseLibDirectory(Path.Combine(arborRootDirectory, "bin")))
            {
                Logger.Error("Neither ESSBASEPATH\\bin nor ARBORPATH\\bin contains Essbase files.");
                return false;
            }

            IEnumerable<string> paths = pathVariable?.Split(';') ?? Array.Empty<string>();
            if (paths.Any(IsEssbaseLibDirectory))
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("The Essbase environment check passed.");
                }

                return true;
            }

            Logger.Error("The PATH environment variable does not contain a path to an Essbase directory.");
            return false;
        }

        private static bool IsEssbaseLibDirectory(string directory)
        {
            // A directory counts as an Essbase library directory only if every listed file exists
            // there.
            return new[] { @"essapinu.dll" }
                .Select(fileName => new FileInfo(Path.Combine(directory, fileName)))
                .All(fi => fi.Exists);
        }

        private bool SetUpClients()
        {
            if (!isEssbaseCApiInstalled)
            {
                if (CheckEnvironment())
                {
                    try
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug($@"Settings - Clients Initial:{Properties.Settings.Default.InitialProcesses} Max:{Properties.Settings.Default.MaxProcesses}");
                            Logger.Debug($@"Settings - Members cache Size:{Properties.Settings.Default.MembersCacheSize} Shrink:{Properties.Settings.Default.MembersCacheShrink}");
                            Logger.Debug($@"Settings - Timeout Operation:{Properties.Settings.Default.OperationTimeout} minutes");
                            Logger.Debug($@"Settings - Connection definition timeout:{Properties.Settings.Default.ConnectionDefinitionTimeout} seconds");
                        }

                        int wantedClients = Properties.Settings.Default.InitialProcesses;
                        // The value is clamped to at least 1, so a zero or negative setting still
                        // allows one process and keeps the semaphore's maximum count valid.
                        maxClients = Math.Max(Properties.Settings.Default.MaxProcesses, 1);
                        var configuration = GetEssbaseLoggersConfiguration();

                        // The number of processes started up front is between 1 and maxClients.
                        // For example, Initial=5 with Max=3 gives 3 processes, and Initial=0 gives
                        // 1.
                        int createClients = Math.Max(Math.Min(wantedClients, maxClients), 1);
                        for (uint idx = 0; idx < createClients; idx++)
                        {
                            EssbaseClient client = EssbaseClient.Create(DefaultOperationTimeout);
                            if (client == null || !client.ConfigureNativeLogging(configuration, DefaultOperationTimeout))
                            {
                                DisposeClients();
                                isEssbaseCApiInstalled = false;
                                return false;
                            }

                            client.OnExitedClient += HandleExitedClient;
                            client.OnDroppedConnection += HandleDroppedConnection;
                            idleClients.Add(client); // pool starts empty - no need to lock
                        }

                        // The semaphore is sized to maxClients, not to the number of processes
                        // created. Extra processes are created on demand in GetOrCreateIdleClient.
                        idleProcessesLeft = new Semaphore(maxClients, maxClients); // pool starts full, create it similar sized as MaxProcesses
                        isEssbaseCApiInstalled = true;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Set up failed", ex);
                    }
                }
            }

            // If an exception was caught, the flag stays false and false is returned. Clients
            // created before the exception are still in idleClients.
            return isEssbaseCApiInstalled == true;
        }

        /// <summary>
        /// Dispose the semaphore, and Essbase thread pools.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            if (disposed) // Precaution, prevent double calls
            {
                return;
            }

            // While disposing is set, the exit and drop handlers return early, so clients disposed
            // below do not trigger UnsafeRemove and semaphore releases on a semaphore that is
            // already disposed.
            disposing = true;

            if (dropConnectionsTask != null)
            {
                try
                {
                    // If it is not time to wake up the drop connections task,
                    // but the client manager is shutting down we need to wake-up the drop connections task
                    // which then will cleanup resources and exit gracefully.
                    dropConnectionsTask.Interrupt();
                    dropConnectionsTask = null;
                }
                catch (System.Security.SecurityException ex)
                {
                    Logger.Error("Error when interrupting the Drop Connections thread", ex);
                }
            }

            // The semaphore is disposed before the clients. Any thread still blocked in Acquire,
            // or any release made after this point, will see a disposed handle.
            idleProcessesLeft?.Dispose();

            if (isEssbaseCApiInstalled)
            {
                DisposeClients();
            }

            disposed = true;
            disposing = false;
        }

        /// <summary>
        /// Acquires a connection to the cube through an Essbase API client process.
        /// </summary>
        /// <remarks>
        /// This method hands out clients from the idle (available) pool. It may block
        /// until a client becomes available. When blocked, it will handover control
        /// to other Windows threads.
        /// Any client handed over must be released with BecomeIdle().
        /// </remarks>
        /// <param name="serverAddress">server URI addressing an Essbase server</param>
        /// <param name="authenticationSettings">Username and password</param>
        /// <param name="applicationName">name of an Essbase Application</param>
        /// <param name="cubeName">name of an Essbase Cube (Database) in that Application</param>
        /// <param name="connectionTimeout">timeout in ms per API call if blocked</param>
        /// <param name="connection">if the the method succeeds, the connection is set; otherwise null</param>
        /// <param name="error">if the method fails, the possible error code; otherwise null</param>
        /// <returns>true if the method succeeded; otherwise false</returns>
        private bool Acquire(string serverAddress, AdapterCredentialsValue authenticationSettings, string applicationName, string cubeName, int connectionTimeout, out EssbaseConnection connection, out DataAdapterMethodError error)
        {
            string connectionId = GetConnectionId(serverAddress, authenticationSettings, applicationName, cubeName);
            string logId = serverAddress + "/" + applicationName + "/" + cubeName;
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("{0}.Acquire({1}) waits", nameof(EssbaseClientManager), logId);
            }

            // (1) Block, if needed: Wait until a client becomes available in the pool
            idleProcessesLeft.WaitOne();

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("{0}.Acquire({1}) entered", nameof(EssbaseClientManager), logId);
            }

            try
            {
                // The whole lookup, create and connect sequence runs under the one manager lock.
                // TryOpenConnection can therefore hold up every other Acquire, BecomeIdle and
                // event handler until it returns.
                lock (this)
                {
                    // (2) Look for an idle client process for the requested connection id
                    if (connectionsMap.TryGetValue(connectionId, out HashSet<EssbaseClient> connectedClients))
                    {
                        // We found clients with the connection id in the connections map
                        // Now, look for the first idle one. If it is not "valid anymore", then remove it from the connections map

                        var clientsToClean = new List<EssbaseClient>();
                        // BecomeBusy takes the same lock again, which is fine because Monitor
                        // locks are reentrant. Clients that are in the set but busy are skipped,
                        // so a second caller for the same connection id falls through and connects
                        // another client.
                        foreach (EssbaseClient candidate in connectedClients)
                        {
                            if (idleClients.Contains(candidate))
                            {
                                // Found it...
                                BecomeBusy(candidate);

                                if (candidate.IsValidConnection(connectionId, connectionTimeout))
                                {
                                    // ...and it is still a valid connection, return it
                                    connection = new EssbaseConnection(connectionId, candidate);
                                    error = null;
                                    return true;
                                }

                                // ...but it is not valid anymore; clean this candidate from the connections map
                                busyClients.Remove(candidate);
                                // The client goes straight back to the idle set without a
                                // semaphore release. The slot taken at the top of Acquire is still
                                // held and will be used by the client picked in step 3, so
                                // releasing here would count the slot twice.
                                idleClients.Add(candidate);  // We are still responsible for the semaphore (idleProcessesLeft), so no need to call BecomeIdle()
                                clientsToClean.Add(candidate);
                            }
                        }
                        // Stale clients are removed after the loop ends, because removing them
                        // from a HashSet while enumerating it would throw.
                        connectedClients.ExceptWith(clientsToClean);
                    }

                    // We did not find any connected clients.

                    // (3) Select an idle client (create a new one when there is none)
                    EssbaseClient createdClient = GetOrCreateIdleClient(connectionTimeout, connectionTimeout);
                    if (createdClient == null)
                    {
                        idleProcessesLeft.Release();
                        connection = null;
                        error = DataAdapterMethodError.CreateConnectionUnknownError("Unable to create an Essbase Client");
                        return false;
                    }

                    // (4) Ask the client to connect. It might block until resources become available to serve this connection.
                    if (!createdClient.TryOpenConnection(serverAddress, authenticationSettings, applicationName, cubeName, connectionTimeout, out long connectionHandle, out error))
                    {
                        // After a failed connect the client goes back to the idle pool and the
                        // semaphore slot is released. The client is not aborted, so the same
                        // process can be handed out again.
                        BecomeIdle(createdClient);
                        connection = null;
                        return false;
                    }

                    // connectedClients is null only when the id was never in the map. An existing
                    // set that is now empty is reused, not replaced.
                    if (connectedClients == null)
                    {
                        // no idle processes are connected to that connection => create a new connection collection.
                        connectedClients = new HashSet<EssbaseClient>();
                        connectionsMap[connectionId] = connectedClients;
                    }

                    // (5) This is a new client for the connection, register it and return.
                    connectedClients.Add(createdClient);
                    // The client records the id and handle. UnsafeRemove later walks
                    // client.Connections to clear touchMap and connectionsMap, so this association
                    // is what lets an exited client be unregistered.
                    createdClient.AssociateConnection(connectionId, connectionHandle);
                    connection = new EssbaseConnection(connectionId, createdClient);
                    error = null;
                    return true;
                }
            }
            finally
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("{0}.Acquire({1}) returns", nameof(EssbaseClientManager), logId);
                }
            }
        }

        private EssbaseClient GetOrCreateIdleClient(int logConfigTimeout, int isApiInitializedTimeout)
        {
            lock (this)
            {
                //Create a new client process.
                if (idleClients.Count == 0)
                {
                    // New clients go directly to the busy set. The caller has already taken a
                    // semaphore slot, so the pool can grow past the initial process count up to
                    // maxClients, because the semaphore has maxClients slots.
                    EssbaseClient newClient = EssbaseClient.Create(isApiInitializedTimeout);
                    if (newClient != null && newClient.ConfigureNativeLogging(GetEssbaseLoggersConfiguration(), logConfigTimeout))
                    {
                        newClient.OnExitedClient += HandleExitedClient;
                        newClient.OnDroppedConnection += HandleDroppedConnection;
                        busyClients.Add(newClient);
                        return newClient;
                    }

                    newClient?.Dispose(); // process created, dispose it
                    return null;
                }

                // Re-use an idle client process = first available client.
                var idleClient = idleClients.ElementAt(0);
                idleClients.Remove(idleClient);
                busyClients.Add(idleClient);
                return idleClient;
            }
        }

        /// <summary>
        /// Releases a client handed out from Acquire().
        /// </summary>
        private void BecomeIdle(EssbaseClient client)
        {
            lock (this) // protect busyClients & idleClients, return client to the pool.
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(nameof(EssbaseClient) + "#" + client.ProcessId + " becomes idle");
                }

                busyClients.Remove(client);
                idleClients.Add(client);
            }

            // Notify the processes waiting to enter this object, that a client is left and one of the threads can be freed from waiting.
            try
            {
                // This runs outside the lock, so a thread waiting in Acquire can wake up and
                // contend for the lock straight away. A release without a matching WaitOne throws
                // here and is rethrown.
                idleProcessesLeft.Release();
            }
            catch (SemaphoreFullException ex)
            {
                Logger.Error($"idleProcessesLeft is full for {nameof(EssbaseClient)}#{client.ProcessId}", ex);
                throw;
            }
        }

        /// <summary>
        /// Moves an idle client to the busy clients.
        /// </summary>
        private void BecomeBusy(EssbaseClient client)
        {
            lock (this)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(nameof(EssbaseClient) + "#" + client.ProcessId + " becomes busy");
                }

                idleClients.Remove(client);
                busyClients.Add(client);
            }
        }

        /// <summary>
        /// Called when a client operation fails; the client is removed and disposed.
        /// </summary>
        /// <remarks>We don't return it to the pool - there's no control whether it is left in a clean state.</remarks>
        private void Abort(EssbaseClient client)
        {
            lock (this)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(nameof(EssbaseClient) + "#" + client.ProcessId + " is aborted");
                }

                client.OnExitedClient -= HandleExitedClient;
                client.OnDroppedConnection -= HandleDroppedConnection;

                // This runs before Dispose so that the client's busy slot is released and its
                // connection ids are still readable.
                UnsafeRemove(client);

                client.Dispose();
            }
        }

        /// <summary>
        /// Note: not thread-safe!
        /// </summary>
        private void UnsafeRemove(EssbaseClient client)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Removing " + nameof(EssbaseClient) + "#" + client.ProcessId + " from internal structures.");
            }

            idleClients.Remove(client);
            // Only a busy client holds a semaphore slot. Idle clients own none, so removing an
            // idle client must not release, or the count would go above maxClients and throw
            // SemaphoreFullException.
            if (busyClients.Remove(client))  // If we are disposing/aborting the client, then we must release the semaphore also
            {
                try
                {
                    idleProcessesLeft.Release();
                }
                catch (SemaphoreFullException ex)
                {
                    Logger.Error($"idleProcessesLeft is full for {nameof(EssbaseClient)}#{client.ProcessId}", ex);
                    throw;
                }
            }

            // The client's connection ids are removed from touchMap as well, so the drop task will
            // no longer drop them for any other client that still shares the id.
            foreach (string connectionId in client.Connections)
            {
                touchMap.Remove(connectionId);
                if (connectionsMap.TryGetValue(connectionId, out HashSet<EssbaseClient> connectedClients))
                {
                    connectedClients.Remove(client);
                }
            }
        }

        private void HandleExitedClient(object sender, EventArgs e)
        {
            // These flags are read without the lock. An exit raised during shutdown is ignored
            // because DisposeClients clears the sets anyway.
            if (disposed || disposing)
            {
                return;
            }

            if (!(sender is EssbaseClient client))
            {
                return;
            }

            lock (this)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(nameof(EssbaseClient) + "#" + client.ProcessId + " has exited. Removing it from internal structures.");
                }

                UnsafeRemove(client);
            }
        }

        private void HandleDroppedConnection(EssbaseClient sender, string connectionId)
        {
            if (disposed || disposing)
            {
                return;
            }

            lock (this)
            {
                if (connectionsMap.TryGetValue(connectionId, out HashSet<EssbaseClient> connectedClients))
                {
                    // Only the map entry is removed. The client stays in its pool set and keeps
                    // the id in its own Connections.
                    connectedClients.Remove(sender);
                }
            }
        }

        /// <summary>
        /// Release all idle and busy clients.
        /// </summary>
        /// <remarks>No need to be thread-safe, called from Dispose()</remarks>
        private void DisposeClients()
        {
            foreach (EssbaseClient client in idleClients)
            {
                try
                {
                    client.Exit();
                }
                catch (Exception exitException)
                {
                    Logger.Warn($"{nameof(EssbaseClient)} dispose error during exit", exitException);
                }
                client.Dispose();
            }

            idleClients.Clear();

            foreach (EssbaseClient client in busyClients)
            {
                client.Dispose();
            }

            busyClients.Clear();
        }

        /// <summary>
        /// Issue drop connections to all known connections if they have not been touched for a certain amount of time.
        /// Runs once every DropConnectionsInterval minutes.
        /// </summary>
        /// <remarks>
        /// If the last drop occurs later than touching, then the touching can have no effect.
        /// i.e. We touch the connection, and afterwards (before next drop) it is dropped - the result is the same as if it was never touched.
        /// </remarks>
        private void DropOldConnections()
        {
            // An interrupt from Dispose surfaces as ThreadInterruptedException during either
            // sleep, and the thread ends quietly.
            try
            {
                // Sleep for a little while, give the boot process a chance
                Thread.Sleep(2000);

                var waitTime = (int)(dropConnectionsIntervalTime * 60d * 1000d);

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Started Drop Connections task. Wait time is {waitTime}ms ({dropConnectionsIntervalTime} mins)");
                }

                while (true)
                {
                    // The first pass comes at least one full interval after start-up. A connection
                    // touched just before may not be expired yet, so it can take up to about two
                    // intervals before it is dropped.
                    Thread.Sleep(waitTime);

                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("Drop Connections task is running");
                    }

                    DateTime dropTime = DateTime.Now;
                    var connections = new Dictionary<string, List<EssbaseClient>>();

                    // Identify all connections and clients to drop while we are busy, then do the actual dropping.
                    lock (this)
                    {
                        // Find all touched connections having a timestamp older then the drop connection interval (e.g. 10 minutes)
                        foreach (KeyValuePair<string, DateTime> entry in touchMap)
                        {
                            // touchMap holds the time at which a connection may be dropped, set to
                            // now plus the interval in Touch. Entries whose time has not yet come
                            // are kept.
                            if (dropTime <= entry.Value)
                            {
                                continue; // skip this connection
                            }

                            // Found an old connection, now add the connection id with the list of clients
                            connections[entry.Key] = connectionsMap.TryGetValue(entry.Key, out HashSet<EssbaseClient> clients) ? new List<EssbaseClient>(clients) : new List<EssbaseClient>();
                        }

                        // Drop connections
                        foreach (KeyValuePair<string, List<EssbaseClient>> entry in connections)
                        {
                            string connectionId = entry.Key;
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug("Dropping connection: " + connectionId);
                            }

                            // Remove touch before we call client.DropConnection()
                            touchMap.Remove(connectionId);

                            // Then drop the connection in all clients, it does not matter that they are busy
                            foreach (EssbaseClient client in entry.Value)
                            {
                                // DropConnection is called while holding the manager lock and may
                                // wait up to DefaultOperationTimeout per client. Every other pool
                                // operation waits meanwhile.
                                client.DropConnection(connectionId, DefaultOperationTimeout);
                            }
                        }

                        // Stop the task when no touched connections are left
                        if (touchMap.Count == 0)
                        {
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug("Drop Connections task is stopped");
                            }

                            // The thread clears its own field and ends. The next Touch then starts
                            // a new thread. Because both happen under the lock, there is at most
                            // one drop thread.
                            dropConnectionsTask = null;
                            break;
                        }
                    }
                }
            }
            catch (ThreadInterruptedException)
            {
            }
        }

        /// <summary>
        /// Set timestamp of when it is ok to drop the connection being touched.
        /// </summary>
        private void Touch(string connectionId)
        {
            lock (this)
            {
                // The drop thread is started lazily. It exists only while touchMap has entries.
                if (dropConnectionsTask == null) // Work orders has ended, but we got a new user.
                {
                    dropConnectionsTask = new Thread(DropOldConnections);
                    dropConnectionsTask.Start();
                }

                // A new touch replaces the earlier deadline. With a 10-minute interval, a touch at
                // 12:00 makes the connection droppable after 12:10.
                touchMap[connectionId] = DateTime.Now.AddMinutes(dropConnectionsIntervalTime);
            }
        }

        private sealed class EssbaseConnection
        {
            internal EssbaseConnection(string connectionId, EssbaseClient client)
            {
                ConnectionId = connectionId;
                Client = client;
            }

            internal string ConnectionId { get; }

            internal EssbaseClient Client { get; }
        }
    }
}
