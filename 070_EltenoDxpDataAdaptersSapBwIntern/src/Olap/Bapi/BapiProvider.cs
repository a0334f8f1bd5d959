/*
 * Adapts the SAP BW native library to the DataProvider contract. Initialize loads the library, and
 * ApiVersion and IsApiInstalled report on that load through the saved initialized flag and error
 * code. Each connection opened through the native calls is kept in connectionHandlesMap under its
 * pointer value as a long. That long is the only thing handed back to callers: each later request
 * that names a connection looks it up there, and DropConnection removes and disposes it. Request
 * methods turn empty strings into null, call one native function, release native handles in
 * finally blocks, and copy native results into Transfer objects or into error responses built by
 * CreateErrorResponse. MDX results are streamed later by WriteQueryResult in a compact binary
 * layout.
 */
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Cxx;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Log;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Properties;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Bapi
{
    /// <summary>
    /// This class implements the <see cref="DataProvider"/> for Sap BW using BAPI's.
    /// </summary>
    internal class BapiProvider : DataProvider
    {
        #region Fields
        /// <summary>
        /// Keeps track of whether the library has been successfully loaded.
        /// </summary>
        private bool initialized = false;

        /// <summary>
        /// The error code saved from when <see cref="Initialize"/> was called.
        /// </summary>
        private int initErrorCode;

        /// <summary>
        /// Handles to open connections.
        /// </summary>
        private readonly HandleMappings<ConnectionHandle> connectionHandlesMap = new HandleMappings<ConnectionHandle>();
        #endregion

        #region DataProvider overrides
        /// <summary>
        /// Reports either why the native library failed to load, using the error code kept by
        /// Initialize, or the version text the library returns together with the bitness of the
        /// running process. A failed version call yields a message carrying the Win32 error code
        /// instead of throwing.
        /// </summary>
        internal override string ApiVersion
        {
            get
            {
                // No native call is attempted before a successful load. If Initialize was never
                // called, initErrorCode still holds its default of zero.
                if (!this.initialized)
                {
                    return string.Format(CultureInfo.CurrentCulture, Resources.FailedToInstallBapiError, this.initErrorCode);
                }

                // The bitness comes from NativeMethods, not from the version text, and is appended
                // to both the success and the failure message.
                int processorBits = NativeMethods.Instance.Is64BitsArchitecture ? 64 : 32;
                // The capacity here and the length passed on the next call are the same 1024, so
                // the native side is told exactly how much room the builder has; changing one
                // means changing both.
                StringBuilder sb = new StringBuilder(1024);
                int win32err;
                // Success comes back as the bool; the Win32 error code in the out value is only
                // used by the failure message.
                if (!NativeMethods.Instance.GetSapBwApiVersion(sb, 1024, out win32err))
                {
                    return string.Format(CultureInfo.CurrentCulture, Resources.SapNwRfcSdkVersionError, win32err, processorBits);
                }
                return string.Format(CultureInfo.CurrentCulture, Resources.SapNwRfcSdkVesion, sb, processorBits);
            }
        }

        /// <summary>
        /// This provider adds nothing to the environment report.
        /// </summary>
        internal override string EnvironmentReportAddendum
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Stores both the load outcome and the load error code, which ApiVersion and
        /// IsApiInstalled read later. The native API initialization runs only after a successful
        /// load, so on failure no native entry point is touched.
        /// </summary>
        internal override bool Initialize()
        {
            this.initialized = NativeLibrary.TryLoad(out this.initErrorCode);

            if (this.initialized)
            {
                NativeMethods.Instance.InitializeSapBwApi();
            }

            return this.initialized;
        }

        /// <summary>
        /// Hands already serialized metadata for a catalog and cube to the native cache of an open
        /// connection. An unknown connection identifier is only logged, and the call then returns
        /// without a response or exception, unlike the request methods that return an internal
        /// error response.
        /// </summary>
        internal override void CacheMetadata(CacheMetadataRequest request)
        {
            // Find the connection handle
            if (!this.connectionHandlesMap.TryGetValue(request.ConnectionHandle, out ConnectionHandle connectionHandle))
            {
                // The request has nothing to return, so logging is the only trace of a stale
                // identifier.
                Logger.Error("The connection handle " + request.ConnectionHandle + " did not exists");
                return;
            }

            // Use null instead of the empty string
            var catalogName = String.IsNullOrEmpty(request.CatalogName) ? null : request.CatalogName;
            // An empty string and a null name reach the native call identically; every request
            // method in this class applies the same rule to its name arguments.
            var cubeName = String.IsNullOrEmpty(request.CubeName) ? null : request.CubeName;

            // Execute request
            var serializedMetadata = request.SerializedMetadata;
            NativeMethods.Instance.CacheSapBwMetadata(connectionHandle, catalogName, cubeName, serializedMetadata);
        }

        /// <summary>
        /// Only the idle time is forwarded, and no connection handle goes with it, so it applies to
        /// the native layer as a whole. OpenConnection passes null for its own idle timeout
        /// argument.
        /// </summary>
        internal override void SettingsDefined(SettingsDefinedRequest request)
        {
            NativeMethods.Instance.DefineSapBwSettings(request.ConnectionIdleTime);
        }

        /// <summary>
        /// Registers a native callback that converts each native level to LogLevelEnum before
        /// calling the supplied logMethod; the result is whatever the native registration reports.
        /// </summary>
        internal override bool SetLogMethod(LogMethod logMethod)
        {
            return NativeMethods.Instance.SetLogMethod((loggerName, cxxLevel, message) =>
            {
                // An unrecognized native level becomes Off and is logged as a warning by
                // ConvertToLevel, but the message is still passed on to logMethod with level Off.
                ConvertToLevel(cxxLevel, out LogLevelEnum level);
                logMethod(loggerName, level, message);
            });
        }

        /// <summary>
        /// All levels are converted before anything is pushed, so one invalid level returns the
        /// -3000 internal error and leaves the native logging configuration untouched. On success
        /// the default level is reset first, then each named logger gets its own level, and finally
        /// the trace environment variable can raise the default to Trace.
        /// </summary>
        internal override Response ConfigureLogging(ConfigureLoggingRequest request)
        {
            const string rfcTraceVariableName = "ELTENO_BAPI_TRACE";

            // Convert to the c++ log levels
            if (!TryConvertToLogLevel(request.DefaultLogLevel, out LogLevel cxxLevel))
            {
                Logger.Warn("Incorrect log level " + request.DefaultLogLevel);
                return CreateInternalErrorResponse(-3000);
            }

            // Converted levels are collected first and applied only after the loop has checked
            // every entry. A repeated key would keep its last value, because the indexer
            // overwrites.
            var namedLoggerLevels = new Dictionary<string, LogLevel>();
            foreach (var kv in request.LogLevelConfiguration)
            {
                if (!TryConvertToLogLevel(kv.Value, out LogLevel namedCxxLevel))
                {
                    Logger.Warn("Incorrect log level " + kv.Value);
                    return CreateInternalErrorResponse(-3000);
                }
                namedLoggerLevels[kv.Key] = namedCxxLevel;
            }

            // Push into our c++ code
            NativeMethods.Instance.ResetLogging(cxxLevel);
            // ResetLogging has already run, so these named levels are applied on top of the new
            // default.
            foreach (var kv in namedLoggerLevels)
            {
                NativeMethods.Instance.SetLogLevel(kv.Key, kv.Value);
            }

            // Enable trace logging when the environment variable is set
            if (!String.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(rfcTraceVariableName)))
            {
                // Runs after the named levels are set, so this reset is the last native logging
                // call. Any non-whitespace value of the variable triggers it; the value itself is
                // never inspected.
                NativeMethods.Instance.ResetLogging(LogLevel.Trace);
            }

            return new TrueResponse();
        }

        /// <summary>
        /// Success depends only on the initialized flag; on failure the stored load error code goes
        /// into the InternalError message.
        /// </summary>
        internal override Response IsApiInstalled()
        {
            if (this.initialized)
            {
                return new TrueResponse();
            }

            return new ErrorResponse(string.Format(CultureInfo.CurrentCulture, Resources.InternalError, this.initErrorCode));
        }

        /// <summary>
        /// Opens a direct application-server connection and registers the native handle under its
        /// pointer value; that long is the identifier callers pass back in later requests. A null
        /// handle means the login failed, and the error handle then describes why.
        /// </summary>
        internal override Response OpenConnection(OpenApplicationServerConnectionRequest request, CancellationToken cancellationToken)
        {
            ErrorInformationHandle errorInformationHandle = null;
            try
            {
                // Checked before the native login, so an already cancelled request never starts a
                // connection.
                cancellationToken.ThrowIfCancellationRequested();

                // Log in
                var connectionHandle = NativeMethods.Instance.OpenSapBwConnection(
                    request.ServerAddress,
                    request.Client,
                    request.SystemNumber,    
                    request.SncPartnerName,    
                    EltenoSncLibPath,    
                    EltenoSncQualityOfService,    
                    request.Language,    
                    request.AuthenticationSettings.IntegratedSecurity,    
                    request.AuthenticationSettings.UserId,    
                    request.AuthenticationSettings.Password,    
                    EltenoRfcTraceLevel,    
                    null, // We never use a connection idle timeout here
                    out errorInformationHandle);

                if (connectionHandle == null)
                {
                    // The error handle is only read here; the finally block disposes it after the
                    // response has been built from it.
                    return CreateErrorResponse(errorInformationHandle);
                }

                // The pointer value is both the map key and the returned identifier. ToInt64 gives
                // the same 64-bit form in 32- and 64-bit processes.
                long connectionHandleAsLong = connectionHandle.Pointer.ToInt64();

                // A second check after login and before registration, so a cancellation here
                // throws before the identifier is stored or returned.
                cancellationToken.ThrowIfCancellationRequested();

                // This map is what DropConnection and the request methods search when given the
                // identifier.
                this.connectionHandlesMap.Add(connectionHandleAsLong, connectionHandle);
                return new OpenedConnectionResponse(connectionHandleAsLong);
            }
            finally
            {
                // Runs on success, error and cancellation alike, releasing the native error
                // information whichever path was taken.
                if (errorInformationHandle != null)
                {
                    errorInformationHandle.Dispose();
                }
            }
        }

        /// <summary>
        /// Same flow as the application-server overload, but the login goes through a message
        /// server and a logon group.
        /// </summary>
        internal override Response OpenConnection(OpenLoadBalancedConnectionRequest request, CancellationToken cancellationToken)
        {
            ErrorInformationHandle errorInformationHandle = null;
            try
            {
                // The request's message server wins when it is non-empty. Otherwise the
                // EltenoMessageServer value is used, and when that is empty as well, null is
                // passed. For example, an empty request value with EltenoMessageServer set sends
                // EltenoMessageServer.
                var messageServer = String.IsNullOrEmpty(request.MessageServer)
                    ? (String.IsNullOrEmpty(EltenoMessageServer) ? null : EltenoMessageServer)
                    : request.MessageServer;

                cancellationToken.ThrowIfCancellationRequested();

                // The argument order differs from the direct overload, with the SNC partner after
                // the credentials, so the two calls cannot be swapped without reordering.
                var connectionHandle = NativeMethods.Instance.OpenSapBwLoadBalancedConnection(
                    request.HostAddress,    
                    request.Group,    
                    messageServer,     
                    request.Client,    
                    request.SystemId,    
                    request.Language,    
                    request.AuthenticationSettings.IntegratedSecurity,    
                    request.AuthenticationSettings.UserId,    
                    request.AuthenticationSettings.Password,    
                    request.SncPartnerName,    
                    EltenoSncLibPath,    
                    EltenoSncQualityOfService,    
                    EltenoRfcTraceLevel,    
                    null, // We never use a connection idle timeout here
                    out errorInformationHandle);

                if (connectionHandle == null)
                {
                    // As in the direct overload, a null handle means failure, and the response is
                    // built from the error handle before finally disposes it.
                    return CreateErrorResponse(errorInformationHandle);
                }

                long connectionHandleAsLong = connectionHandle.Pointer.ToInt64();

                cancellationToken.ThrowIfCancellationRequested();

                // Registered only after the last cancellation check, so a cancelled call hands out
                // no identifier.
                this.connectionHandlesMap.Add(connectionHandleAsLong, connectionHandle);
                return new OpenedConnectionResponse(connectionHandleAsLong);
            }
            finally
            {
                if (errorInformationHandle != null)
                {
                    errorInformationHandle.Dispose();
                }
            }
        }

        /// <summary>
        /// An identifier that is not in the map is ignored. The entry is removed before the handle
        /// is disposed, so a later request with this identifier gets the -5000 internal error
        /// instead of a disposed handle.
        /// </summary>
        internal override void DropConnection(long connectionHandle)
        {
            ConnectionHandle connectionHandleRef;
            if (this.connectionHandlesMap.TryGetValue(connectionHandle, out connectionHandleRef))
            {
                this.connectionHandlesMap.Remove(connectionHandle);
                connectionHandleRef.Dispose();
            }
        }

        /// <summary>
        /// Lists catalog names on a connection, removing repeats and sorting them. A missing
        /// connection gives the -5000 internal error; a null list from the native call means the
        /// error handle holds the failure.
        /// </summary>
        internal override Response ListCatalogs(ListCatalogsRequest request, CancellationToken cancellationToken)
        {
            ErrorInformationHandle errorInformationHandle = null;
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (!this.connectionHandlesMap.TryGetValue(request.ConnectionHandle, out ConnectionHandle connectionHandle))
                {
                    Logger.Error("The connection handle " + request.ConnectionHandle + " did not exists");
                    return CreateInternalErrorResponse(-5000);
                }

                cancellationToken.ThrowIfCancellationRequested();

                var catalogInformations = NativeMethods.Instance.ListSapBwCatalogs(connectionHandle, out errorInformationHandle);
                // Null signals failure; an empty native list is a normal result and yields an
                // empty response.
                if (catalogInformations == null)
                {
                    return CreateErrorResponse(errorInformationHandle);
                }

                var catalogsAsArray = catalogInformations.ToArray();

                // SortedSet drops repeated names and orders them with the default string comparer,
                // so B, A, B becomes A, B.
                var uniqueCatalogsSorted = new SortedSet<string>();
                for (var i = 0; i < catalogsAsArray.Length; i++)
                {
                    uniqueCatalogsSorted.Add(catalogsAsArray[i].CatalogName);
                }

                cancellationToken.ThrowIfCancellationRequested();

                return new ListCatalogsResponse(uniqueCatalogsSorted);
            }
            finally
            {
                if (errorInformationHandle != null)
                {
                    errorInformationHandle.Dispose();
                }
            }
        }

        /// <summary>
        /// Lists cubes, optionally narrowed by catalog. Each native entry is copied field by field
        /// into Transfer.QualifiedCubeName, keeping native order and any repeats.
        /// </summary>
        internal override Response ListCubes(ListCubesRequest request, CancellationToken cancellationToken)
        {
            ErrorInformationHandle errorInformationHandle = null;
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (!this.connectionHandlesMap.TryGetValue(request.ConnectionHandle, out ConnectionHandle connectionHandle))
                {
                    Logger.Error("The connection handle " + request.ConnectionHandle + " did not exists");
                    return CreateInternalErrorResponse(-5000);
                }

                var catalogName = String.IsNullOrEmpty(request.CatalogName) ? null : request.CatalogName;

                var qualifiedCubeNames = NativeMethods.Instance.ListSapBwCubes(connectionHandle, catalogName, out errorInformationHandle);
                // A null list means the native call failed; an empty list is returned as an empty
                // response.
                if (qualifiedCubeNames == null)
                {
                    return CreateErrorResponse(errorInformationHandle);
                }

                var qualifiedCubeNamesArray = qualifiedCubeNames.ToArray();

                var cubesListed = new List<Transfer.QualifiedCubeName>();
                for (var i = 0; i < qualifiedCubeNamesArray.Length; i++)
                {
                    cubesListed.Add(new Transfer.QualifiedCubeName(
                        qualifiedCubeNamesArray[i].CatalogName,
                        qualifiedCubeNamesArray[i].CubeName,
                        qualifiedCubeNamesArray[i].Description,
                        qualifiedCubeNamesArray[i].CubeType));
                }

                // Checked after the copy, so a request cancelled during it throws instead of
                // returning the list.
                cancellationToken.ThrowIfCancellationRequested();

                return new ListCubesResponse(cubesListed);
            }
            finally
            {
                if (errorInformationHandle != null)
                {
                    errorInformationHandle.Dispose();
                }
            }
        }

        /// <summary>
        /// Loads full cube metadata in two phases: a native load that can be cancelled while it
        /// runs, then a field-by-field copy of each metadata collection into the Transfer graph.
        /// The native metadata handle stays alive until the finally block, after all arrays have
        /// been read from it.
        /// </summary>
        internal override Response LoadMetadata(LoadMetadataRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (!this.connectionHandlesMap.TryGetValue(request.ConnectionHandle, out ConnectionHandle connectionHandle))
            {
                Logger.Error("The connection handle " + request.ConnectionHandle + " did not exists");
                return CreateInternalErrorResponse(-5000);
            }

            var catalogName = String.IsNullOrEmpty(request.CatalogName) ? null : request.CatalogName;
            var cubeName = String.IsNullOrEmpty(request.CubeName) ? null : request.CubeName;

            // Only the two known request flags are translated; any other bits in
            // request.MetadataExtensions are dropped. With both flags set the result is
            // OnlyDefault combined with SapBwDimensions and TimeDependentHierarchies.
            var metadataExtensions = MetadataExtensions.OnlyDefault;
            if ((request.MetadataExtensions & MetadataExtensionsEnum.SapBwDimensions) == MetadataExtensionsEnum.SapBwDimensions)
            {
                metadataExtensions = metadataExtensions | MetadataExtensions.SapBwDimensions;
            }

            if ((request.MetadataExtensions & MetadataExtensionsEnum.TimeDependentHierarchies) == MetadataExtensionsEnum.TimeDependentHierarchies)
            {
                metadataExtensions = metadataExtensions | MetadataExtensions.TimeDependentHierarchies;
            }

            ErrorInformationHandle errorInformationHandle = null;
            MetadataHandle metadataHandle = null;
            try
            {
                // The prepare handle lives only for the native execute; its using block ends
                // before any result is read.
                using (LoadMetadataHandle loadMetadataHandle = NativeMethods.Instance.PrepareSapBwLoadMetadata(connectionHandle))
                {
                    // Cache handle to make sure we still have one after the Dispose
                    var cancelHandle = loadMetadataHandle;

                    // Hook up to a request for cancellation from the .NET side.
                    using (cancellationToken.Register(() =>
                        {
                            // Runs on the thread that cancels the token, possibly while the
                            // execute call below is still blocked. If the token is already
                            // cancelled, Register runs this at once, before execute starts. The
                            // registration is disposed before the prepare handle, and disposing a
                            // registration waits for a callback that is already running.
                            NativeMethods.Instance.CancelSapBwLoadMetadata(cancelHandle);
                        }))
                    {
                        // The outcome comes back in two parts: a metadata handle on success,
                        // otherwise an error handle. A null metadata handle together with a null
                        // error handle is read as a cancellation.
                        errorInformationHandle = NativeMethods.Instance.ExecuteSapBwLoadMetadata(loadMetadataHandle, metadataExtensions, catalogName, cubeName, out metadataHandle);
                        if (metadataHandle == null)
                        {
                            if (errorInformationHandle == null)
                            {
                                // We hit a cancellation
                                throw new OperationCanceledException();
                            }
                            // When an error arrives and the token is also cancelled, cancellation
                            // takes precedence over the error response.
                            cancellationToken.ThrowIfCancellationRequested();
                            return CreateErrorResponse(errorInformationHandle);
                        }
                    }
                }

                // From here on only managed Transfer objects are built; finally disposes
                // metadataHandle once the response object exists.
                Cxx.CubeMetadata cxxRoot = metadataHandle.Root;

                // Cube information is a separate element from the root; its three time strings are
                // reformatted by FormatCubeInformationTime, while every other field is copied
                // unchanged.
                CubeInfoMetadata cxxCubeInformation = MetadataHandle.GetCubeInformation(cxxRoot);

                Transfer.CubeMetadata adoRoot = new Transfer.CubeMetadata
                {
                    // Copy fields from root XML element
                    IsSapBwDimensionsIncluded = cxxRoot.IsSapBwDimensionsIncluded,
                    IsTimeDependent = cxxRoot.IsTimeDependent,

                    // Copy fields from CubeInformation XML element
                    CatalogName = cxxCubeInformation.CatalogName,
                    CubeName = cxxCubeInformation.CubeName,
                    Description = cxxCubeInformation.Description,
                    CubeType = cxxCubeInformation.CubeType,
                    CreatedTime = FormatCubeInformationTime(cxxCubeInformation.CreatedTime),
                    SchemaModificationTime = FormatCubeInformationTime(cxxCubeInformation.SchemaModificationTime),
                    SchemaModificationUser = cxxCubeInformation.SchemaModificationUser,
                    DataModificationTime = FormatCubeInformationTime(cxxCubeInformation.DataModificationTime),
                    DataModificationUser = cxxCubeInformation.DataModificationUser,
                    CacheData = cxxRoot.CacheData,
                };

                // Handle the key figures
                Cxx.KeyFigureMetadata[] cxxKeyFigures = MetadataHandle.GetKeyFigures(cxxRoot);
                // Each collection array is sized from its native array and filled by index, so
                // Transfer order always matches native order.
                adoRoot.KeyFigures = new Transfer.KeyFigureMetadata[cxxKeyFigures.Length];
                for (int i = 0; i < cxxKeyFigures.Length; i++)
                {
                    Cxx.KeyFigureMetadata cxxKeyFigure = cxxKeyFigures[i];

                    // Key figures keep the raw ABAP type in AbapDataType and get a mapped code in
                    // DataType, computed from their numeric precision and scale; only NUMC
                    // actually uses those two numbers.
                    var adoKeyFigure = new Transfer.KeyFigureMetadata
                    {
                        // Copy fields from KeyFigure XML element
                        Name = cxxKeyFigure.Name,
                        UniqueName = cxxKeyFigure.UniqueName,
                        Caption = cxxKeyFigure.Caption,
                        Description = cxxKeyFigure.Description,
                        AggregationOperator = cxxKeyFigure.AggregationOperator,
                        AbapDataType = cxxKeyFigure.DataType,
                        DataType = AbapDataTypeToAdoDataType(cxxKeyFigure.DataType, cxxKeyFigure.NumericPrecision, cxxKeyFigure.NumericScale),
                        NumericPrecision = cxxKeyFigure.NumericPrecision,
                        NumericScale = cxxKeyFigure.NumericScale,
                        Unit = cxxKeyFigure.Unit,
                    };

                    adoRoot.KeyFigures[i] = adoKeyFigure;
                }

                // Handle the dimensions
                Cxx.DimensionMetadata[] cxxDimensions = MetadataHandle.GetDimensions(cxxRoot);
                // Dimensions are copied without any type mapping; hierarchies and levels below
                // follow the same plain copy.
                adoRoot.Dimensions = new Transfer.DimensionMetadata[cxxDimensions.Length];
                for (int i = 0; i < cxxDimensions.Length; i++)
                {
                    Cxx.DimensionMetadata cxxDimension = cxxDimensions[i];

                    var adoDimension = new Transfer.DimensionMetadata
                    {
                        // Copy fields from Dimension XML element
                        Name = cxxDimension.Name,
                        UniqueName = cxxDimension.UniqueName,
                        Caption = cxxDimension.Caption,
                        Description = cxxDimension.Description,
                        OrdinalNumber = cxxDimension.OrdinalNumber,
                        DimensionType = cxxDimension.DimensionType,
                        Cardinality = cxxDimension.Cardinality,
                        DefaultHierarchy = cxxDimension.DefaultHierarchy,
                        SapBwDimensionName = cxxDimension.SapBwDimensionName,
                        SapBwDimensionInfoObjectName = cxxDimension.SapBwDimensionInfoObjectName,
                    };

                    adoRoot.Dimensions[i] = adoDimension;
                }

                // Handle the hierarchies
                Cxx.HierarchyMetadata[] cxxHierarchies = MetadataHandle.GetHierarchies(cxxRoot);
                // Hierarchy fields are copied unchanged, including the reference to the owning
                // dimension; no cross-check against the dimension array is made.
                adoRoot.Hierarchies = new Transfer.HierarchyMetadata[cxxHierarchies.Length];
                for (int i = 0; i < cxxHierarchies.Length; i++)
                {
                    Cxx.HierarchyMetadata cxxHierarchy = cxxHierarchies[i];

                    var adoHierarchy = new Transfer.HierarchyMetadata
                    {
                        // Copy fields from Hierarchy XML element
                        Name = cxxHierarchy.Name,
                        UniqueName = cxxHierarchy.UniqueName,
                        Caption = cxxHierarchy.Caption,
                        Description = cxxHierarchy.Description,
                        DimensionType = cxxHierarchy.DimensionType,
                        Cardinality = cxxHierarchy.Cardinality,
                        DefaultMember = cxxHierarchy.DefaultMember,
                        AllMember = cxxHierarchy.AllMember,
                        OwnerDimension = cxxHierarchy.OwnerDimension,
                    };

                    adoRoot.Hierarchies[i] = adoHierarchy;
                }

                // Handle the levels
                Cxx.LevelMetadata[] cxxLevels = MetadataHandle.GetLevels(cxxRoot);
                // Levels carry both their owning hierarchy and their owning dimension, copied as
                // they come.
                adoRoot.Levels = new Transfer.LevelMetadata[cxxLevels.Length];
                for (int i = 0; i < cxxLevels.Length; i++)
                {
                    Cxx.LevelMetadata cxxLevel = cxxLevels[i];

                    var adoLevel = new Transfer.LevelMetadata
                    {
                        // Copy fields from Level XML element
                        Name = cxxLevel.Name,
                        UniqueName = cxxLevel.UniqueName,
                        Caption = cxxLevel.Caption,
                        Description = cxxLevel.Description,
                        LevelNumber = cxxLevel.LevelNumber,
                        LevelType = cxxLevel.LevelType,
                        Cardinality = cxxLevel.Cardinality,
                        OwnerHierarchy = cxxLevel.OwnerHierarchy,
                        OwnerDimension = cxxLevel.OwnerDimension,
                    };

                    adoRoot.Levels[i] = adoLevel;
                }

                // Handle the variables
                Cxx.VariableMetadata[] cxxVariables = MetadataHandle.GetVariables(cxxRoot);
                adoRoot.Variables = new Transfer.VariableMetadata[cxxVariables.Length];
                for (int i = 0; i < cxxVariables.Length; i++)
                {
                    Cxx.VariableMetadata cxxVariable = cxxVariables[i];

                    // Variables map their type with MaxLength as precision and a fixed scale of 1.
                    // With scale 1 the NUMC branch always yields 5, so a NUMC variable gets that
                    // code whatever its length; other type names ignore both numbers.
                    var adoVariable = new Transfer.VariableMetadata
                    {
                        // Copy fields from Variable XML element
                        Name = cxxVariable.Name,
                        Caption = cxxVariable.Caption,
                        Description = cxxVariable.Description,
                        OrdinalNumber = cxxVariable.OrdinalNumber,
                        VariableType = cxxVariable.VariableType,
                        AbapDataType = cxxVariable.DataType,
                        DataType = AbapDataTypeToAdoDataType(cxxVariable.DataType, (int)cxxVariable.MaxLength, 1),
                        MaxLength = cxxVariable.MaxLength,
                        VariableProcessingType = cxxVariable.VariableProcessingType,
                        VariableSelectionType = cxxVariable.VariableSelectionType,
                        EntryType = cxxVariable.EntryType,
                        DefaultValueMin = cxxVariable.DefaultValueMin,
                        DefaultValueMinCaption = cxxVariable.DefaultValueMinCaption,
                        DefaultValueMax = cxxVariable.DefaultValueMax,
                        DefaultValueMaxCaption = cxxVariable.DefaultValueMaxCaption,
                        ReferenceHierarchy = cxxVariable.ReferenceHierarchy,
                        ReferenceDimension = cxxVariable.ReferenceDimension,
                    };

                    adoRoot.Variables[i] = adoVariable;
                }

                // The only cancellation check inside the copy phase, placed before the dimension
                // properties are copied.
                cancellationToken.ThrowIfCancellationRequested();

                // Handle the dimension properties
                Cxx.DimensionPropertyMetadata[] cxxDimensionProperties = MetadataHandle.GetDimensionProperties(cxxRoot);
                adoRoot.DimensionProperties = new Transfer.DimensionPropertyMetadata[cxxDimensionProperties.Length];
                for (int i = 0; i < cxxDimensionProperties.Length; i++)
                {
                    Cxx.DimensionPropertyMetadata cxxDimensionProperty = cxxDimensionProperties[i];

                    // For dimension properties a precision of zero is replaced by MaxLength before
                    // mapping. A NUMC property with NumericPrecision 0, MaxLength 8 and scale 0
                    // therefore maps as precision 8 and gets 3, while MaxLength 12 would give 5.
                    var adoDimensionProperty = new Transfer.DimensionPropertyMetadata
                    {
                        // Copy fields from DimensionProperty XML element
                        Name = cxxDimensionProperty.Name,
                        Caption = cxxDimensionProperty.Caption,
                        Description = cxxDimensionProperty.Description,
                        AbapDataType = cxxDimensionProperty.DataType,
                        DataType = AbapDataTypeToAdoDataType(
                            cxxDimensionProperty.DataType,
                            cxxDimensionProperty.NumericPrecision == 0 ? (int)cxxDimensionProperty.MaxLength : cxxDimensionProperty.NumericPrecision, 
                            cxxDimensionProperty.NumericScale),
                        MaxLength = cxxDimensionProperty.MaxLength,
                        MaxOctetLength = cxxDimensionProperty.MaxOctetLength,
                        NumericPrecision = cxxDimensionProperty.NumericPrecision,
                        NumericScale = cxxDimensionProperty.NumericScale,
                        OwnerLevel = cxxDimensionProperty.OwnerLevel,
                        OwnerHierarchy = cxxDimensionProperty.OwnerHierarchy,
                        OwnerDimension = cxxDimensionProperty.OwnerDimension,
                    };

                    adoRoot.DimensionProperties[i] = adoDimensionProperty;
                }

                // A last check after all copying, so a cancellation during the copy discards the
                // finished graph.
                cancellationToken.ThrowIfCancellationRequested();

                return new LoadMetadataResponse(adoRoot);
            }
            finally
            {
                if (errorInformationHandle != null)
                {
                    errorInformationHandle.Dispose();
                }

                // Disposed last, after every array has been read from it and the response has been
                // built, or on any exception or early return.
                if (metadataHandle != null)
                {
                    metadataHandle.Dispose();
                }
            }
        }

        /// <summary>
        /// Prepares and executes an MDX query. The returned response writes the result later
        /// through WriteQueryResult, which then disposes the native result handle; the prepare
        /// handle, in contrast, is disposed when this method returns.
        /// </summary>
        internal override Response ExecuteMdxQuery(ExecuteMdxQueryRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (!this.connectionHandlesMap.TryGetValue(request.ConnectionHandle, out ConnectionHandle connectionHandle))
            {
                Logger.Error("The connection handle " + request.ConnectionHandle + " did not exists");
                return CreateInternalErrorResponse(-5000);
            }

            // A blank query never reaches the native layer; the response writes an empty result
            // with zero rows, zero columns and zero cells.
            if (String.IsNullOrWhiteSpace(request.MdxQuery))
            {
                cancellationToken.ThrowIfCancellationRequested();
                return new ExecuteMdxQueryResponse(binaryWriter => WriteQueryResult(null, binaryWriter));
            }

            QueryInterface queryInterface;
            // Request values map one to one onto the native query interfaces; any other value is
            // logged and returned as internal error -3001 before any native call.
            switch (request.QueryInterface)
            {
                case QueryInterfaceEnum.OlapBapi:
                    queryInterface = QueryInterface.OlapBapi;
                    break;
                case QueryInterfaceEnum.RsrMdx:
                    queryInterface = QueryInterface.RsrMdx;
                    break;
                default:
                    Logger.Error("Incorrect query interface value:" + request.QueryInterface);
                    return CreateInternalErrorResponse(-3001);
            }

            QueryExecutionMode queryExecutionMode;
            // Same mapping for the execution mode, with internal error -3002 for an unknown value.
            switch (request.ExecutionMode)
            {
                case QueryExecutionModeEnum.OdboFlattening:
                    queryExecutionMode = QueryExecutionMode.OdboFlattening;
                    break;
                case QueryExecutionModeEnum.Flattening:
                    queryExecutionMode = QueryExecutionMode.Flattening;
                    break;
                default:
                    Logger.Error("Incorrect query execution mode value:" + request.ExecutionMode);
                    return CreateInternalErrorResponse(-3002);
            }


            ErrorInformationHandle errorInformationHandle = null;
            MdxQueryHandle mdxQueryHandle = null;
            try
            {
                var catalogName = String.IsNullOrEmpty(request.CatalogName) ? null : request.CatalogName;
                var cubeName = String.IsNullOrEmpty(request.CubeName) ? null : request.CubeName;

                // Prepare signals failure by leaving mdxQueryHandle null; its error handle then
                // becomes the response, unless the token was cancelled in the meantime.
                errorInformationHandle = NativeMethods.Instance.PrepareSapBwMdxQuery(connectionHandle, queryInterface, queryExecutionMode, request.MdxQuery, catalogName, cubeName, out mdxQueryHandle);
                if (mdxQueryHandle == null)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    return CreateErrorResponse(errorInformationHandle);
                }

                // Cache handle to make sure we still have one after the Dispose
                var cancelHandle = mdxQueryHandle;

                // Hook up to a request for cancellation from the .NET side.
                using (cancellationToken.Register(() =>
                    {
                        // Forwards a cancellation during execute to the prepared query. The
                        // registration is disposed at the end of its using block, before finally
                        // disposes the query handle this callback uses.
                        NativeMethods.Instance.CancelSapBwMdxQuery(cancelHandle);
                    }))
                {
                    MdxQueryResultHandle queryResultHandle;
                    // As with metadata loading, a null result together with a null error handle is
                    // read as a cancellation, and an error with a cancelled token also throws.
                    errorInformationHandle = NativeMethods.Instance.ExecuteSapBwMdxQuery(mdxQueryHandle, out queryResultHandle);
                    if (queryResultHandle == null)
                    {
                        if (errorInformationHandle == null)
                        {
                            // We hit a cancellation
                            throw new OperationCanceledException();
                        }
                        cancellationToken.ThrowIfCancellationRequested();
                        return CreateErrorResponse(errorInformationHandle);
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                    // The lambda captures the result handle, which neither this method nor its
                    // finally disposes; it is released only when the response runs this writer.
                    return new ExecuteMdxQueryResponse(binaryWriter => WriteQueryResult(queryResultHandle, binaryWriter));
                }
            }
            finally
            {
                if (errorInformationHandle != null)
                {
                    errorInformationHandle.Dispose();
                }
                if (mdxQueryHandle != null)
                {
                    mdxQueryHandle.Dispose();
                }
            }
        }

        /// <summary>
        /// Loads the members of one hierarchy. Success is judged by a null error handle rather than
        /// by a null result, and the member array is then expected to be set.
        /// </summary>
        internal override Response LoadHierarchyMembers(LoadHierarchyMembersRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (!this.connectionHandlesMap.TryGetValue(request.ConnectionHandle, out ConnectionHandle connectionHandle))
            {
                Logger.Error("The connection handle " + request.ConnectionHandle + " did not exists");
                return CreateInternalErrorResponse(-5000);
            }

            ErrorInformationHandle errorInformationHandle = null;
            MemberDataArrayHandle memberDataArrayHandle = null;
            try
            {
                var catalogName = String.IsNullOrEmpty(request.CatalogName) ? null : request.CatalogName;
                var cubeName = String.IsNullOrEmpty(request.CubeName) ? null : request.CubeName;
                var hierarchyUniqueName = String.IsNullOrEmpty(request.HierarchyUniqueName) ? null : request.HierarchyUniqueName;

                errorInformationHandle = NativeMethods.Instance.LoadSapBwHierarchyMembers(
                    connectionHandle,
                    catalogName,
                    cubeName,
                    hierarchyUniqueName,
                    out memberDataArrayHandle);
                // Checked before the error handle is examined, so a cancelled request throws even
                // when an error came back.
                cancellationToken.ThrowIfCancellationRequested();

                if (errorInformationHandle != null)
                {
                    return CreateErrorResponse(errorInformationHandle);
                }

                Cxx.MemberData[] memberDatas = memberDataArrayHandle.ToArray();
                var memberDataList = new List<Transfer.MemberData>();
                // Each native member is copied into Transfer.MemberData in native order; the same
                // copy appears in the two methods that follow.
                for (int i = 0; i < memberDatas.Length; i++)
                {
                    memberDataList.Add(new Transfer.MemberData(
                        memberDatas[i].UniqueName,
                        memberDatas[i].Caption,
                        memberDatas[i].ParentUniqueName,
                        memberDatas[i].MemberType,
                        memberDatas[i].LevelNumber,
                        memberDatas[i].OrdinalNumber,
                        memberDatas[i].ChildrenCount));
                }

                cancellationToken.ThrowIfCancellationRequested();
                return new LoadHierarchyMembersResponse(memberDataList);
            }
            finally
            {
                if (errorInformationHandle != null)
                {
                    errorInformationHandle.Dispose();
                }
                if (memberDataArrayHandle != null)
                {
                    memberDataArrayHandle.Dispose();
                }
            }
        }

        /// <summary>
        /// Same pattern as LoadHierarchyMembers, but narrowed to the children of the member named
        /// by memberUniqueName.
        /// </summary>
        internal override Response LoadHierarchyMemberChildren(LoadHierarchyMemberChildrenRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (!this.connectionHandlesMap.TryGetValue(request.ConnectionHandle, out ConnectionHandle connectionHandle))
            {
                Logger.Error("The connection handle " + request.ConnectionHandle + " did not exists");
                return CreateInternalErrorResponse(-5000);
            }

            ErrorInformationHandle errorInformationHandle = null;
            MemberDataArrayHandle memberDataArrayHandle = null;
            try
            {
                var catalogName = String.IsNullOrEmpty(request.CatalogName) ? null : request.CatalogName;
                var cubeName = String.IsNullOrEmpty(request.CubeName) ? null : request.CubeName;
                var hierarchyUniqueName = String.IsNullOrEmpty(request.HierarchyUniqueName) ? null : request.HierarchyUniqueName;
                var memberUniqueName = String.IsNullOrEmpty(request.MemberUniqueName) ? null : request.MemberUniqueName;

                errorInformationHandle = NativeMethods.Instance.LoadSapBwHierarchyMemberChildren(
                    connectionHandle,
                    catalogName,
                    cubeName,
                    hierarchyUniqueName,
                    memberUniqueName,
                    out memberDataArrayHandle);
                // Cancellation again wins over a returned error, because it is checked first.
                cancellationToken.ThrowIfCancellationRequested();

                if (errorInformationHandle != null)
                {
                    return CreateErrorResponse(errorInformationHandle);
                }

                Cxx.MemberData[] memberDatas = memberDataArrayHandle.ToArray();
                var memberDataList = new List<Transfer.MemberData>();
                for (int i = 0; i < memberDatas.Length; i++)
                {
                    memberDataList.Add(new Transfer.MemberData(
                        memberDatas[i].UniqueName,
                        memberDatas[i].Caption,
                        memberDatas[i].ParentUniqueName,
                        memberDatas[i].MemberType,
                        memberDatas[i].LevelNumber,
                        memberDatas[i].OrdinalNumber,
                        memberDatas[i].ChildrenCount));
                }

                cancellationToken.ThrowIfCancellationRequested();
                return new LoadHierarchyMemberChildrenResponse(memberDataList);
            }
            finally
            {
                if (errorInformationHandle != null)
                {
                    errorInformationHandle.Dispose();
                }
                if (memberDataArrayHandle != null)
                {
                    memberDataArrayHandle.Dispose();
                }
            }
        }

        /// <summary>
        /// Same pattern again, passing both a member caption and a unique name to the native
        /// validation; whatever member data comes back is copied into the response.
        /// </summary>
        internal override Response MemberValidation(MemberValidationRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (!this.connectionHandlesMap.TryGetValue(request.ConnectionHandle, out ConnectionHandle connectionHandle))
            {
                Logger.Error("The connection handle " + request.ConnectionHandle + " did not exists");
                return CreateInternalErrorResponse(-5000);
            }

            ErrorInformationHandle errorInformationHandle = null;
            MemberDataArrayHandle memberDataArrayHandle = null;
            try
            {
                var catalogName = String.IsNullOrEmpty(request.CatalogName) ? null : request.CatalogName;
                var cubeName = String.IsNullOrEmpty(request.CubeName) ? null : request.CubeName;
                var hierarchyUniqueName = String.IsNullOrEmpty(request.HierarchyUniqueName) ? null : request.HierarchyUniqueName;
                var memberCaption = String.IsNullOrEmpty(request.MemberCaption) ? null : request.MemberCaption;
                var memberUniqueName = String.IsNullOrEmpty(request.MemberUniqueName) ? null : request.MemberUniqueName;

                errorInformationHandle = NativeMethods.Instance.SapBwMemberValidation(
                    connectionHandle,
                    catalogName,
                    cubeName,
                    hierarchyUniqueName,
                    memberCaption,
                    memberUniqueName,
                    out memberDataArrayHandle);
                cancellationToken.ThrowIfCancellationRequested();

                if (errorInformationHandle != null)
                {
                    return CreateErrorResponse(errorInformationHandle);
                }

                Cxx.MemberData[] memberDatas = memberDataArrayHandle.ToArray();
                var memberDataList = new List<Transfer.MemberData>();
                for (int i = 0; i < memberDatas.Length; i++)
                {
                    memberDataList.Add(new Transfer.MemberData(
                        memberDatas[i].UniqueName,
                        memberDatas[i].Caption,
                        memberDatas[i].ParentUniqueName,
                        memberDatas[i].MemberType,
                        memberDatas[i].LevelNumber,
                        memberDatas[i].OrdinalNumber,
                        memberDatas[i].ChildrenCount));
                }

                cancellationToken.ThrowIfCancellationRequested();
                return new MemberValidationResponse(memberDataList);
            }
            finally
            {
                if (errorInformationHandle != null)
                {
                    errorInformationHandle.Dispose();
                }
                if (memberDataArrayHandle != null)
                {
                    memberDataArrayHandle.Dispose();
                }
            }
        }

        /// <summary>
        /// Fetches the pruned all-members list of a hierarchy from the native side and reduces it
        /// to at most one unique name.
        /// </summary>
        internal override Response DetermineHierarchyAllMember(DetermineHierarchyAllMemberRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (!this.connectionHandlesMap.TryGetValue(request.ConnectionHandle, out ConnectionHandle connectionHandle))
            {
                Logger.Error("The connection handle " + request.ConnectionHandle + " did not exists");
                return CreateInternalErrorResponse(-5000);
            }

            ErrorInformationHandle errorInformationHandle = null;
            MemberDataArrayHandle memberDataArrayHandle = null;
            try
            {
                var catalogName = String.IsNullOrEmpty(request.CatalogName) ? null : request.CatalogName;
                var cubeName = String.IsNullOrEmpty(request.CubeName) ? null : request.CubeName;
                var hierarchyUniqueName = String.IsNullOrEmpty(request.HierarchyUniqueName) ? null : request.HierarchyUniqueName;

                errorInformationHandle = NativeMethods.Instance.LoadPrunedSapBwHierarchyAllMembers(
                    connectionHandle,
                    catalogName,
                    cubeName,
                    hierarchyUniqueName,
                    out memberDataArrayHandle);
                cancellationToken.ThrowIfCancellationRequested();

                if (errorInformationHandle != null)
                {
                    return CreateErrorResponse(errorInformationHandle);
                }

                Cxx.MemberData[] memberDatas = memberDataArrayHandle.ToArray();
                // Zero entries give an empty response, and one entry gives that member's unique
                // name. Two entries are resolved by DetermineAllMember from both unique names.
                // Three or more fall out of the switch into the empty response below.
                switch (memberDatas.Length)
                {
                    case 0:
                        return new DetermineHierarchyAllMemberResponse();
                    case 1:
                        return new DetermineHierarchyAllMemberResponse(memberDatas[0].UniqueName);
                    case 2:
                        // Determine All Member
                        var allMemberUniqueName = DetermineAllMember(memberDatas[0].UniqueName, memberDatas[1].UniqueName);

                        cancellationToken.ThrowIfCancellationRequested();
                        return new DetermineHierarchyAllMemberResponse(allMemberUniqueName);
                }

                return new DetermineHierarchyAllMemberResponse();
            }
            finally
            {
                if (errorInformationHandle != null)
                {
                    errorInformationHandle.Dispose();
                }
                if (memberDataArrayHandle != null)
                {
                    memberDataArrayHandle.Dispose();
                }
            }
        }

        /// <summary>
        /// Like ListCubes but for a named catalog and cube, checking cancellation right after the
        /// native call so that cancellation wins over a returned error.
        /// </summary>
        internal override Response ContainsCube(ContainsCubeRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            ErrorInformationHandle errorInformationHandle = null;
            try
            {
                if (!this.connectionHandlesMap.TryGetValue(request.ConnectionHandle, out ConnectionHandle connectionHandle))
                {
                    Logger.Error("The connection handle " + request.ConnectionHandle + " did not exists");
                    return CreateInternalErrorResponse(-5000);
                }

                var catalogName = String.IsNullOrEmpty(request.CatalogName) ? null : request.CatalogName;
                var cubeName = String.IsNullOrEmpty(request.CubeName) ? null : request.CubeName;

                var qualifiedCubeNames = NativeMethods.Instance.ContainsSapBwCube(connectionHandle, catalogName, cubeName, out errorInformationHandle);
                cancellationToken.ThrowIfCancellationRequested();
                // Null means failure; an empty list is a normal answer and gives an empty
                // response.
                if (qualifiedCubeNames == null)
                {
                    return CreateErrorResponse(errorInformationHandle);
                }

                var qualifiedCubeNamesArray = qualifiedCubeNames.ToArray();

                var cubesListed = new List<Transfer.QualifiedCubeName>();
                for (var i = 0; i < qualifiedCubeNamesArray.Length; i++)
                {
                    cubesListed.Add(new Transfer.QualifiedCubeName(
                        qualifiedCubeNamesArray[i].CatalogName,
                        qualifiedCubeNamesArray[i].CubeName,
                        qualifiedCubeNamesArray[i].Description,
                        qualifiedCubeNamesArray[i].CubeType));
                }

                cancellationToken.ThrowIfCancellationRequested();

                return new ContainsCubeResponse(cubesListed);
            }
            finally
            {
                if (errorInformationHandle != null)
                {
                    errorInformationHandle.Dispose();
                }
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Write query meta/value data to the provided stream.
        /// </summary>
        /// <param name="queryResultHandle">result data</param>
        /// <param name="writer">binary writer for output data stream</param>
        private static void WriteQueryResult(MdxQueryResultHandle queryResultHandle, BinaryWriter writer)
        {
            // A null handle comes only from a blank MDX query, and it produces the same layout as
            // a real result with zero rows and zero columns.
            if (queryResultHandle == null)
            {
                // Magic (0 = OK, 1 = Column error, 2 = Row error)
                writer.Write((byte)0);

                // Dimensions (rows, columns)
                writer.Write(0);
                // Rows, then columns, each as a 4-byte Int32. Since no column strings follow when
                // there are zero columns, the next Int32 sits in the cell-count position.
                writer.Write(0);

                // Column data [length <data>]
                writer.Write(0);

                return;
            }

            try
            {
                // The full layout is one status byte, row count, column count, one value and type
                // string pair per column, the cell count, then for each cell a mask byte followed
                // only by the strings the mask does not mark as missing.
                Cxx.MdxQueryResult queryResult = queryResultHandle.QueryResult;

                // Magic (0 = OK, 1 = Column error, 2 = Row error)
                writer.Write((byte)0);

                // Dimensions (rows, columns)
                writer.Write(queryResult.RowCount);
                writer.Write(queryResult.ColumnCount);

                // Only when both counts are zero are the column and cell sections skipped; a
                // result with rows but no columns, or the reverse, still goes through the loops
                // below.
                if (queryResult.ColumnCount == 0 && queryResult.RowCount == 0)
                {
                    // Column data [length <data>]
                    writer.Write(0);
                    return;
                }

                // Column data [length <data>]
                foreach (Cxx.MdxColumn column in MdxQueryResultHandle.GetColumns(queryResult))
                {
                    // [length <data>]
                    writer.Write(column.Value); // String pascal style (7bit length followed by 8-bit character string)
                    // A null column data type is written as an empty string, so each column always
                    // contributes exactly two strings.
                    writer.Write(column.DataType ?? String.Empty); // String pascal style (7bit length followed by 8-bit character string)
                }

                // Value cells [length <meta data><value>]
                Cxx.MdxCell[] cells = MdxQueryResultHandle.GetValues(queryResult);
                // The cell count is taken from the native array length, not computed from rows
                // times columns.
                writer.Write(cells.Length);
                foreach (Cxx.MdxCell cell in cells)
                {
                    // [length <data>]

                    // Create masks to be able to only persist what has been set
                    Transfer.MdxCell.MaskValues mask = 0;
                    // Each flag records one absence or state, so the reader knows which optional
                    // strings follow. For a cell with value 12, currency EUR and no value type or
                    // unit, the mask holds ValueTypeIsMissing and UnitIsMissing, and the strings
                    // 12 and EUR follow.
                    if (cell.IsEmpty)
                    {
                        mask = mask | Transfer.MdxCell.MaskValues.IsEmpty;
                    }
                    if (cell.IsNull)
                    {
                        mask = mask | Transfer.MdxCell.MaskValues.IsNull;
                    }
                    // Value is tested only for null, so an empty value string is still written,
                    // whereas the other three strings count as missing when empty.
                    if (cell.Value == null)
                    {
                        mask = mask | Transfer.MdxCell.MaskValues.ValueIsNull;
                    }
                    if (String.IsNullOrEmpty(cell.ValueType))
                    {
                        mask = mask | Transfer.MdxCell.MaskValues.ValueTypeIsMissing;
                    }
                    if (String.IsNullOrEmpty(cell.Currency))
                    {
                        mask = mask | Transfer.MdxCell.MaskValues.CurrencyIsMissing;
                    }
                    if (String.IsNullOrEmpty(cell.Unit))
                    {
                        mask = mask | Transfer.MdxCell.MaskValues.UnitIsMissing;
                    }
                    // The mask is narrowed to one byte, so each MaskValues flag used here must fit
                    // in the low eight bits.
                    writer.Write((byte)mask);

                    // Read all parameters
                    if (cell.Value != null)
                    {
                        // Strings are written in the fixed order value, type, currency, unit,
                        // using the same tests that built the mask; the reader depends on both
                        // agreeing.
                        writer.Write(cell.Value); // String pascal style (7bit length followed by 8-bit character string)
                    }
                    if (!String.IsNullOrEmpty(cell.ValueType))
                    {
                        writer.Write(cell.ValueType); // String pascal style (7bit length followed by 8-bit character string)
                    }
                    if (!String.IsNullOrEmpty(cell.Currency))
                    {
                        writer.Write(cell.Currency); // String pascal style (7bit length followed by 8-bit character string)
                    }
                    if (!String.IsNullOrEmpty(cell.Unit))
                    {
                        writer.Write(cell.Unit); // String pascal style (7bit length followed by 8-bit character string)
                    }
                }
            }
            finally
            {
                // The native result is released here whether writing completes or throws.
                queryResultHandle.Dispose();
            }
        }

        /// <summary>
        /// Maps an ABAP data type name to the numeric type code stored in DataType. Only NUMC looks
        /// at precision and scale; each other listed name maps to a fixed code, and unlisted names
        /// fall to 132. abapDataType must not be null, because ToUpperInvariant is called on it
        /// directly.
        /// </summary>
        private static int AbapDataTypeToAdoDataType(string abapDataType, int precision, int scale)
        {
            // The upper-casing makes the match case-insensitive, so dec and DEC both return 14.
            switch (abapDataType.ToUpperInvariant())
            {
                case "DEC":
                    return 14;

                case "INT1":
                    return 17;

                case "INT2":
                    return 2;

                case "INT4":
                    return 3;

                case "CURR":
                    return 6;

                case "CUKY":
                    return 200;

                case "QUAN":
                    return 5;

                case "UNIT":
                    return 200;

                case "PREC":
                    return 2;

                case "FLTP":
                    return 5;

                case "NUMC":
                    // With scale 0, a precision of 1 to 4 gives 2, and a precision of 0 or below,
                    // or of 5 to 9, gives 3. Any nonzero scale or a precision above 9 gives 5. So
                    // precision 4 maps to 2, precision 9 to 3, and precision 10 to 5.
                    if (scale == 0 && precision <= 9)
                    {
                        if (precision > 0 && precision <= 4)
                        {
                            // ADO.NET type DataTypeEnum.SmallInt
                            return 2;
                        }

                        // ADO.NET type DataTypeEnum.Integer
                        return 3;
                    }

                    // ADO.NET type DataTypeEnum.Double
                    return 5;

                case "CHAR":
                    return 200;  // ADO.NET type DataTypeEnum.VarChar

                case "LCHR":
                    return 201;  // ADO.NET type DataTypeEnum.LongVarChar

                case "SSTRING":
                    return 200;  // ADO.NET type DataTypeEnum.VarChar

                case "STRING":
                    return 200;  // ADO.NET type DataTypeEnum.VarChar

                case "RAWSTRING":
                    return 128;  // ADO.NET type DataTypeEnum.Binary

                case "DATS":
                    return 133;  // ADO.NET type DataTypeEnum.DBDate

                case "ACCP":
                    return 133;  // ADO.NET type DataTypeEnum.DBDate

                case "TIMS":
                    return 134;  // ADO.NET type DataTypeEnum.DBTime

                case "RAW":
                    return 128;  // ADO.NET type DataTypeEnum.Binary

                case "LRAW":
                    return 128;  // ADO.NET type DataTypeEnum.Binary

                case "CLNT":
                    return 200;  // ADO.NET type DataTypeEnum.VarChar

                case "LANG":
                    return 200;  // ADO.NET type DataTypeEnum.VarChar

                // These six names share one code.
                case "DF34_RAW":
                case "DF16_RAW":
                case "DF34_SCL":
                case "DF16_SCL":
                case "DF34_DEC":
                case "DF16_DEC":
                    return 131;  // ADO.NET type DataTypeEnum.Numeric

                case "VARC":
                    return 200;  // ADO.NET type DataTypeEnum.VarChar

                // Any name not listed above, including an empty string, ends here.
                default:
                    return 132;  // ADO.NET type DataTypeEnum.Variant
            }
        }

        /// <summary>
        /// Chooses the RFC or BAPI formatter based on the native error information. The handle is
        /// only read here; disposal stays with the caller's finally block.
        /// </summary>
        private static ErrorResponse CreateErrorResponse(ErrorInformationHandle errorHandle)
        {
            var errorInformation = errorHandle.ErrorInformation;
            if (ErrorInformationHandle.IsRfcError(errorInformation))
            {
                return CreateRfcErrorResponse(errorInformation);
            }

            return CreateBapiErrorResponse(errorInformation);
        }

        /// <summary>
        /// Builds a message whose format depends on the RFC error category; the category and the
        /// error code also go into the ErrorResponse unchanged.
        /// </summary>
        private static ErrorResponse CreateRfcErrorResponse(ErrorInformation errorInformation)
        {
            var rfcErrorInformation = ErrorInformationHandle.GetRfcErrorInformation(errorInformation);

            // Enum.ToObject accepts any integer, so an undefined category value does not throw
            // here; it reaches the default case, which logs it and uses the plain message.
            var errorCategory = (ErrorCategory)Enum.ToObject(typeof(ErrorCategory), rfcErrorInformation.ErrorCategory);
            // A blank RFC message is replaced by a text built from the error code and group. This
            // fallback feeds each category except None, which formats the raw Message, and
            // UnexpectedRfcResult, which uses no message text at all.
            var errorMessageWithoutFunctionName = String.IsNullOrWhiteSpace(rfcErrorInformation.Message) ?
                string.Format(CultureInfo.CurrentCulture, Resources.ErrorCodeAsMessage, rfcErrorInformation.ErrorCode, rfcErrorInformation.ErrorGroup) :
                rfcErrorInformation.Message;

            string errorMessage;
            switch (errorCategory)
            {
                case ErrorCategory.None:
                    errorMessage = String.Format(CultureInfo.CurrentCulture, Resources.UnclassifiedErrorMessage,
                        rfcErrorInformation.FunctionName,
                        rfcErrorInformation.ErrorCode,
                        rfcErrorInformation.ErrorGroup,
                        rfcErrorInformation.ErrorKey,
                        rfcErrorInformation.Message);
                    break;
                case ErrorCategory.LoginError:
                    errorMessage = errorMessageWithoutFunctionName;
                    break;
                case ErrorCategory.AbapException:
                    // ABAP exceptions add a second line with the ABAP message type, class, number
                    // and details before the outer format, which also takes the error key, is
                    // applied.
                    errorMessageWithoutFunctionName += Environment.NewLine;
                    errorMessageWithoutFunctionName += String.Format(CultureInfo.CurrentCulture, Resources.AbabMessageDetails,
                        rfcErrorInformation.AbapMessageType,
                        rfcErrorInformation.AbapMessageClass,
                        rfcErrorInformation.AbapMessageNumber,
                        rfcErrorInformation.ApabMessageDetails);
                    errorMessage = String.Format(CultureInfo.CurrentCulture, Resources.AbapExceptionMessage,
                        rfcErrorInformation.FunctionName,
                        rfcErrorInformation.ErrorKey,
                        errorMessageWithoutFunctionName);
                    break;
                case ErrorCategory.AbapMessage:
                    // Same detail line as for exceptions, but the outer format here takes no error
                    // key.
                    errorMessageWithoutFunctionName += Environment.NewLine;
                    errorMessageWithoutFunctionName += String.Format(CultureInfo.CurrentCulture, Resources.AbabMessageDetails,
                        rfcErrorInformation.AbapMessageType,
                        rfcErrorInformation.AbapMessageClass,
                        rfcErrorInformation.AbapMessageNumber,
                        rfcErrorInformation.ApabMessageDetails);
                    errorMessage = String.Format(CultureInfo.CurrentCulture, Resources.AbapMessage,
                        rfcErrorInformation.FunctionName,
                        errorMessageWithoutFunctionName);
                    break;
                case ErrorCategory.SystemFailure:
                    errorMessage = String.Format(CultureInfo.CurrentCulture, Resources.SystemFailureMessage,
                        rfcErrorInformation.FunctionName,
                        rfcErrorInformation.ErrorKey,
                        errorMessageWithoutFunctionName);
                    break;
                case ErrorCategory.CommunicationFailure:
                    errorMessage = String.Format(CultureInfo.CurrentCulture, Resources.CommunicationFailureMessage,
                        rfcErrorInformation.FunctionName,
                        rfcErrorInformation.ErrorKey,
                        errorMessageWithoutFunctionName);
                    break;
                case ErrorCategory.Timeout:
                    errorMessage = String.Format(CultureInfo.CurrentCulture, Resources.TimeoutMessage,
                        rfcErrorInformation.FunctionName,
                        errorMessageWithoutFunctionName);
                    break;
                case ErrorCategory.UnexpectedRfcResult:
                    // Only the function name and error code are reported for this category.
                    errorMessage = String.Format(CultureInfo.CurrentCulture, Resources.RfcFunctionGeneratedUnexpectedResultMessage, rfcErrorInformation.FunctionName, rfcErrorInformation.ErrorCode);
                    break;
                default:
                    Logger.Error("Unhandled error category:" + rfcErrorInformation.ErrorCategory + " (" + errorCategory + ")");
                    errorMessage = errorMessageWithoutFunctionName;
                    break;
            }

            return new ErrorResponse(errorCategory, rfcErrorInformation.ErrorCode, errorMessage);
        }

        /// <summary>
        /// Formats a BAPI error from its message fields, replacing null strings with empty ones,
        /// and always reports category None with the BAPI message number as the code.
        /// </summary>
        private static ErrorResponse CreateBapiErrorResponse(ErrorInformation errorInformation)
        {
            var bapiErrorInformation = ErrorInformationHandle.GetBapiErrorInformation(errorInformation);

            // Parse variable errors
            var variableErrors = new StringBuilder(1024);
            // Each non-blank message variable becomes its own line with a trailing newline, and
            // blank ones are skipped. With only variables 1 and 3 set to X and Y, the text is X,
            // newline, Y, newline; with none set the builder stays empty.
            if (!String.IsNullOrWhiteSpace(bapiErrorInformation.MessageVariable1) ||
                !String.IsNullOrWhiteSpace(bapiErrorInformation.MessageVariable2) ||
                !String.IsNullOrWhiteSpace(bapiErrorInformation.MessageVariable3) ||
                !String.IsNullOrWhiteSpace(bapiErrorInformation.MessageVariable4))
            {
                if (!String.IsNullOrWhiteSpace(bapiErrorInformation.MessageVariable1))
                {
                    variableErrors.Append(bapiErrorInformation.MessageVariable1).Append(Environment.NewLine);
                }
                if (!String.IsNullOrWhiteSpace(bapiErrorInformation.MessageVariable2))
                {
                    variableErrors.Append(bapiErrorInformation.MessageVariable2).Append(Environment.NewLine);
                }
                if (!String.IsNullOrWhiteSpace(bapiErrorInformation.MessageVariable3))
                {
                    variableErrors.Append(bapiErrorInformation.MessageVariable3).Append(Environment.NewLine);
                }
                if (!String.IsNullOrWhiteSpace(bapiErrorInformation.MessageVariable4))
                {
                    variableErrors.Append(bapiErrorInformation.MessageVariable4).Append(Environment.NewLine);
                }
            }

            // Format error message
            var errorMessage = String.Format(CultureInfo.CurrentCulture, Resources.BapiErrorMessage,
                bapiErrorInformation.FunctionName ?? String.Empty,
                bapiErrorInformation.IsAbort ? Resources.AbortCharacter : Resources.ErrorCharacter,
                bapiErrorInformation.BapiMessageNumber,
                bapiErrorInformation.BapiMessageClass ?? String.Empty,
                bapiErrorInformation.Message ?? String.Empty,
                variableErrors,
                bapiErrorInformation.AppLogNumber ?? String.Empty,
                bapiErrorInformation.AppLogMessageNumber,
                bapiErrorInformation.ParameterName ?? String.Empty,
                bapiErrorInformation.Row,
                bapiErrorInformation.FieldName ?? String.Empty,
                bapiErrorInformation.System ?? String.Empty);

            // All BAPI errors use category None, the same category as unclassified RFC errors.
            return new ErrorResponse(ErrorCategory.None, bapiErrorInformation.BapiMessageNumber, errorMessage);
        }

        /// <summary>
        /// Used by the native log callback. The out value is always assigned; an unknown native
        /// level gives Off and a warning.
        /// </summary>
        private static void ConvertToLevel(LogLevel cxxLevel, out LogLevelEnum level)
        {
            switch (cxxLevel)
            {
                case LogLevel.Trace:
                    level = LogLevelEnum.Trace;
                    break;

                case LogLevel.Debug:
                    level = LogLevelEnum.Debug;
                    break;

                case LogLevel.Info:
                    level = LogLevelEnum.Info;
                    break;

                case LogLevel.Warning:
                    level = LogLevelEnum.Warning;
                    break;

                case LogLevel.Error:
                    level = LogLevelEnum.Error;
                    break;

                case LogLevel.Fatal:
                    level = LogLevelEnum.Fatal;
                    break;

                case LogLevel.Off:
                    level = LogLevelEnum.Off;
                    break;

                default:
                    level = LogLevelEnum.Off;
                    Logger.Warn("Illegal C++ log level:" + cxxLevel + " Ignoring logging message");
                    break;
            }
        }

        /// <summary>
        /// Inverse of ConvertToLevel for ConfigureLogging. An unknown value sets Off and returns
        /// false, and the caller then rejects the whole configuration.
        /// </summary>
        private static bool TryConvertToLogLevel(LogLevelEnum level, out LogLevel cxxLevel)
        {
            switch (level)
            {
                case LogLevelEnum.Trace:
                    cxxLevel = LogLevel.Trace;
                    break;

                case LogLevelEnum.Debug:
                    cxxLevel = LogLevel.Debug;
                    break;

                case LogLevelEnum.Info:
                    cxxLevel = LogLevel.Info;
                    break;

                case LogLevelEnum.Warning:
                    cxxLevel = LogLevel.Warning;
                    break;

                case LogLevelEnum.Error:
                    cxxLevel = LogLevel.Error;
                    break;

                case LogLevelEnum.Fatal:
                    cxxLevel = LogLevel.Fatal;
                    break;

                case LogLevelEnum.Off:
                    cxxLevel = LogLevel.Off;
                    break;

                default:
                    cxxLevel = LogLevel.Off;
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Turns a timestamp of 14 or more characters into the dashed and colon-separated form by
        /// position, without parsing or validating the digits. For 12345678901234 it returns
        /// 1234-56-78 90:12:34. Characters after the fourteenth are dropped, and null or shorter
        /// strings come back unchanged.
        /// </summary>
        private static string FormatCubeInformationTime(string time)
        {
            if (time == null || time.Length < 14)
            {
                return time;
            }

            // Format YYYY-MM-DD HH:mm:SS
            StringBuilder sb = new StringBuilder(19);
            sb.Append(time.Substring(0, 4)).Append('-').Append(time.Substring(4, 2)).Append('-').Append(time.Substring(6, 2));
            sb.Append(' ');
            sb.Append(time.Substring(8, 2)).Append(':').Append(time.Substring(10, 2)).Append(':').Append(time.Substring(12, 2));
            return sb.ToString();
        }
    #endregion
    }
}
