/*
 * Keeps one process-wide manager that pools native query clients. Clients are grouped by a
 * connection id built from connection settings and credentials, and a semaphore caps how many can
 * be busy at once. Initialize must run first: it builds the singleton, checks that the ODBO driver
 * or the NW RFC library is present, sets up the native side and may start a background thread that
 * retires idle clients after they expire. After that, callers pair AcquireClientProxy with
 * ReturnClientProxy, which moves a client between the busy and idle sets and takes or frees a
 * semaphore slot. Cube metadata learned by one client is cached and copied to the other clients of
 * the same connection. The client map, the idle and busy sets, the metadata cache and the query
 * interface are all guarded by myLock.
 */
using log4net;
using log4net.Core;
using log4net.Repository;
using log4net.Repository.Hierarchy;
using Microsoft.Win32;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    /// <summary>
    /// All necessary operations on SAP BW Clients are defined within this class.
    /// </summary>
    internal sealed class SapBwClientManager : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SapBwClientManager));

        #region "Private variables"

        /// <summary>
        /// Created by Initialize and set back to null by Release; most internal static members
        /// dereference it without a null check, so they throw a NullReferenceException if used
        /// before Initialize or after Release.
        /// </summary>
        private static SapBwClientManager instance;

        /// <summary>
        /// Milliseconds, taken from a setting given in minutes; see
        /// DefaultOperationTimeoutFromSetting.
        /// </summary>
        private readonly int operationTimeout;
        /// <summary>
        /// Seconds an idle client may live. Zero turns expiry off: no drop thread is started and
        /// clients stay pooled until dispose or until their process exits.
        /// </summary>
        private readonly int maxIdleClientTime;
        private readonly bool bapiInterfaceUsed;
        private readonly QueryExecutionModeEnum queryExecutionMode;

        private SapBwPreferences preferences;
        private bool inProcessSabBwClient;
        private readonly object myLock = new object();
        /// <summary>
        /// Maps a connection id to every pooled client created for that id; Acquire only searches
        /// the set for the caller's own id, so clients are never shared across credentials or
        /// servers.
        /// </summary>
        private readonly Dictionary<string, HashSet<SapBwClient>> clientsMap = new Dictionary<string, HashSet<SapBwClient>>();
        private readonly CubeMetadataCache metadataCache = new CubeMetadataCache();
        /// <summary>
        /// Clients that have a proxy handed out; each of them holds one slot of idleProcessesLeft.
        /// </summary>
        private readonly HashSet<SapBwClient> busyClients = new HashSet<SapBwClient>();
        /// <summary>
        /// Clients waiting for reuse. They hold no semaphore slot and are the only ones the drop
        /// thread may expire.
        /// </summary>
        private readonly HashSet<SapBwClient> idleClients = new HashSet<SapBwClient>();
        /// <summary>
        /// Counts free busy-client slots, starting at MaxProcesses. Acquire takes a slot, and it is
        /// given back when a busy client turns idle, when a busy client is removed, or when
        /// creating a client fails. Stays null until SetUpClient succeeds.
        /// </summary>
        private Semaphore idleProcessesLeft;
        private bool isSapBwApiInstalled;
        private QueryInterface queryInterface = QueryInterface.Odbo;
        /// <summary>
        /// Read without the lock by the drop thread and the exit handler, so both are volatile;
        /// disposing is true only while Dispose(bool) runs.
        /// </summary>
        private volatile bool disposed;
        private volatile bool disposing;
        /// <summary>
        /// Background sweeper running DropExpiredSapBwClients; null when expiry is off or setup has
        /// not succeeded.
        /// </summary>
        private Thread dropClientsTask;

        #endregion

        #region "Constructors and Destructors"

        /// <summary>
        /// Default private constructor. Use <see cref="Initialize"/> to instantiate the SapBwClientManager.
        /// </summary>
        private SapBwClientManager()
        {
            // Read once at construction, so later changes to the setting do not affect a live
            // manager.
            this.operationTimeout = DefaultOperationTimeoutFromSetting;
            this.inProcessSabBwClient = Properties.Settings.Default.EnableInProcessClient;
            var tmpMaxIdleClientTime = Properties.Settings.Default.MaxClientIdleTime;
            // The setting is in minutes. A negative value falls back to 360 seconds, a value
            // within 0.02 of zero disables expiry, and anything else is rounded to whole seconds;
            // for example 2.5 minutes becomes 150 seconds and 0.01 becomes 0.
            if (tmpMaxIdleClientTime < 0)
            {
                this.maxIdleClientTime = 360;
            }
            else if (Math.Abs(tmpMaxIdleClientTime) < 0.02)
            {
                this.maxIdleClientTime = 0;
            }
            else
            {
                this.maxIdleClientTime = (int)Math.Round(tmpMaxIdleClientTime * 60);
            }

            // Upper-cased so that values like "bapi" or "Auto" match the cases below.
            var sapBwApi = Properties.Settings.Default.SapBwApi.ToUpperInvariant();
            switch (sapBwApi)
            {
                case "BAPI":
                    this.bapiInterfaceUsed = true;
                    this.queryInterface = QueryInterface.OlapBapi;
                    break;
                case "ODBO":
                    this.bapiInterfaceUsed = false;
                    this.queryInterface = QueryInterface.Odbo;
                    break;
                case "AUTO":
                    // AUTO picks BAPI only when DXP_NWRFCSDKLIB names a directory that holds
                    // sapnwrfc.dll; an unset, blank or wrong variable falls back to ODBO. Bitness
                    // is not checked here.
                    var sapNwRfcLibDirectory = Environment.GetEnvironmentVariable("DXP_NWRFCSDKLIB");
                    this.bapiInterfaceUsed = !string.IsNullOrWhiteSpace(sapNwRfcLibDirectory)
                        ? IsSapNwRfcLibDirectory(sapNwRfcLibDirectory)
                        : false;
                    this.queryInterface =
                        (this.bapiInterfaceUsed ? QueryInterface.OlapBapi : QueryInterface.Odbo);
                    break;
                // Any other value is logged and treated as ODBO rather than failing construction.
                default:
                    if (Logger.IsErrorEnabled)
                    {
                        Logger.Error($"The SAP BW API settting is illegal ({sapBwApi}). Using ODBO");
                    }

                    this.bapiInterfaceUsed = false;
                    this.queryInterface = QueryInterface.Odbo;
                    break;
            }

            // Ordinal and case-sensitive, so only the exact "FLATTENING" selects Flattening;
            // "flattening" or anything else gives OdboFlattening.
            this.queryExecutionMode = Properties.Settings.Default.QueryExecutionMode.Equals("FLATTENING", StringComparison.Ordinal)
                ? QueryExecutionModeEnum.Flattening
                : QueryExecutionModeEnum.OdboFlattening;
        }

        ///<summary>
        /// Destructor that ensures native resources (if any) owned by this pool are freed.
        ///</summary>
        ~SapBwClientManager()
        {
            // Runs only when Dispose() was never called, because Dispose() suppresses
            // finalization.
            this.Dispose(false);
        }

        #endregion

        #region "Public static properties"

        /// <summary>
        /// Operation timeout value.
        /// </summary>
        /// <value>Timeout in milliseconds</value>
        public static int DefaultOperationTimeout
        {
            get
            {
                // Before Initialize, or after Release, the value is read straight from settings,
                // so callers still get a timeout.
                return instance == null
                    ? DefaultOperationTimeoutFromSetting
                    : instance.operationTimeout;
            }
        }

        #endregion

        #region "Internal static Properties"

        /// <summary>
        /// Is the native BAPI SAP interface used?
        /// </summary>
        internal static bool BapiNativeInterface
        {
            get { return instance.bapiInterfaceUsed; }
        }

        internal static QueryInterface DefaultQueryInterface
        {
            get
            {
                // Locked because DefinePreferenceBasedSettings can rewrite queryInterface under
                // the same lock once preferences arrive.
                lock (instance.myLock)
                {
                    return instance.queryInterface;
                }
            }
        }

        internal static QueryExecutionModeEnum DefaultQueryExecutionMode
        {
            get { return instance.queryExecutionMode; }
        }

        internal static bool InitConstrainedDelegationByOpenConnection
        {
            get
            {
                // Constrained delegation is set up by opening a connection only when the client
                // runs out of process; with the in-process client this is always false.
                return Properties.Settings.Default.ConstrainedKerberos && !IsSabBwClientInProcess;
            }
        }

        internal static bool IsSabBwClientInProcess
        {
            get
            {
                return instance.inProcessSabBwClient;
            }
        }

        #endregion

        #region "Helper Methods"

        private static int DefaultOperationTimeoutFromSetting
        {
            // The setting is in minutes; for example 1.5 gives 1.5 × 60 × 1000 = 90000 ms.
            get { return (int)Math.Round(Properties.Settings.Default.OperationTimeout * 60 * 1000); }
        }

        #endregion

        #region "Public static methods"

        /// <summary>
        /// Dispose the connection pool and underlying resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Nothing is left for the finalizer to do after an explicit dispose.
            GC.SuppressFinalize(this);
        }
        #endregion

        #region "Internal Static Methods"

        internal static bool AcquireClientProxy(
            SapBwConnectionSettings connectionSettings,
            AdapterCredentialsValue authenticationSettings,
            out SapBwClientOperationProxy proxy,
            out DataAdapterMethodError error)
        {
            // Can block until a busy-client slot is free; see Acquire.
            return instance.Acquire(connectionSettings, authenticationSettings, out proxy, out error);
        }

        internal static void ReturnClientProxy(SapBwClientOperationProxy proxy)
        {
            if(proxy != null)
            {
                // The proxy is released first, then the client is marked idle, which frees its
                // semaphore slot if it was counted as busy. A null proxy is ignored, so callers
                // may pass the out value of a failed acquire.
                proxy.Release();
                instance.BecomeIdle(proxy.Client);
            }
        }

        internal static DataAdapterMethodError TestConnection(
            SapBwConnectionSettings connectionSettings,
            AdapterCredentialsValue credentials)
        {
            SapBwClientOperationProxy proxy;
            DataAdapterMethodError error;
            // On failure no proxy is held, so there is nothing to return.
            if(!AcquireClientProxy(connectionSettings, credentials, out proxy, out error))
            {
                return error;
            }
            try
            {
                SortedSet<string> catalogNames;
                bool ignoreProvidedAuthenticationToUseDefaultConnectionCredentials;
                // Catalog discovery serves only as a round-trip probe: the catalog names are
                // thrown away, and a null result means the connection works.
                return proxy.DiscoverCatalogs(connectionSettings, credentials, out catalogNames, out ignoreProvidedAuthenticationToUseDefaultConnectionCredentials, out error)
                    ? null
                    : error;
            }
            finally
            {
                // Returned in finally so that a throw from discovery cannot leak the busy slot.
                ReturnClientProxy(proxy);
            }
        }

        internal static void CacheMetadata(string connectionId, string catalogName, string cubeName, CubeMetadata metadata, SapBwClient client)
        {
            bool first;
            // TryAdd decides under the lock which caller stored the metadata first; only that
            // caller distributes it, so concurrent fetches of the same cube do not copy it twice.
            lock (instance.myLock)
            {
                first = instance.metadataCache.TryAdd(connectionId, catalogName, cubeName, metadata);
            }
            if (first)
            {
                // Done after the lock is released; DistributeMetadata takes the lock again itself.
                // The client that produced the metadata is skipped because it already has it.
                instance.DistributeMetadata(connectionId, catalogName, cubeName, metadata, client);
            }
        }

        internal static bool Initialize()
        {
            // The instance is created lazily, and the domain-unload hook makes sure clients are
            // released when the AppDomain goes away.
            if (instance == null)
            {
                instance = new SapBwClientManager();
                AppDomain.CurrentDomain.DomainUnload += (sender, e) => Release();
            }
            // Setup is tried again on each call while it has not yet succeeded, because
            // isSapBwApiInstalled stays false after a failure.
            if (!instance.SetUpClient())
                return false;
            ILoggerRepository loggerRepository = LogManager.GetRepository();
            // When the log4net configuration changes, the current SapBw logger levels are pushed
            // to every live client.
            loggerRepository.ConfigurationChanged += (sender, e) => ConfigureSapBwLoggers(DefaultOperationTimeout);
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

        internal static void DefineSettings(IDataAdapterExecutionContext executionContext)
        {
            // Does nothing before Initialize; preferences are read only once, see
            // DefinePreferenceBasedSettings.
            if (instance != null)
            {
                instance.DefinePreferenceBasedSettings(executionContext);
            }
        }

        /// <summary>
        /// Collects only loggers that have their own explicit level. Loggers that inherit a level
        /// return null and are left out, so the clients see only levels that were set directly.
        /// </summary>
        private static Dictionary<string, Level> GetSapBwLoggersConfiguration()
        {
            var configuration = new Dictionary<string, Level>();
            var loggers = LogManager.GetCurrentLoggers();
            foreach (var loggerWrapper in loggers)
            {
                var logger = loggerWrapper.Logger;
                if (!IsSapBwLogger(logger)) continue;
                var l = logger as Logger;
                var level = (l == null ? null : l.Level);
                if (level != null)
                {
                    configuration[logger.Name] = level;
                }
            }
            return configuration;
        }

        private static void ConfigureSapBwLoggers(int operationTimeout)
        {
            var configuration = GetSapBwLoggersConfiguration();

            // Copied to a local so that a concurrent Release setting the field to null cannot
            // cause a null dereference partway through.
            var manager = instance;
            if (manager == null)
            {
                return;
            }

            // The client sets are enumerated under myLock, so clients cannot be added or
            // removed while they are being configured.
            lock (manager.myLock)
            {
                foreach (var c in manager.idleClients)
                {
                    c.ConfigureNativeLogging(configuration, operationTimeout);
                }
                foreach (var c in manager.busyClients)
                {
                    c.ConfigureNativeLogging(configuration, operationTimeout);
                }
            }
        }

        private static bool IsSapBwLogger(ILogger logger)
        {
            const StringComparison comparison = StringComparison.OrdinalIgnoreCase;
            // Matches "SapBw" itself and its dotted children such as "sapbw.Query", ignoring case;
            // "SapBwExtra" does not match.
            return logger.Name.Equals("SapBw", comparison) || logger.Name.StartsWith("SapBw.", comparison);
        }

        /// <summary>
        /// Requires sapnwrfc.dll to exist, then compares its bitness with the current process. A
        /// mismatch or a failed check only logs a warning, so any directory that holds the file
        /// passes.
        /// </summary>
        private static bool IsValidSapNwRfcLibDirectory(string directory)
        {
            if (!IsSapNwRfcLibDirectory(directory)) return false;

            string[] files = { "sapnwrfc.dll" };
            // A 4-byte IntPtr means a 32-bit process, which needs a 32-bit DLL; a 64-bit process
            // warns when the DLL reads as 32-bit.
            if (Marshal.SizeOf<IntPtr>() == 4)
            {
                foreach (var theFile in files)
                {
                    var file = Path.Combine(directory, theFile);
                    try
                    {
                        if (Is32BitsDll(file)) continue;
                        if (Logger.IsWarnEnabled) Logger.Warn($"{file} does not seems to be a 32-bits DLL.");
                    }
                    catch (Exception x)
                    {
                        if (Logger.IsWarnEnabled) Logger.Warn($"Checking if {file} is a 32-bits DLL failed", x);
                    }
                }
            }
            else
            {
                foreach (var theFile in files)
                {
                    var file = Path.Combine(directory, theFile);
                    try
                    {
                        if (!Is32BitsDll(file)) continue;
                        if (Logger.IsWarnEnabled) Logger.Warn($"{file} does not seems to be a 64-bits DLL.");
                    }
                    catch (Exception x)
                    {
                        if (Logger.IsWarnEnabled) Logger.Warn($"Checking if {file} is a 64-bits DLL failed.", x);
                    }
                }
            }

            return true;
        }

        private static bool IsSapNwRfcLibDirectory(string directory)
        {
            string[] files = { "sapnwrfc.dll" };
            // All() over the file list means every listed file must exist; with the single entry,
            // this is just an existence check for sapnwrfc.dll.
            return files.Select(fileName => new FileInfo(Path.Combine(directory, fileName)))
                .All(fi => fi.Exists);
        }

        /// <summary>
        /// Reads the PE offset stored at 0x3C, checks the PE signature, then reads the COFF machine
        /// field that follows it. Opening a missing file or finding a bad signature throws, and
        /// callers catch that. Machine type 0 counts as 32-bit, and unlisted types count as not
        /// 32-bit.
        /// </summary>
        private static bool Is32BitsDll(string dllPath)
        {
            using (var fsSourceDll = new FileStream(dllPath, FileMode.Open, FileAccess.Read))
            {
                using (var br = new BinaryReader(fsSourceDll))
                {
                    var fileHeader = new byte[2];
                    // get the file offset of the PE Header
                    fsSourceDll.Seek(0x3C, SeekOrigin.Begin);
                    var offsetPEHeader = br.ReadInt32();
                    // seek to the start of the PE Header - the beginning of the fixed PE Header fields, and the location of Machine is a 4 byte signature.
                    // so skip the signature (4 bytes) and read the 2 bytes of Machine
                    fsSourceDll.Seek(offsetPEHeader, SeekOrigin.Begin);
                    var peHead = br.ReadUInt32();

                    // if not a PE file - return error
                    if (peHead != 0x00004550) // "PE\0\0", little-endian
                        throw new ArgumentException("Bad PE header: " + peHead);

                    var machineUint = br.ReadUInt16();
                    // Closed early since only these few bytes are needed; the using blocks still
                    // dispose the objects again, which is harmless.
                    br.Close();
                    fsSourceDll.Close();
                    if (Logger.IsDebugEnabled) Logger.Debug($"The COFF machine type is 0x{machineUint:x} for {dllPath}");

                    switch (machineUint)
                    {
                        case 0: return true; // IMAGE_FILE_MACHINE_UNKNOWN : compatible with any machine type.
                        // machine types treated as 32-bit
                        case 0x014c: return true; // IMAGE_FILE_MACHINE_I386
                        case 0x0169: return true; // IMAGE_FILE_MACHINE_WCEMIPSV2
                        case 0x01a2: return true; // IMAGE_FILE_MACHINE_SH3
                        case 0x01a3: return true; // IMAGE_FILE_MACHINE_SH3DSP
                        case 0x01a6: return true; // IMAGE_FILE_MACHINE_SH4
                        case 0x01c0: return true; // IMAGE_FILE_MACHINE_ARM
                        case 0x01c2: return true; // IMAGE_FILE_MACHINE_THUMB
                        case 0x01c4: return true; // IMAGE_FILE_MACHINE_ARMNT
                        case 0x01d3: return true; // IMAGE_FILE_MACHINE_AM33
                        case 0x01f0: return true; // IMAGE_FILE_MACHINE_POWERPC
                        case 0x01f1: return true; // IMAGE_FILE_MACHINE_POWERPCFP
                        case 0x0366: return true; // IMAGE_FILE_MACHINE_MIPSFPU
                        case 0x0ebc: return true; // IMAGE_FILE_MACHINE_EBC
                        case 0x5032: return true; // IMAGE_FILE_MACHINE_RISCV32
                        case 0x9041: return true; // IMAGE_FILE_MACHINE_M32R
                        // machine types not treated as 32-bit
                        case 0x0166: return false; // IMAGE_FILE_MACHINE_R4000
                        case 0x01a8: return false; // IMAGE_FILE_MACHINE_SH5
                        case 0x0200: return false; // IMAGE_FILE_MACHINE_IA64
                        case 0x5064: return false; // IMAGE_FILE_MACHINE_RISCV64
                        case 0x8664: return false; // IMAGE_FILE_MACHINE_AMD64  (K8)
                        case 0xaa64: return false; // IMAGE_FILE_MACHINE_ARM64
                        case 0x0266: return false; // IMAGE_FILE_MACHINE_MIPS16
                        case 0x0466: return false; // IMAGE_FILE_MACHINE_MIPSFPU16
                        case 0x5128: return false; // IMAGE_FILE_MACHINE_RISCV128
                        default:
                            if (Logger.IsDebugEnabled) Logger.Warn("Unknown machine type: " + machineUint);
                            return false;
                    }
                }
            }
        }

        /// <summary>
        /// Three results: true when the ProgID's CLSID leads to an InprocServer32 path whose file
        /// exists, false when any link in that chain is missing, and null when the lookup itself
        /// throws.
        /// </summary>
        private static bool? IsOdboDriverFound()
        {
            try
            {
                var clsid = Registry.GetValue(
                    @"HKEY_CLASSES_ROOT\MDrmSap.2\CLSID",
                    string.Empty,
                    null) as string;
                if (clsid == null)
                {
                    if (Logger.IsDebugEnabled) Logger.Debug("The registry entry for the ODBO driver is wrong");
                    return false;
                }
                // Each OpenSubKey may return null; the null-conditional chain turns any missing
                // level into a null key instead of an exception.
                var key = Registry.ClassesRoot.OpenSubKey("CLSID")?.OpenSubKey(clsid)?.OpenSubKey("InprocServer32");
                if (key == null)
                {
                    if (Logger.IsDebugEnabled) Logger.Debug($"The registry entry for the ODBO driver ({clsid}) is missing");
                    return false;
                }
                var odboDriverPath = key
                        .GetValue(string.Empty) as string;
                if (odboDriverPath == null)
                {
                    if (Logger.IsDebugEnabled) Logger.Debug("The path to the ODBO driver is missing");
                    return false;
                }
                var fi = new FileInfo(odboDriverPath);
                if(! fi.Exists)
                {
                    if (Logger.IsDebugEnabled) Logger.Debug($"The ODBO driver is missing ({odboDriverPath})");
                    return false;
                }
                return true;
            }
            catch (Exception x)
            {
                if (Logger.IsDebugEnabled) Logger.Debug("Unable to properly detect if the ODBO driver is found", x);
                return null;
            }
        }

        /// <summary>
        /// Walks HKLM SOFTWARE\WOW6432Node\Microsoft\VisualStudio and probes versions 14.0 and
        /// 12.0. It returns null if either probe failed, otherwise true when at least one is
        /// installed. The caller only uses the log output, not the return value.
        /// </summary>
        private static bool? ReportInstalledVcRedists()
        {
            try
            {
                string[] regPathVC = { "SOFTWARE", "WOW6432Node", "Microsoft", "VisualStudio" };
                RegistryKey key = Registry.LocalMachine;
                foreach (var e in regPathVC)
                {
                    // A missing level leaves key null; ReportVcRedistFound then reports false
                    // instead of throwing.
                    key = key?.OpenSubKey(e);
                }

                var foundVC14 = ReportVcRedistFound(key, "14.0");
                var foundVC12 = ReportVcRedistFound(key, "12.0");

                return ((foundVC14 == null) || (foundVC12 == null))
                        ? (bool?)null : foundVC14.Value || foundVC12.Value;
            }
            catch (Exception x)
            {
                if (Logger.IsDebugEnabled) Logger.Debug("Unable to properly detect if the Microsoft Visual C++ Redistributable pacakages are found", x);
                return null;
            }


        }

        /// <summary>
        /// Looks under the version key for VC\Runtimes\X64 and counts the runtime as present only
        /// when Major, Minor and Bld all exist. Rbld is logged but not required. A missing key path
        /// returns false, and a registry exception returns null.
        /// </summary>
        private static bool? ReportVcRedistFound(RegistryKey parent, string vsVersion)
        {
            string[] regPilePath = { "VC", "Runtimes", "X64" };
            try
            {
                RegistryKey key = parent?.OpenSubKey(vsVersion);
                foreach (var e in regPilePath)
                {
                    key = key?.OpenSubKey(e);
                }

                if (key == null)
                    return false;

                var major = key.GetValue("Major");
                var minor = key.GetValue("Minor");
                var bld = key.GetValue("Bld");
                var rbld = key.GetValue("Rbld");

                if (Logger.IsDebugEnabled) Logger.DebugFormat(CultureInfo.InvariantCulture,
                    "The registry values for VCREDIST {0} are - major: {1} minor: {2} bld:{3} rbld: {4}",
                    vsVersion, major, minor, bld, rbld);
                return major != null && minor != null && bld != null;
            }
            catch (Exception x)
            {
                if (Logger.IsDebugEnabled) Logger.Debug($"Unable to properly detect if the Microsoft Visual C++ Redistributable for Visual Studio {vsVersion} is found", x);
                return null;
            }
        }

        /// <summary>
        /// Opens one connection with the given settings, using the provider that matches the chosen
        /// interface, and drops it at once if it opened. Connection errors are only logged as
        /// warnings. An unknown settings type or response type throws. Acquire calls this when
        /// constrained delegation is on and no credentials were supplied.
        /// </summary>
        private static void InitializeSapApiByOpenConnection(SapBwConnectionSettings connectionSettings)
        {
            if (Logger.IsDebugEnabled) Logger.Debug("InitializeSapApiByOpenConnection: Create Connection initiated.");
            DataProvider dp;
            if (!SapBwClientManager.BapiNativeInterface)
            {
                dp = new Internal.Olap.Odbo.OdboProvider();
            }
            else
            {
                dp = new Internal.Olap.Bapi.BapiProvider();
            }

            var authenticationSettings = new AuthenticationSettings(true, string.Empty, string.Empty);

            Response response; 

            switch (connectionSettings)
            {
                case SapBwApplicationServerConnectionSettings settings:
                    {
                        var connectionRequest = new OpenApplicationServerConnectionRequest(
                            serverAddress: settings.ServerAddress,
                            client: settings.Client,
                            systemNumber: settings.SystemNumber,
                            sncPartnerName: settings.SncPartnerName,
                            language: settings.Language,
                            authenticationSettings: authenticationSettings,
                            operationTimeout: settings.OperationTimeout);
                        // A default token cannot be cancelled, so the open runs until it succeeds,
                        // fails, or reaches the request's operation timeout.
                        response = dp.OpenConnection(connectionRequest, new System.Threading.CancellationToken());
                        break;
                    }
                case SapBwLoadBalancerConnectionSettings settings:
                    {
                        var connectionRequest = new OpenLoadBalancedConnectionRequest(
                            hostAddress: settings.HostAddress,
                            group: settings.Group,
                            messageServer: null,
                            client: settings.Client,
                            systemId: settings.SystemId,
                            language: settings.Language,
                            sncPartnerName: settings.SncPartnerName,
                            authenticationSettings: authenticationSettings,
                            operationTimeout: settings.OperationTimeout);
                        response = dp.OpenConnection(connectionRequest, new System.Threading.CancellationToken());
                        break;
                    }
                default:
                    throw new ArgumentException("Illegal Connection Type in switch: " + connectionSettings.ConnectionType);
            }
            switch (response)
            {
                case OpenedConnectionResponse connectionResponse:
                    // Only this warm-up open matters; the handle is dropped at once so no
                    // connection is left behind.
                    dp.DropConnection(connectionResponse.ConnectionHandle);
                    if (Logger.IsDebugEnabled) Logger.Debug("InitializeSapApiByOpenConnection: Create Connection done.");
                    break;
                case ErrorResponse errorResponse:
                    if (errorResponse.Category == ErrorCategory.CommunicationFailure)
                        Logger.Warn($"InitializeSapApiByOpenConnection: Error Code: {errorResponse.ErrorCode}; Message: {errorResponse.ErrorMessage}");
                    else
                        Logger.Warn($"InitializeSapApiByOpenConnection: Error {errorResponse.ErrorMessage}");
                    break;
                default:
                    throw new ArgumentException("Illegal type for the Open Connection response:" + response);
            }
        }


        /// <summary>
        /// With ODBO the check passes even when the driver looks missing, and that case is only
        /// warned about. With BAPI, DXP_NWRFCSDKLIB is tried first, and then every PATH entry is
        /// tried. Logs an error and returns false when no usable NW RFC directory is found.
        /// </summary>
        private bool CheckEnvironment()
        {
            var pathEnvVariable = Environment.GetEnvironmentVariable("PATH");

            var dxpNwRfcSdkLib = Environment.GetEnvironmentVariable("DXP_NWRFCSDKLIB");
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"SAP BW API setting: {Properties.Settings.Default.SapBwApi}");
                Logger.Debug($"PATH={pathEnvVariable}");
                Logger.Debug($"DXP_NWRFCSDKLIB={dxpNwRfcSdkLib}");
                Logger.Debug($"Expected SAP BW API: {(this.bapiInterfaceUsed ? "BAPI" : "ODBO")}");
            }
            if (!this.bapiInterfaceUsed)
            {
                bool? found = IsOdboDriverFound();
                if (found.HasValue && !found.Value && Logger.IsWarnEnabled)
                    Logger.Warn("It looks as if the SAP ODBO installer did not properly install the driver.");
                if (Logger.IsDebugEnabled) Logger.Debug("The SAP BW environment check passed for ODBO.");
                return true;
            }

            // Split on ';' only. A missing PATH gives an empty array, so the later PATH scan finds
            // nothing.
            var pathEntries = pathEnvVariable == null
                ? new string[0]
                : pathEnvVariable.Split(new[] { ';' });
            if (!string.IsNullOrWhiteSpace(dxpNwRfcSdkLib))
            {
                if (IsValidSapNwRfcLibDirectory(dxpNwRfcSdkLib))
                {
                    // For the in-process client or constrained delegation, the DXP_NWRFCSDKLIB
                    // directory must also appear in PATH exactly, ignoring case; otherwise being a
                    // valid directory is enough. For example, C:\rfc in the variable but not in
                    // PATH, with in-process on, gives false and falls through to the PATH scan.
                    var checkPath =
                            InitConstrainedDelegationByOpenConnection || IsSabBwClientInProcess
                            ? pathEntries.Any(p => p.Equals(dxpNwRfcSdkLib, StringComparison.OrdinalIgnoreCase))
                            : true;

                    if (!checkPath && Logger.IsDebugEnabled)
                    {
                        var sapBwClientName = InitConstrainedDelegationByOpenConnection ? "Constrained delegation" : "In-process SAP BW Client";
                        Logger.Debug($"{sapBwClientName}: The DXP_NWRFCSDKLIB environment variable is not in the path. Continues with path contents check");
                    }

                    if (checkPath)
                    {
                        // Only logs what it finds about the runtimes; the result does not affect
                        // the outcome.
                        ReportInstalledVcRedists();
                        if (Logger.IsDebugEnabled) Logger.Debug("The SAP BW environment check passed for BAPI.");
                        return true;
                    }
                }
                else if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("The DXP_NWRFCSDKLIB environment variable is not a directory that contains SAP NW RFC files.");
                }
            }

            // Fallback for every case that did not return above: any PATH entry that holds
            // sapnwrfc.dll is accepted.
            if (pathEntries.Any(IsValidSapNwRfcLibDirectory))
            {
                if (Logger.IsDebugEnabled) Logger.Debug("The SAP BW environment check passed for BAPI.");
                return true;
            }
            // graceful handling
            if (InitConstrainedDelegationByOpenConnection || IsSabBwClientInProcess)
            {
                var sapBwClientName = InitConstrainedDelegationByOpenConnection ? "Constrained delegation" : "In-process SAP BW Client";
                Logger.Error($"{sapBwClientName}: The PATH environment variable does not contain a path to a SAP NW RFC directory.");
            }
            else
            {
                Logger.Error("The DXP_NWRFCSDKLIB environment variable is missing or incorrect and the PATH environment variable does not contain a path to a SAP NW RFC directory.");
            }
            return false;
        }

        /// <summary>
        /// Runs the whole setup only while isSapBwApiInstalled is false, so a second call after
        /// success just returns true. Order: environment check, then provider init and log hookup
        /// for the in-process or constrained modes, then SapBwClient.SetUp, and only then the
        /// semaphore and drop thread. Acquire depends on the semaphore, so it must not run before
        /// this succeeds.
        /// </summary>
        private bool SetUpClient()
        {
            if (!this.isSapBwApiInstalled && this.CheckEnvironment())
            {
                if (InitConstrainedDelegationByOpenConnection || IsSabBwClientInProcess)
                {
                    DataProvider rfcDataProvider;
                    if (!SapBwClientManager.BapiNativeInterface)
                    {
                        rfcDataProvider = new Internal.Olap.Odbo.OdboProvider();
                    }
                    else
                    {
                        rfcDataProvider = new Internal.Olap.Bapi.BapiProvider();
                    }

                    // Initialization of the native interface is done here only when it runs in
                    // this process, either for the in-process client or for constrained delegation
                    // by opening a connection.
                    if (!rfcDataProvider.Initialize())
                    {
                        var sapBwClientName = InitConstrainedDelegationByOpenConnection ? "Constrained delegation" : "In-process SAP BW Client";
                        Logger.Error($"{sapBwClientName}: The initialization of the SAP interface failed");
                        // Still false here, so Initialize reports failure and a later Initialize
                        // will try setup again.
                        return this.isSapBwApiInstalled;
                    }

                    if (Logger.IsDebugEnabled)
                    {
                        var sapBwClientName = InitConstrainedDelegationByOpenConnection ? "Constrained delegation" : "In-process SAP BW Client";
                        Logger.Debug($"{sapBwClientName}: The API initialization was successful");
                    }
                    // Routes log entries from the native layer into this class's logger under the
                    // "InProcess" source name; debug output is enabled only if this logger has
                    // debug on at setup time.
                    Internal.Olap.Log.Logger.Initialize("InProcess",
                        Logger.IsDebugEnabled,
                        logEntry => CommonMethods.Log(logEntry, typeof(SapBwClient), Logger));

                    if (IsSabBwClientInProcess)
                    {
                        // Global settings and the provider's log callback are set only for the
                        // in-process client, not for constrained delegation alone.
                        GlobalSettings.Initialize();
                        if (!rfcDataProvider.SetLogMethod((loggerName, logLevel, message) =>
                            {
                                var logEntry = new LogEntry("InProcess",
                                loggerName, logLevel, message);
                                CommonMethods.Log(logEntry, typeof(SapBwClient), Logger);
                            }))
                        {
                            Logger.Error("Unable to set log method");
                        }
                    }
                }
                if (SapBwClient.SetUp())
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug($"Settings - Max Clients:{Properties.Settings.Default.MaxProcesses}");
                        Logger.Debug($"Settings - Max Proxies{Properties.Settings.Default.MaxProxies}");
                        Logger.Debug($"Settings - Operation retries:{Properties.Settings.Default.OperationRetries}");
                        Logger.Debug($"Settings - Connect Timeout:{Properties.Settings.Default.ConnectTimeout} ms");
                        Logger.Debug($"Settings - Retry Wait:{Properties.Settings.Default.RetryWait} ms");
                        Logger.Debug($"Settings - Max Client Idle:{Properties.Settings.Default.MaxClientIdleTime} min ({new TimeSpan(this.maxIdleClientTime * TimeSpan.TicksPerSecond)})");
                        Logger.Debug($"Settings - Client Expiry Sleep Time:{Properties.Settings.Default.DropClientsSleepTime} ms");
                        Logger.Debug($"Settings - Client Expiry Loop Count:{Properties.Settings.Default.DropClientLoopCount}");
                        Logger.Debug($"Settings - Impersonation:{Properties.Settings.Default.Impersonation}");
                        Logger.Debug($"Current user is {WindowsIdentity.GetCurrent().Name}");
                    }

                    var maxClientProcesses = Properties.Settings.Default.MaxProcesses;
                    // Initial count equals maximum, so all MaxProcesses slots start free.
                    this.idleProcessesLeft = new Semaphore(maxClientProcesses, maxClientProcesses);
                    // Set only after the semaphore exists, so Dispose disposes clients only once
                    // setup has fully succeeded.
                    this.isSapBwApiInstalled = true;

                    // A background thread does not keep the process alive; it stops when Dispose
                    // interrupts it or sets the disposing flag.
                    if (this.maxIdleClientTime > 0)
                    {
                        this.dropClientsTask = new Thread(this.DropExpiredSapBwClients)
                        {
                            IsBackground = true
                        };
                        this.dropClientsTask.Start();
                    }
                }
            }

            return this.isSapBwApiInstalled;
        }

        /// <summary>
        /// The first call that finds preferences wins and later calls return early. If no
        /// IAdapterPreferences service exists, preferences stays null and a later call tries again.
        /// The interface becomes RsrMdx only when BAPI is in use and the RsrMdx preference is set.
        /// </summary>
        private void DefinePreferenceBasedSettings(IDataAdapterExecutionContext executionContext)
        {
            lock (this.myLock)
            {
                if (this.preferences != null)
                {
                    return;
                }

                var adapterPreferences =
                    executionContext.GetService<IAdapterPreferences>();
                if (adapterPreferences != null)
                {
                    this.preferences =
                        (SapBwPreferences)adapterPreferences.GetPreference(typeof(SapBwPreferences));
                    this.queryInterface =
                        this.bapiInterfaceUsed
                            ? (this.preferences.RsrMdx ? QueryInterface.RsrMdx : QueryInterface.OlapBapi)
                            : QueryInterface.Odbo;
                    if (Logger.IsDebugEnabled)
                    {
                        string queryInterfaceString;
                        switch (this.queryInterface)
                        {
                            case QueryInterface.OlapBapi:
                                queryInterfaceString = "OLAP BAPI";
                                break;
                            case QueryInterface.RsrMdx:
                                queryInterfaceString = "BAPI using RSR_MDX... function modules";
                                break;
                            case QueryInterface.Odbo:
                                queryInterfaceString = "ODBO";
                                break;
                            default:
                                queryInterfaceString = "?";
                                break;
                        }
                        Logger.Debug("SAP BW Query Interface (using preference): " + queryInterfaceString);
                    }
                }
            }
        }

        /// <summary>
        /// Raised when a client's process exits. During dispose it is ignored, because
        /// DisposeClients is already tearing every client down. Otherwise the client is unlinked
        /// under the lock and, if it was busy, its slot is freed.
        /// </summary>
        private void HandleExitedClient(object sender, EventArgs e)
        {
            if (this.disposed || this.disposing)
                return;
            var client = sender as SapBwClient;
            if (client != null)
            {
                lock (this.myLock)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug($"SapBwClient#{client.ClientId} has exited. Removing it from internal structures.");
                    }
                    this.UnsafeRemove(client);
                }
            }
        }

        /// <summary>
        /// Blocks without a timeout until a slot is free, so at most MaxProcesses clients are busy
        /// at once. It then reuses the first idle client for the same connection id that still
        /// yields a proxy. Any idle client that fails is exited and dropped, and if none works a
        /// new client is created, seeded and registered. Every failure path gives the slot back. On
        /// success the caller owns the slot until ReturnClientProxy.
        /// </summary>
        private bool Acquire(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings,
                             out SapBwClientOperationProxy proxy, out DataAdapterMethodError error)
        {
            var connectionId = SapBwClient.GetConnectionId(connectionSettings, authenticationSettings);
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"SapBwClientManager.Acquire({connectionId}) waits");
            }
            this.idleProcessesLeft.WaitOne();
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"SapBwClientManager.Acquire({connectionId}) entered");
            }
            // A throw before the slot is kept or given back (a client or proxy that fails to
            // start or open) must still free the slot, or every later caller blocks.
            SapBwClient busyClient = null;
            SapBwClient newClient = null;
            bool slotSettled = false;
            try
            {
                // Locks instance.myLock, which is this same object's lock while the singleton is
                // in use.
                lock (instance.myLock)
                {
                    // First try to find a suitable and an idle client.
                    var removedIdleClients = new List<SapBwClient>();
                    HashSet<SapBwClient> availableClients;
                    var foundAvailableClients = this.clientsMap.TryGetValue(connectionId, out availableClients);
                    if (foundAvailableClients)
                    {
                        // The set is only read here; failed clients are collected and removed
                        // after the loop, because changing a HashSet while enumerating it throws.
                        foreach (var client in availableClients)
                        {
                            if (this.idleClients.Contains(client))
                            {
                                // Marked busy before the proxy attempt, so the catch block below
                                // can return it to idle if AcquireProxy throws.
                                this.BecomeBusy(client);
                                busyClient = client;
                                if (client.IsValid &&
                                    client.AcquireProxy(connectionSettings, authenticationSettings, out proxy, out error))
                                {
                                    // Expiry counts from the last acquisition, but the drop thread
                                    // only looks at idle clients, so a long-running busy client is
                                    // never expired while busy.
                                    client.ExpiryTime = DateTime.Now.AddSeconds(this.maxIdleClientTime);
                                    if (Logger.IsDebugEnabled) Logger.Debug($"SapBwClient#{client.ClientId} expires {client.ExpiryTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.CurrentCulture)}");
                                    slotSettled = true;
                                    return true;
                                }
                                // Automatically kill the process and spin up a new one when there is a connection error.
                                this.busyClients.Remove(client);
                                this.idleClients.Remove(client);
                                busyClient = null;
                                removedIdleClients.Add(client);
                            }
                        }
                        foreach (var client in removedIdleClients)
                        {
                            availableClients.Remove(client);
                            if (client.IsValid)
                            {
                                // Unsubscribed before Exit so that the exit event does not run
                                // UnsafeRemove and free a slot for a client that is no longer
                                // tracked.
                                client.OnExitedClient -= this.HandleExitedClient;
                                client.Exit();
                            }
                        }
                    }
                    // Null credentials together with constrained delegation trigger a warm-up
                    // connection before the new client is created.
                    if (InitConstrainedDelegationByOpenConnection && authenticationSettings == null)
                    {
                        InitializeSapApiByOpenConnection(connectionSettings);
                    }
                    // We must create our own client if there are no other suitable ones.
                    var client2 = SapBwClient.Create(connectionSettings.OperationTimeout);
                    newClient = client2;
                    if (client2 == null || !client2.ConfigureNativeLogging(
                                                    GetSapBwLoggersConfiguration(),
                                                    connectionSettings.OperationTimeout) ||
                        !client2.PropagateSettings())
                    {
                        slotSettled = true;
                        if (client2 != null)
                        {
                            client2.Dispose();
                        }
                        try
                        {
                            this.idleProcessesLeft.Release();
                        }
                        catch (SemaphoreFullException ex)
                        {
                            Logger.Warn("Acquire: idleProcessesLeft is full", ex);
                        }
                        proxy = null;
                        error = DataAdapterMethodError.CreateUnknownExternalError(Properties.Resources.FailedToCreateSapBwClientProcess);
                        return false;
                    }

                    // The expiry is set now, while the client is busy; only once it turns idle can
                    // the drop thread act on it.
                    client2.ExpiryTime = DateTime.Now.AddSeconds(this.maxIdleClientTime);
                    if (Logger.IsDebugEnabled) Logger.Debug($"SapBwClient#{client2.ClientId} expires {client2.ExpiryTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.CurrentCulture)}");
                    // Let's acquire a proxy
                    if (!client2.AcquireProxy(connectionSettings, authenticationSettings,
                                              out proxy, out error))
                    {
                        slotSettled = true;
                        try
                        {
                            this.idleProcessesLeft.Release();
                        }
                        catch (SemaphoreFullException ex)
                        {
                            Logger.Warn($"Acquire: idleProcessesLeft is full for SapBwClient#{client2.ClientId}", ex);
                        }
                        // The client was never registered in the map or the sets, so disposing it
                        // is the only cleanup needed.
                        client2.Dispose();
                        return false;
                    }
                    // Populate the new client with the known metadata
                    foreach (var metadata in this.metadataCache.MetadataFor(connectionId))
                    {
                        client2.CacheMetadata(connectionId, metadata.CatalogName, metadata.CubeName, metadata);
                    }
                    // Store the newly created client for future re-use.
                    if (!foundAvailableClients)
                    {
                        availableClients = new HashSet<SapBwClient>();
                        this.clientsMap[connectionId] = availableClients;
                    }
                    availableClients.Add(client2);
                    this.busyClients.Add(client2);
                    // Subscribed only after the client is registered, so the exit handler always
                    // finds it in the structures it removes it from.
                    client2.OnExitedClient += this.HandleExitedClient;
                    // Hand proxy to the caller.
                    slotSettled = true;
                    return true;
                }
            }
            catch
            {
                // Reached only by exceptions. If an idle client was taken, BecomeIdle puts it back
                // and frees the slot because it is in busyClients; otherwise any half-built client
                // is disposed and the slot is released directly. The exception is then rethrown.
                if (!slotSettled)
                {
                    if (busyClient != null)
                    {
                        // Back to idle, which also releases the slot.
                        this.BecomeIdle(busyClient);
                    }
                    else
                    {
                        newClient?.Dispose();
                        this.idleProcessesLeft.Release();
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Copies one cube's metadata to every other client registered for the connection id;
        /// nothing happens when the id has no clients.
        /// </summary>
        private void DistributeMetadata(string connectionId, string catalogName, string cubeName, CubeMetadata metadata, SapBwClient excludeClient)
        {
            lock (this.myLock)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Distribute metadata for [{catalogName}].[{cubeName}]@{connectionId} excluding SapBwClient#{excludeClient.ClientId}");
                }
                HashSet<SapBwClient> availableClients;
                if (!this.clientsMap.TryGetValue(connectionId, out availableClients))
                {
                    return;
                }
                foreach (var client in availableClients)
                {
                    if (client == excludeClient)
                    {
                        continue;
                    }
                    client.CacheMetadata(connectionId, catalogName, cubeName, metadata);
                }
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Distribute metadata for [{catalogName}].[{cubeName}]@{connectionId} excluding SapBwClient#{excludeClient.ClientId} done.");
                }
            }
        }

        /// <summary>
        /// Loops until dispose: it sleeps for loop count × sleep time, then exits and disposes
        /// every idle client whose expiry has passed. For example, 5000 ms × 12 gives a sweep about
        /// every 60 seconds. Waking after each short sleep lets it notice the dispose flags
        /// quickly.
        /// </summary>
        private void DropExpiredSapBwClients()
        {
            int dropClientSleepTime = Properties.Settings.Default.DropClientsSleepTime;
            if (dropClientSleepTime <= 0)
            {
                dropClientSleepTime = 5000;
            }
            // At least one sleep per sweep, even if the setting is zero or negative.
            int maxCounter = Math.Max(Properties.Settings.Default.DropClientLoopCount, 1);

            if (Logger.IsDebugEnabled) {
                TimeSpan duration;
                try
                { 
                    // The cast to long keeps the product from overflowing int; the catch covers a
                    // result that is too large for TimeSpan and only affects this log line.
                    duration = new TimeSpan((long)dropClientSleepTime * maxCounter * TimeSpan.TicksPerMillisecond);
                } 
                catch (Exception e)
                {
                    duration = new TimeSpan(0);
                    Logger.Error("DropExpiredSapBwClients: Exception", e);
                }
                Logger.Debug( $"DropExpiredSapBwClients: counter = {maxCounter.ToString()} Sleep {dropClientSleepTime.ToString()} Duration: {duration.ToString()}" );
            }
            while (true)
            {
                if (Logger.IsDebugEnabled) Logger.Debug("Drop Expired Clients task is waiting");

                for ( int counter = 0; counter< maxCounter; counter++ )
                {
                    try
                    {
                        Thread.Sleep(dropClientSleepTime);
                    }
                    catch (ThreadInterruptedException)
                    {
                        // Dispose interrupts this thread, and the interruption surfaces here as
                        // ThreadInterruptedException, which ends the loop.
                        return;
                    }
                    catch (ThreadAbortException)
                    {
                        return;
                    }
                    catch (Exception e)
                    {
                        Logger.Error("DropExpiredSapBwClients: Exception caught.", e);
                    }
                    if (this.disposed || this.disposing)
                        return;
                }
                if (Logger.IsDebugEnabled) Logger.Debug("Drop Expired Clients task is running");
                // Find all the idle clients that are already expired.
                var now = DateTime.Now;
                List<SapBwClient> clientsThatExpire;
                lock (instance.myLock)
                {
                    // Only idle clients are checked. Busy clients keep running even if their
                    // expiry time has passed, until they are returned and checked again.
                    clientsThatExpire = this.idleClients.Where(client => now > client.ExpiryTime).ToList();
                    // Left them go. It will force new connections to be created, all should be valid.
                    foreach (var client in clientsThatExpire)
                    {
                        this.idleClients.Remove(client);
                        var clientMapKeysReleased = new List<string>();
                        // Removes the client from every connection set it is in and collects ids
                        // whose sets become empty; they are removed afterwards, because changing
                        // the dictionary while enumerating it throws.
                        foreach (var availableClientsEntry in this.clientsMap)
                        {
                            if (availableClientsEntry.Value.Remove(client) &&
                                availableClientsEntry.Value.Count == 0)
                            {
                                clientMapKeysReleased.Add(availableClientsEntry.Key);
                            }
                        }
                        foreach (var key in clientMapKeysReleased)
                        {
                            this.clientsMap.Remove(key);
                        }
                    }
                }
                // But we can tell them to exit. They are safe to exit.
                foreach (var client in clientsThatExpire)
                {
                    if (Logger.IsDebugEnabled) Logger.Debug($"The SapBwClient#{client.ClientId} has expired");
                    // Exit and Dispose run outside the lock so that shutting down a client process
                    // does not block Acquire. Unsubscribing first keeps HandleExitedClient from
                    // acting on a client that is already unlinked.
                    client.OnExitedClient -= this.HandleExitedClient;
                    client.Exit();
                    client.Dispose();
                }
            }
        }

        /// <summary>
        /// Call back from the proxy when it is released (<see cref="SapBwClientOperationProxy.Release()" />).
        /// This tells the SapBwClientManager that the client is idle.
        /// Any thread awaiting a client for invocation will be released.
        /// </summary>
        /// <param name="client">The client</param>
        private void BecomeIdle(SapBwClient client)
        {
            // Always adds the client to the idle set, but releases a slot only when it was removed
            // from busyClients, so returning the same client twice frees its slot once. A full
            // semaphore is tolerated for a client whose process has exited and is rethrown
            // otherwise.
            lock (this.myLock)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"SapBwClient#{client.ClientId}: becomes idle");
                }
                var wasBusy = this.busyClients.Remove(client);
                this.idleClients.Add(client);
                if (!wasBusy) return;
                try
                {
                    this.idleProcessesLeft.Release();
                }
                catch (SemaphoreFullException x)
                {
                    if (client.IsExited)
                    {
                        Logger.Debug($"BecomeIdle: idleProcessesLeft is full for SapBwClient#{client.ClientId} (exited process)");
                    }
                    else
                    {
                        Logger.Error($"BecomeIdle: idleProcessesLeft is full for SapBwClient#{client.ClientId}", x);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Call back when a client is taken into use.
        /// This tells the SapBwClientManager that the client is busy.
        /// </summary>
        /// <param name="client">The client</param>
        private void BecomeBusy(SapBwClient client)
        {
            // Does not touch the semaphore; Acquire has already taken the slot before calling
            // this.
            lock (this.myLock)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"SapBwClient#{client.ClientId}: becomes busy");
                }
                this.idleClients.Remove(client);
                this.busyClients.Add(client);
            }
        }

        /// <summary>
        /// Must be called with myLock held. It unlinks the client from the idle set, the busy set
        /// and every connection set, and frees a slot only if the client was busy.
        /// </summary>
        private void UnsafeRemove(SapBwClient client)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Removing SapBwClient#{client.ClientId} from internal structures.");
            }
            // Tell the SapBwClintManager that the client is no more.
            this.idleClients.Remove(client);
            if (this.busyClients.Remove(client))
            {
                try
                {
                    this.idleProcessesLeft.Release();
                }
                catch (SemaphoreFullException x)
                {
                    Logger.Error($"UnsafeRemove: idleProcessesLeft is full for SapBwClient#{client.ClientId}", x);
                    throw;
                }
            }
            // Tell the SapBwClientManager to not accept it any more.
            var clientMapKeysReleased = new List<string>();
            // Empty keys are collected first and removed after the loop, because removing
            // dictionary entries during enumeration throws.
            foreach (var availableClientsEntry in this.clientsMap)
            {
                if (availableClientsEntry.Value.Any(c => client == c))
                {
                    availableClientsEntry.Value.Remove(client);
                    if (availableClientsEntry.Value.Count == 0)
                    {
                        clientMapKeysReleased.Add(availableClientsEntry.Key);
                    }
                }
            }
            foreach (var key in clientMapKeysReleased)
            {
                this.clientsMap.Remove(key);
            }
        }

        /// <summary>
        /// Dispose the connection pool and underlying resources.
        /// </summary>
        /// <param name="isDisposing">True if disposing explicitly by user code.</param>
        private void Dispose(bool isDisposing)
        {
            // A second call returns at once because disposed is already set. The disposing flag
            // makes the drop thread and the exit handler stop touching shared state while teardown
            // runs.
            if (Logger.IsDebugEnabled) Logger.Debug($"Disposing SAP BW Clients({isDisposing})");

            if (this.disposed)
                return;

            this.disposing = true;

            this.preferences = null;

            if (this.dropClientsTask != null)
            {
                try
                {
                    // Interrupt wakes the thread from Thread.Sleep, and the thread then returns;
                    // the thread is not joined.
                    this.dropClientsTask.Interrupt();
                    this.dropClientsTask = null;
                }
                catch (Exception e)
                {
                    Logger.Warn("Error when interrupting the Drop Connections thread", e);
                }
            }

            // Disposed before the clients; the exit handler is unsubscribed in DisposeClients, and
            // while the disposing flag is set the handler ignores exits, so it does not touch the
            // disposed semaphore.
            if (this.idleProcessesLeft != null)
            {
                this.idleProcessesLeft.Dispose();
            }

            // Clients exist only after setup succeeded, so the client teardown is skipped
            // otherwise.
            if (this.isSapBwApiInstalled)
            {
                this.DisposeClients();
            }

            this.disposed = true;
            this.disposing = false;
        }

        /// <summary>
        /// Exits and disposes every client in every connection set, idle or busy, unsubscribing
        /// each one first so its exit does not trigger UnsafeRemove. The sets themselves are left
        /// as they are.
        /// </summary>
        private void DisposeClients()
        {
            foreach (var availableClientsEntry in this.clientsMap)
            {
                foreach (var client in availableClientsEntry.Value)
                {
                    client.OnExitedClient -= this.HandleExitedClient;
                    client.Exit();
                    client.Dispose();
                }
            }
        }
        #endregion
    }
}
