/*
 * Wraps the native 64-bit Essbase library behind the INativeMethods interface, so callers never
 * touch raw P/Invoke declarations. Each public method runs its native call through
 * NativeMethodExecution.SafeExecute, copies any native error code out through a local variable,
 * and for most pointer results turns a zero pointer into null and any other pointer into a handle
 * object. Those handles are later passed back to the matching Free or Close methods, which hand
 * the same pointer, and where needed the same count, back to the library. A static flag set by
 * IsEssbaseApiInstalled decides whether the domain-unload handler releases the API. Logging
 * callbacks are kept alive in a per-instance list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using System.Text;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Log;
 
// ReSharper disable InconsistentNaming

namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx
{
    /// <summary>
    /// Marshaller methods for the native 64 bit implementation.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal sealed class NativeMethods64 : INativeMethods
    {
        /// <summary>
        /// Holds every log callback delegate handed to native code. Nothing is ever removed, so
        /// each registered callback stays reachable as long as this instance is, even after a newer
        /// callback replaces it natively.
        /// </summary>
        private readonly List<Delegate> delegates = new List<Delegate>();
        /// <summary>
        /// Every DllImport below resolves its entry point in this library, which is loaded on the
        /// first native call.
        /// </summary>
        private const string NativeDll = "Elteno.Dxp.Data.Adapters.EssbaseNative64.dll";
        /// <summary>
        /// Static, so it is shared by all instances. Only IsEssbaseApiInstalled sets it;
        /// InitializeEssbaseApi does not change it, and the unload handler reads it to decide
        /// whether FreeEssbaseApiC is called.
        /// </summary>
        private static bool initializedApi = false;

        /// <summary>
        /// Runs once per application domain before the type is first used, so the unload handler is
        /// registered exactly once however many instances exist.
        /// </summary>
        static NativeMethods64()
        {
            AppDomain.CurrentDomain.DomainUnload += (sender, e) =>
            {
                NativeMethodExecution.SafeExecute(() =>

                {
                    // If the API was never confirmed as installed, the handler releases nothing.
                    if (!initializedApi)
                    {
                        return;    
                    }
                    
                    // Failures during unload are logged as warnings instead of propagating out of
                    // the DomainUnload handler.
                    try
                    {
                        long errCode = 0;
                        // A false return means the native side reported a failure, and errCode
                        // then holds its error code.
                        if (!NativeMethods.FreeEssbaseApiC(ref errCode))
                        {
                            Logger.Warn("Releasing the Essbase API returned an Essbase error code:" +  errCode.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn("Releasing the Essbase API threw an exception",ex);
                    }
                });
            };
        }

        #region Native methods

        /// <summary>
        /// Raw P/Invoke declarations, all StdCall. Most strings are marshalled as UTF-16 (LPWStr),
        /// and bool returns and parameters are marshalled as a single byte (I1) instead of the
        /// default four-byte Win32 BOOL.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport(NativeDll, EntryPoint = "reset_logging", CallingConvention = CallingConvention.StdCall)]
            public static extern void ResetLoggingC([In, MarshalAs(UnmanagedType.U4)] LogLevel logLevel);

            /// <summary>
            /// The explicit LPStr overrides CharSet.Unicode, so the logger name is sent as an ANSI
            /// string. With BestFitMapping disabled, characters with no ANSI equivalent are not
            /// silently swapped for look-alikes.
            /// </summary>
            [DllImport(NativeDll, EntryPoint = "set_essbase_log_level", CallingConvention = CallingConvention.StdCall,
                CharSet = CharSet.Unicode, BestFitMapping = false)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool SetEssbaseLogLevelC([In, MarshalAs(UnmanagedType.LPStr)] string loggerName,
                [In, MarshalAs(UnmanagedType.U4)] LogLevel logLevel);

            /// <summary>
            /// Receives a raw function pointer produced from a managed delegate. The native side
            /// can call it only while that delegate is still alive.
            /// </summary>
            [DllImport(NativeDll, EntryPoint = "set_essbase_log_method", CallingConvention = CallingConvention.StdCall)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool SetEssbaseLogMethodC(IntPtr logMethod);

            [DllImport(NativeDll, EntryPoint = "configure_members_caching", CallingConvention = CallingConvention.StdCall)]
            public static extern void ConfigureMembersCachingC(uint maxMembersCached, uint shrinkSize);

            [DllImport(NativeDll, EntryPoint = "get_api_version_number", CallingConvention = CallingConvention.StdCall)]
            public static extern long GetApiVersionNumberC();

            [DllImport(NativeDll, EntryPoint = "is_essbase_api_installed", CallingConvention = CallingConvention.StdCall)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool IsEssbaseApiInstalledC(ref long errorCode);

            [DllImport(NativeDll, EntryPoint = "initialize_essbase_api", CallingConvention = CallingConvention.StdCall)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool InitializeEssbaseApiC(ref long errorCode);

            [DllImport(NativeDll, EntryPoint = "free_essbase_api", CallingConvention = CallingConvention.StdCall)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool FreeEssbaseApiC(ref long errorCode);

            /// <summary>
            /// The native side writes the version text into the caller's StringBuilder, limited by
            /// the capacity passed alongside it.
            /// </summary>
            [DllImport(NativeDll, EntryPoint = "get_essbase_api_version", CallingConvention = CallingConvention.StdCall,
                CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool GetEssbaseApiVersionC(StringBuilder versionBuilder,
                [In, MarshalAs(UnmanagedType.U4)] uint capacity, ref long errorCode);

            [DllImport(NativeDll, EntryPoint = "get_essbase_server_version", CallingConvention = CallingConvention.StdCall,
                CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool GetEssbaseServerVersionC(IntPtr connection, StringBuilder versionBuilder,
                [In, MarshalAs(UnmanagedType.U4)] uint capacity, ref long errorCode);

            /// <summary>
            /// Returns a native connection pointer, or zero on failure with errorCode set.
            /// </summary>
            [DllImport(NativeDll, EntryPoint = "open_essbase_connection", CallingConvention = CallingConvention.StdCall,
                CharSet = CharSet.Unicode)]
            public static extern IntPtr OpenEssbaseConnectionC(
                [In, MarshalAs(UnmanagedType.LPWStr)] string serverAddress,
                [In, MarshalAs(UnmanagedType.LPWStr)] string userName, [In, MarshalAs(UnmanagedType.LPWStr)] string password,
                ref long errorCode);

            /// <summary>
            /// Unlike the other calls, errorCode is declared out here, so no initial value is
            /// marshalled in.
            /// </summary>
            [DllImport(NativeDll, EntryPoint = "is_valid_essbase_connection", CallingConvention = CallingConvention.StdCall,
                CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool IsValidEssbaseConnectionC(IntPtr connection, out long errorCode);

            /// <summary>
            /// size is written back with the number of entries in the returned array. The same
            /// count must later go to FreeQualifiedEssbaseCubeNamesC.
            /// </summary>
            [DllImport(NativeDll, EntryPoint = "list_essbase_cubes", CallingConvention = CallingConvention.StdCall,
                CharSet = CharSet.Unicode)]
            public static extern IntPtr ListEssbaseCubesC(IntPtr connection, ref UInt16 size);

            /// <summary>
            /// Success is reported through the separate success flag rather than through the
            /// returned pointer; size is passed in and read back.
            /// </summary>
            [DllImport(NativeDll, EntryPoint = "list_essbase_alias_tables", CallingConvention = CallingConvention.StdCall,
                CharSet = CharSet.Unicode)]
            public static extern IntPtr ListEssbaseAliasTablesC(IntPtr connection,
                [In, MarshalAs(UnmanagedType.LPWStr)] string applicationName, [In, MarshalAs(UnmanagedType.LPWStr)] string cubeName, ref UInt16 size,
                [MarshalAs(UnmanagedType.I1)] ref bool success, ref long errorCode);

            [DllImport(NativeDll, EntryPoint = "list_essbase_cube_information", CallingConvention = CallingConvention.StdCall,
                CharSet = CharSet.Unicode)]
            public static extern IntPtr ListEssbaseCubeInformationC(IntPtr connection,
                [In, MarshalAs(UnmanagedType.LPWStr)] string applicationName, [In, MarshalAs(UnmanagedType.LPWStr)] string cubeName,
                ref long errorCode);

            [DllImport(NativeDll, EntryPoint = "set_active_essbase_cube", CallingConvention = CallingConvention.StdCall,
                CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool SetActiveEssbaseCubeC(IntPtr connection,
                [In, MarshalAs(UnmanagedType.LPWStr)] string applicationName, [In, MarshalAs(UnmanagedType.LPWStr)] string cubeName,
                ref long errorCode);

            /// <summary>
            /// On return, dimensions and dimensionsSize describe a native array that is freed with
            /// FreeEssbaseDimensionNameDataArrayC.
            /// </summary>
            [DllImport(NativeDll, EntryPoint = "check_essbase_outline", CallingConvention = CallingConvention.StdCall,
                CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool CheckEssbaseOutlineC(IntPtr connection,
                [In, MarshalAs(UnmanagedType.I1)] bool useAliasNames, [In, MarshalAs(UnmanagedType.LPWStr)] string aliasTableName,
                [MarshalAs(UnmanagedType.I1)] ref bool hasAccountDimension,
                ref IntPtr dimensions, ref uint dimensionsSize, ref long errorCode);

            [DllImport(NativeDll, EntryPoint = "load_essbase_metadata", CallingConvention = CallingConvention.StdCall,
                CharSet = CharSet.Unicode)]
            public static extern IntPtr LoadEssbaseMetadataC(IntPtr connection,
                [In, MarshalAs(UnmanagedType.I1)] bool useAliasNames, [In, MarshalAs(UnmanagedType.LPWStr)] string aliasTableName,
                ref long errorCode);

            [DllImport(NativeDll, EntryPoint = "load_designated_account_dimension", CallingConvention = CallingConvention.StdCall,  CharSet = CharSet.Unicode)]
            public static extern IntPtr LoadDesignatedAccountDimensionC(IntPtr connection,
                [In, MarshalAs(UnmanagedType.LPWStr)] string dimensionName,
                [In, MarshalAs(UnmanagedType.I1)] bool useAliasNames, [In, MarshalAs(UnmanagedType.LPWStr)] string aliasTableName,
                ref long errorCode);       

            [DllImport(NativeDll, EntryPoint = "prepare_essbase_mdx_query", CallingConvention = CallingConvention.StdCall,
                CharSet = CharSet.Unicode)]
            public static extern IntPtr PrepareEssbaseMdxQueryC(IntPtr connection,
                [In, MarshalAs(UnmanagedType.LPWStr)] string mdxQuery, [In, MarshalAs(UnmanagedType.I1)] bool useAliasNames,
                [In, MarshalAs(UnmanagedType.LPWStr)] string aliasTableName, ref long errorCode);

            [DllImport(NativeDll, EntryPoint = "execute_essbase_mdx_query", CallingConvention = CallingConvention.StdCall)]
            public static extern IntPtr ExecuteEssbaseMdxQueryC(IntPtr query, ref long errorCode);

            [DllImport(NativeDll, EntryPoint = "cancel_essbase_mdx_query", CallingConvention = CallingConvention.StdCall)]
            public static extern void CancelEssbaseMdxQueryC(IntPtr query);

            [DllImport(NativeDll, EntryPoint = "close_essbase_mdx_query", CallingConvention = CallingConvention.StdCall)]
            public static extern void CloseEssbaseMdxQueryC(IntPtr query);

            [DllImport(NativeDll, EntryPoint = "close_essbase_connection", CallingConvention = CallingConvention.StdCall)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool CloseEssbaseConnectionC(IntPtr connection, ref long errorCode);

            [DllImport(NativeDll, EntryPoint = "free_essbase_metadata", CallingConvention = CallingConvention.StdCall)]
            public static extern void FreeEssbaseMetadataC(IntPtr metadata);

            [DllImport(NativeDll, EntryPoint = "free_essbase_mdx_query_result", CallingConvention = CallingConvention.StdCall)]
            public static extern void FreeEssbaseMdxQueryResultC(IntPtr query);

            /// <summary>
            /// Needs the element count the listing call reported, not just the pointer.
            /// </summary>
            [DllImport(NativeDll, EntryPoint = "free_qualified_essbase_cube_names", CallingConvention = CallingConvention.StdCall)]
            public static extern void FreeQualifiedEssbaseCubeNamesC(IntPtr cubeNames, ushort size);

            [DllImport(NativeDll, EntryPoint = "free_essbase_alias_tables", CallingConvention = CallingConvention.StdCall)]
            public static extern void FreeEssbaseAliasTablesC(IntPtr aliasTables, ushort size);

            [DllImport(NativeDll, EntryPoint = "free_essbase_cube_information", CallingConvention = CallingConvention.StdCall)]
            public static extern void FreeEssbaseCubeInformationC(IntPtr handle);

            [DllImport(NativeDll, EntryPoint = "free_essbase_connection", CallingConvention = CallingConvention.StdCall)]
            public static extern void FreeEssbaseConnectionC(IntPtr connection);

            [DllImport(NativeDll, EntryPoint = "free_essbase_dimension_name_data_array", CallingConvention = CallingConvention.StdCall)]
            public static extern void FreeEssbaseDimensionNameDataArrayC(IntPtr handle, uint size);      
        }

        #endregion

        #region Implement INativeMethods

        /// <summary>
        /// Any failure is handled inside SafeExecute, and nothing is returned to the caller.
        /// </summary>
        public void ResetLogging(LogLevel logLevel)
        {
            NativeMethodExecution.SafeExecute(() => NativeMethods.ResetLoggingC(logLevel));
        }
        
        /// <summary>
        /// Native callback signature: the logger name and message arrive as raw pointers and are
        /// decoded inside the wrapper, while the log level is passed by value.
        /// </summary>
        private delegate void EssbaseLogMethodImpl(IntPtr loggerNamePointer, LogLevel logLevel, IntPtr messagePointer);    

        /// <inheritdoc />
        public bool SetEssbaseLogLevel(string loggerName, LogLevel logLevel)
        {
            return NativeMethodExecution.SafeExecute(() => NativeMethods.SetEssbaseLogLevelC(loggerName, logLevel));
        }

        /// <inheritdoc />
        public bool SetEssbaseLogMethod(EssbaseLogMethod logMethod)
        {
            
            // Adapts the native callback to the caller's EssbaseLogMethod. The logger name is
            // decoded as ANSI and the message as UTF-16, matching the LPStr and LPWStr marshalling
            // used elsewhere for these kinds of string.
            EssbaseLogMethodImpl fpLogMethod = delegate (IntPtr loggerNamePointer, LogLevel logLevel, IntPtr messagePointer)
            {
                var loggerName = Marshal.PtrToStringAnsi(loggerNamePointer);
                var message = Marshal.PtrToStringUni(messagePointer);
                logMethod(loggerName, logLevel, message);
            };
            // Prevents the Garbage Collector from removing this callback
            lock (delegates) { delegates.Add(fpLogMethod); }
            // This pointer stays valid only while fpLogMethod is reachable, which the list above
            // ensures.
            var implementationPointer = Marshal.GetFunctionPointerForDelegate(fpLogMethod);
            return NativeMethodExecution.SafeExecute(() => NativeMethods.SetEssbaseLogMethodC(implementationPointer));
        }
        
        /// <inheritdoc />
        public void ConfigureMembersCaching(uint maxMembersCached, uint shrinkSize)
        {
            NativeMethodExecution.SafeExecute(() => NativeMethods.ConfigureMembersCachingC(maxMembersCached, shrinkSize));
        }

        /// <inheritdoc />
        public long GetApiVersionNumber()
        {
             // Has no error code; the version number is returned as is.
             return NativeMethodExecution.SafeExecute(() => NativeMethods.GetApiVersionNumberC());
        }

        /// <inheritdoc />
        public bool IsEssbaseApiInstalled()
        {
            // The result is cached only when true. A false result leaves the flag unset, so the
            // native check runs again on the next call.
            if (!initializedApi)
            {
                // SafeExecute returns the lambda's bool, which becomes the cached flag.
                initializedApi = NativeMethodExecution.SafeExecute(() =>
                {
                    long errCode = 0;
                    if (!NativeMethods.IsEssbaseApiInstalledC(ref errCode))
                    {
                        // A missing API is logged only at Debug level, because false is a normal
                        // answer here.
                        Logger.Debug("Initializing the Essbase API returned an Essbase error code" + errCode.ToString() );
                        return false;
                    }

                    return true;
                });
            }

            return initializedApi;
            
        }
        
        /// <inheritdoc />
        public bool InitializeEssbaseApi(out long errorCode)
        {
            // Lambdas cannot capture out parameters, so the native call writes into a captured
            // local that is then copied to errorCode. The same pattern is used by every method
            // below that reports an error code.
            var errCode = 0L;
            var result = NativeMethodExecution.SafeExecute(() => NativeMethods.InitializeEssbaseApiC(ref errCode));
            errorCode = errCode;
            return result;
        }
        
        /// <inheritdoc />
        public bool FreeEssbaseApi(out long errorCode)
        {
            var errCode = 0L;
            var result = NativeMethodExecution.SafeExecute(() => NativeMethods.FreeEssbaseApiC(ref errCode));
            errorCode = errCode;
            return result;
        }

        /// <inheritdoc />
        public bool GetEssbaseApiVersion(StringBuilder versionBuilder, uint capacity, out long errorCode)
        {
            var errCode = 0L;
            var result = NativeMethodExecution.SafeExecute(() => NativeMethods.GetEssbaseApiVersionC(versionBuilder, capacity, ref errCode));
            errorCode = errCode;
            return result;
        }

        /// <inheritdoc />
        public bool GetEssbaseServerVersion(ConnectionHandle connection, StringBuilder versionBuilder, uint capacity, out long errorCode)
        {
            var errCode = 0L;
            // The connection handle only lends its pointer; ownership stays with the caller.
            var result = NativeMethodExecution.SafeExecute(() => NativeMethods.GetEssbaseServerVersionC(connection.Pointer, versionBuilder, capacity, ref errCode));
            errorCode = errCode;
            return result;
        }

        /// <inheritdoc />
        public ConnectionHandle OpenEssbaseConnection(string serverAddress, string userName, string password, out long errorCode)
        {
            var errCode = 0L;
            var connection = NativeMethodExecution.SafeExecute(() =>
            {
                var ptr = NativeMethods.OpenEssbaseConnectionC(serverAddress, userName, password, ref errCode);
                // A zero pointer becomes null, and errorCode then explains the failure. Any
                // non-zero pointer is owned by the new handle.
                return ptr != IntPtr.Zero ? new ConnectionHandle(ptr) : null;
            });
            errorCode = errCode;
            return connection;
        }

        /// <inheritdoc />
        public bool IsValidEssbaseConnection(ConnectionHandle connection, out long errorCode)
        {
            var errCode = 0L;
            // The captured local can be passed as an out argument inside the lambda, unlike the
            // method's own out parameter.
            var result = NativeMethodExecution.SafeExecute(() => NativeMethods.IsValidEssbaseConnectionC(connection.Pointer, out errCode));
            errorCode = errCode;
            return result;
        }

        /// <inheritdoc />
        public QualifiedCubeNamesHandle ListEssbaseCubes(ConnectionHandle connection)
        {
            // Reports no error code; a null result is the only sign of failure.
            return NativeMethodExecution.SafeExecute(() =>
            {
                // Written by the native call with the number of cube names. The handle keeps it
                // for both ToArray and the later free.
                ushort size = 0;
                var ptr = NativeMethods.ListEssbaseCubesC(connection.Pointer, ref size);
                return ptr != IntPtr.Zero ? new QualifiedCubeNamesHandle(ptr, size) : null;
            });
        }

        /// <inheritdoc />
        public AliasTableInfoHandle ListEssbaseAliasTables(ConnectionHandle connection, string applicationName, string cubeName, out long errorCode)
        {
            var errCode = 0L;
            var aliasTableInfo = NativeMethodExecution.SafeExecute(() =>
            {
                var success = true;
                // Passed in as 100. Whatever the native call leaves in it becomes the handle's
                // Size, which is later passed back to FreeEssbaseAliasTablesC.
                UInt16 size = 100;
                var ptr = NativeMethods.ListEssbaseAliasTablesC(connection.Pointer, applicationName, cubeName, ref size, ref success, ref errCode);
                // The success flag alone decides the result, so if success stays true a handle is
                // created even around a zero pointer.
                return success ? new AliasTableInfoHandle(ptr, size) : null;
            });
            errorCode = errCode;
            return aliasTableInfo;
        }
        
        /// <inheritdoc />
        public CubeInformationHandle ListEssbaseCubeInformation(ConnectionHandle connection, string applicationName, string cubeName, out long errorCode)
        {
            var errCode = 0L;
            var aliasTableInfo = NativeMethodExecution.SafeExecute(() =>
            {
                var ptr = NativeMethods.ListEssbaseCubeInformationC(connection.Pointer, applicationName, cubeName, ref errCode);
                return ptr != IntPtr.Zero ? new CubeInformationHandle(ptr) : null;
            });
            errorCode = errCode;
            return aliasTableInfo;
        }

        /// <inheritdoc />
        public bool SetActiveEssbaseCube(ConnectionHandle connection, string applicationName, string cubeName, out long errorCode)
        {
            var errCode = 0L;
            // Returns the native success flag unchanged, with errorCode carrying the failure
            // reason.
            var result = NativeMethodExecution.SafeExecute(() => NativeMethods.SetActiveEssbaseCubeC(connection.Pointer, applicationName, cubeName, ref errCode));
            errorCode = errCode;
            return result;
        }
        
        /// <inheritdoc />
        public bool CheckEssbaseOutline(ConnectionHandle connection, bool useAliasNames, string aliasTableName, out bool hasAccountDimension, out DimensionNameDataArrayHandle dimensions, out long errorCode)
        {
            UInt32 size = 0;
            var arrayPtr = IntPtr.Zero;
            var errCode = 0L;
            // Starts as true, so if the native call leaves it unchanged, no dimension array handle
            // is created below.
            var hasAccountDimensionFlag = true;
            var result = NativeMethodExecution.SafeExecute(() => 
                    NativeMethods.CheckEssbaseOutlineC(connection.Pointer, useAliasNames, aliasTableName, ref hasAccountDimensionFlag,
                    ref arrayPtr, ref size, ref errCode));
            hasAccountDimension = hasAccountDimensionFlag;
            errorCode = errCode;
            // On failure, any array pointer the native call produced is not wrapped, and
            // dimensions is null.
            if (!result)
            {
                dimensions = null;
                return false;    
            }
            // The dimension array is wrapped only when the outline has no account dimension. For
            // example, result true, flag false and size 3 give a handle over three entries, which
            // is freed later with size 3. With the flag true, dimensions is null even if arrayPtr
            // was set.
            dimensions = hasAccountDimension ? null : new DimensionNameDataArrayHandle(arrayPtr, size);
            return true;
        }
        
        /// <inheritdoc />
        public MetadataHandle LoadEssbaseMetadata(ConnectionHandle connection, bool useAliasNames, string aliasTableName, out long errorCode)
        {
            var errCode = 0L;
            var metadata = NativeMethodExecution.SafeExecute(() =>
            {
                // Same zero-to-null rule as the other loaders. The returned MetadataHandle must
                // later be passed to FreeEssbaseMetadata.
                var ptr = NativeMethods.LoadEssbaseMetadataC(connection.Pointer, useAliasNames, aliasTableName, ref errCode);
                return ptr != IntPtr.Zero ? new MetadataHandle(ptr) : null;
            });
            errorCode = errCode;
            return metadata;
        }
        
        /// <inheritdoc />
        public MetadataHandle LoadDesignatedAccountDimension(ConnectionHandle connection, string dimensionName, bool useAliasNames, string aliasTableName, out long errorCode)
        {
            var errCode = 0L;
            var metadata = NativeMethodExecution.SafeExecute(() =>
            {
                // Takes the dimension name in addition to the alias settings. Its result is
                // wrapped in the same MetadataHandle type as the full metadata load.
                var ptr = NativeMethods.LoadDesignatedAccountDimensionC(connection.Pointer, dimensionName, useAliasNames, aliasTableName, ref errCode);
                return ptr != IntPtr.Zero ? new MetadataHandle(ptr) : null;
            });
            errorCode = errCode;
            return metadata;
        }

        /// <inheritdoc />
        public MdxQueryHandle PrepareEssbaseMdxQuery(ConnectionHandle connection, string mdxQuery, bool useAliasNames, string aliasTableName, out long errorCode)
        {
            var errCode = 0L;
            var query = NativeMethodExecution.SafeExecute(() =>
            {
                // The prepared query handle is what ExecuteEssbaseMdxQuery, CancelEssbaseMdxQuery
                // and CloseEssbaseMdxQuery take.
                var ptr = NativeMethods.PrepareEssbaseMdxQueryC(connection.Pointer, mdxQuery, useAliasNames, aliasTableName, ref errCode);
                return ptr != IntPtr.Zero ? new MdxQueryHandle(ptr) : null;
            });
            errorCode = errCode;
            return query;
        }

        /// <inheritdoc />
        public MdxQueryResultHandle ExecuteEssbaseMdxQuery(MdxQueryHandle query, out long errorCode)
        {
            var errCode = 0L;
            var queryResult = NativeMethodExecution.SafeExecute(() =>
            {
                // Execution takes only the prepared query pointer. The connection is whatever was
                // bound when the query was prepared.
                var ptr = NativeMethods.ExecuteEssbaseMdxQueryC(query.Pointer, ref errCode);
                return ptr != IntPtr.Zero ? new MdxQueryResultHandle(ptr) : null;
            });
            errorCode = errCode;
            return queryResult;
        }

        /// <inheritdoc />
        public void CancelEssbaseMdxQuery(MdxQueryHandle query)
        {
            // This is the only method that tolerates a null handle: a null query is simply
            // ignored. The close and free methods below dereference their handle directly.
            if (query != null)
            {
                NativeMethodExecution.SafeExecute(() => NativeMethods.CancelEssbaseMdxQueryC(query.Pointer));
            }
        }

        /// <inheritdoc />
        public void CloseEssbaseMdxQuery(MdxQueryHandle query)
        {
            // Close takes only the query pointer. Any result produced from it is released
            // separately through FreeEssbaseMdxQueryResult.
            NativeMethodExecution.SafeExecute(() => NativeMethods.CloseEssbaseMdxQueryC(query.Pointer));
        }

        /// <inheritdoc />
        public bool CloseEssbaseConnection(ConnectionHandle connection, out long errorCode)
        {
            var errCode = 0L;
            // Returns the native success flag. Releasing the connection's memory is a separate
            // call, FreeEssbaseConnection.
            var result = NativeMethodExecution.SafeExecute(() => NativeMethods.CloseEssbaseConnectionC(connection.Pointer,ref errCode));
            errorCode = errCode;
            return result;
        }

        /// <inheritdoc />
        public void FreeEssbaseMetadata(MetadataHandle metadata)
        {
            NativeMethodExecution.SafeExecute(() => NativeMethods.FreeEssbaseMetadataC(metadata.Pointer));
        }

        /// <inheritdoc />
        public void FreeEssbaseMdxQueryResult(MdxQueryResultHandle query)
        {
            NativeMethodExecution.SafeExecute(() => NativeMethods.FreeEssbaseMdxQueryResultC(query.Pointer));
        }

        /// <inheritdoc />
        public void FreeQualifiedEssbaseCubeNames(QualifiedCubeNamesHandle handle)
        {
            // Passes the count recorded when the list was created, so the native side frees the
            // same number of entries.
            NativeMethodExecution.SafeExecute(() => NativeMethods.FreeQualifiedEssbaseCubeNamesC(handle.Pointer, handle.Size));
        }

        /// <inheritdoc />
        public void FreeEssbaseAliasTables(AliasTableInfoHandle handle)
        {
            // Passes the Size the native listing call left behind, including the case where it was
            // still 100.
            NativeMethodExecution.SafeExecute(() => NativeMethods.FreeEssbaseAliasTablesC(handle.Pointer, handle.Size));
        }
        
        /// <inheritdoc />
        public void FreeEssbaseCubeInformation(CubeInformationHandle handle)
        {
            NativeMethodExecution.SafeExecute(() => NativeMethods.FreeEssbaseCubeInformationC(handle.Pointer));
        }

        /// <inheritdoc />
        public void FreeEssbaseConnection(ConnectionHandle connection)
        {
            NativeMethodExecution.SafeExecute(() => NativeMethods.FreeEssbaseConnectionC(connection.Pointer));
        }

        /// <inheritdoc />
        public void FreeDimensionNameDataArray(DimensionNameDataArrayHandle handle)
        {
            // Passes back the count reported by CheckEssbaseOutline, which the handle recorded
            // when it was created.
            NativeMethodExecution.SafeExecute(() => NativeMethods.FreeEssbaseDimensionNameDataArrayC(handle.Pointer, handle.Size));
        }
        #endregion
    }
}
