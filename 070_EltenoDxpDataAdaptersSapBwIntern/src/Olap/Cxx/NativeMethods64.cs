/*
 * Exposes the exported C functions of a 64-bit native library through the INativeMethods
 * interface, turning raw pointers into typed handle objects. Every public method routes its
 * platform-invoke call through NativeMethodExecution.SafeExecute as a lambda; error pointers,
 * sizes and array pointers live in locals that the lambda captures and that are read once the call
 * returns. Native resources follow a create, use, free cycle: open, list, prepare, execute and
 * load methods return handles, and each matching Free method hands the pointer (and the element
 * count, for arrays) back. Native errors arrive either through a ref pointer or as a function's
 * return value, and are wrapped in ErrorInformationHandle. The only mutable state is the list of
 * registered logging delegates.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Cxx
{
    /// <summary>
    /// The attribute is applied to the whole class so that calls into unmanaged code skip the
    /// runtime's security stack walk for unmanaged-code permission.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal sealed class NativeMethods64 : INativeMethods
    {
        /// <summary>
        /// This is a constant true because every import below binds to the 64-bit library named in
        /// NativeDll.
        /// </summary>
        public bool Is64BitsArchitecture => true;

        public void InitializeSapBwApi()
        {
            NativeMethodExecution.SafeExecute(NativeMethods.InitializeSapBwApiC);
        }

        public void FreeSapBwApi()
        {
            NativeMethodExecution.SafeExecute(NativeMethods.FreeSapBwApiC);
        }

        /// <summary>
        /// The connection must already be open, because only its raw pointer is passed on. The
        /// three strings reach native code as UTF-16 pointers, as the LPWStr import below declares.
        /// </summary>
        public void CacheSapBwMetadata(
            ConnectionHandle connection, string catalogName, string cubeName, string serializedMetadata)
        {
            NativeMethodExecution.SafeExecute(
                () => NativeMethods.CacheSapBwMetadataC(connection.Pointer, catalogName, cubeName, serializedMetadata));
        }

        public void ResetLogging(LogLevel logLevel)
        {
            NativeMethodExecution.SafeExecute(() => NativeMethods.ResetSapBwLoggingC(logLevel));
        }

        /// <summary>
        /// The logger name is sent as an ANSI string and the level as a 4-byte unsigned value. The
        /// bool result is the native one-byte return value.
        /// </summary>
        public bool SetLogLevel(string loggerName, LogLevel logLevel)
        {
            return NativeMethodExecution.SafeExecute(() => NativeMethods.SetSapBwLogLevelC(loggerName, logLevel));
        }

        /// <summary>
        /// Wraps a managed logging callback so native code can call it through a function pointer.
        /// Each call registers a new wrapper, and none is ever removed from the delegates list.
        /// </summary>
        public bool SetLogMethod(SapBwLogMethod logMethod)
        {
            SapBwLogMethodImpl implementationDelegate =
                (loggerNamePointer, logLevel, messagePointer) => 
                {
                    // Native code supplies the logger name as an ANSI string and the message as a
                    // UTF-16 string, so each pointer is decoded with the matching Marshal method
                    // before the managed callback runs.
                    string loggerName = Marshal.PtrToStringAnsi(loggerNamePointer);
                    string message = Marshal.PtrToStringUni(messagePointer);
                    logMethod(loggerName, logLevel, message);
                };

            // The wrapper must stay reachable for as long as native code may call it. A function
            // pointer from GetFunctionPointerForDelegate does not keep its delegate alive, so
            // without this reference the garbage collector could collect it and a later log call
            // would jump into freed memory. The lock guards the list against concurrent
            // registrations.
            lock (delegates)
            {
                delegates.Add(implementationDelegate);
            }

            // The pointer is taken only after the delegate is rooted in the list, so it cannot be
            // collected between these steps.
            IntPtr implementationPointer =
                Marshal.GetFunctionPointerForDelegate(implementationDelegate);

            return NativeMethodExecution.SafeExecute(() => NativeMethods.SetSapBwLogMethodC(implementationPointer));
        }

        /// <summary>
        /// The caller's builder is filled by native code as a UTF-16 buffer, and capacity tells the
        /// native side how much room it has. The builder's own capacity should therefore be no
        /// smaller than the value passed.
        /// </summary>
        public bool GetSapBwApiVersion(StringBuilder versionBuilder, uint capacity, out int errorCode)
        {
            // C# does not allow an out parameter to be captured by a lambda. The native error code
            // is therefore written into this local first and copied to errorCode after the call.
            int errCode = 0;
            var result = NativeMethodExecution.SafeExecute(
                () => NativeMethods.GetSapBwApiVersionC(versionBuilder, capacity, ref errCode));
            errorCode = errCode;
            return result;
        }

        public void DefineSapBwSettings(int connectionIdleTime)
        {
            NativeMethodExecution.SafeExecute(() => NativeMethods.DefineSapBwSettingsC(connectionIdleTime));
        }

        /// <summary>
        /// Native code takes these arguments in a different order than this method does: language
        /// comes before integratedSecurity, and the three SNC values come after password. Any
        /// change to either signature must keep the call below aligned with the import.
        /// </summary>
        public ConnectionHandle OpenSapBwConnection(
            string serverAddress, string client, string systemNumber, string sncPartnerName,
            string sncLibPath, string sncQop,
            string language, bool integratedSecurity, string userName, string password, string rfcTraceLevel,
            string keyDate, out ErrorInformationHandle errorInfo)
        {
            // The native call fills this pointer through its ref parameter, and it is read after
            // SafeExecute returns. It starts at zero so an untouched value means no error was
            // reported.
            IntPtr errPtr = IntPtr.Zero;
            ConnectionHandle conn = NativeMethodExecution.SafeExecute(() =>
                {
                    IntPtr ptr = NativeMethods.OpenSapBwConnectionC(
                        serverAddress,
                        client,
                        systemNumber,
                        language,
                        integratedSecurity,
                        userName,
                        password,
                        sncPartnerName,
                        sncLibPath,
                        sncQop,
                        rfcTraceLevel,
                        keyDate,
                        ref errPtr);
                    // Success is judged only by the returned connection pointer. A zero pointer
                    // yields null, which drives the error branch below.
                    return ptr != IntPtr.Zero ? new ConnectionHandle(ptr) : null;
                });
            // errorInfo is set only when no connection was made, and it wraps whatever errPtr then
            // holds. When a connection exists, errorInfo is null and the caller owns the
            // connection handle.
            errorInfo = conn != null ? null : new ErrorInformationHandle(errPtr);
            return conn;
        }

        /// <summary>
        /// This works like OpenSapBwConnection, but takes message-server routing values in place of
        /// a fixed server and system number. The argument order here matches the native import
        /// exactly.
        /// </summary>
        public ConnectionHandle OpenSapBwLoadBalancedConnection(
            string hostAddress, string group, string messageServer, string client, string systemId,
            string language, bool integratedSecurity, string userName, string password, string sncPartnerName,
            string sncLibPath, string sncQop, string rfcTraceLevel, string keyDate, out ErrorInformationHandle errorInfo)
        {
            IntPtr errPtr = IntPtr.Zero;
            ConnectionHandle conn = NativeMethodExecution.SafeExecute(() =>
            {
                IntPtr ptr = NativeMethods.OpenSapBwLoadBalancedConnectionC(
                    hostAddress,
                    group,
                    messageServer,
                    client,
                    systemId,
                    language,
                    integratedSecurity,
                    userName,
                    password,
                    sncPartnerName, 
                    sncLibPath, 
                    sncQop,
                    rfcTraceLevel,
                    keyDate,
                    ref errPtr);
                return ptr != IntPtr.Zero ? new ConnectionHandle(ptr) : null;
            });
            // As with the direct connection, a null connection is the only trigger for building an
            // error handle from errPtr.
            errorInfo = conn != null ? null : new ErrorInformationHandle(errPtr);
            return conn;
        }

        /// <summary>
        /// Only closes the native connection. The native memory behind the handle is released
        /// separately by FreeSapBwConnection, so a caller that closes the connection still has to
        /// free it.
        /// </summary>
        public bool CloseSapBwConnection(ConnectionHandle connection)
        {
            return
                NativeMethodExecution.SafeExecute(() => NativeMethods.CloseSapBwConnectionC(connection.Pointer));
        }

        public void FreeSapBwConnection(ConnectionHandle connection)
        {
            NativeMethodExecution.SafeExecute(() => NativeMethods.FreeSapBwConnectionC(connection.Pointer));
        }

        public CatalogInformationsHandle ListSapBwCatalogs(
            ConnectionHandle connection, out ErrorInformationHandle errorInfo)
        {
            // In the list and lookup methods the error pointer decides success, not the returned
            // pointer. A zero data pointer with size 0 and no error therefore counts as a valid,
            // empty result.
            IntPtr errPtr = IntPtr.Zero;
            CatalogInformationsHandle informations = NativeMethodExecution.SafeExecute(() =>
            {
                // Native code writes the element count here. The count is stored in the handle
                // because the matching Free function needs it to release the array.
                uint size = 0;
                IntPtr ptr = NativeMethods.ListSapBwCatalogsC(connection.Pointer, ref size, ref errPtr);
                return errPtr != IntPtr.Zero ? null : new CatalogInformationsHandle(ptr, size);
            });
            // Because the lambda returns null only when errPtr was set, a null result always pairs
            // with a nonzero error pointer here.
            errorInfo = informations != null ? null : new ErrorInformationHandle(errPtr);
            return informations;
        }

        /// <summary>
        /// Passes both the pointer and the element count recorded when the list was created. A size
        /// that differs from the one native code returned would misdescribe the array being freed.
        /// </summary>
        public void FreeSapBwCatalogInformations(CatalogInformationsHandle handle)
        {
            NativeMethodExecution.SafeExecute(() => NativeMethods.FreeSapBwCatalogInformationsC(handle.Pointer, handle.Size));
        }

        /// <summary>
        /// Follows the same pattern as ListSapBwCatalogs, limited to one catalog. The result must
        /// be released with FreeQualifiedSapBwCubeNames.
        /// </summary>
        public QualifiedCubeNamesHandle ListSapBwCubes(
            ConnectionHandle connection, string catalogName, out ErrorInformationHandle errorInfo)
        {
            IntPtr errPtr = IntPtr.Zero;
            QualifiedCubeNamesHandle cubes = NativeMethodExecution.SafeExecute(() =>
            {
                uint size = 0;
                IntPtr ptr = NativeMethods.ListSapBwCubesC(connection.Pointer, catalogName, ref size, ref errPtr);
                return errPtr != IntPtr.Zero ? null : new QualifiedCubeNamesHandle(ptr, size);
            });
            errorInfo = cubes != null ? null : new ErrorInformationHandle(errPtr);
            return cubes;
        }

        public void FreeQualifiedSapBwCubeNames(QualifiedCubeNamesHandle handle)
        {
            NativeMethodExecution.SafeExecute(
                () => NativeMethods.FreeQualifiedSapBwCubeNamesC(handle.Pointer, handle.Size));
        }

        /// <summary>
        /// Returns the same array type as ListSapBwCubes, filtered by native code to the named
        /// cube. An empty array with no error is a successful lookup that found nothing, not an
        /// error.
        /// </summary>
        public QualifiedCubeNamesHandle ContainsSapBwCube(
            ConnectionHandle connection, string catalogName, string cubeName, out ErrorInformationHandle errorInfo)
        {
            IntPtr errPtr = IntPtr.Zero;
            QualifiedCubeNamesHandle cubes = NativeMethodExecution.SafeExecute(() =>
            {
                uint size = 0;
                IntPtr ptr = NativeMethods.ContainsSapBwCubeC(connection.Pointer, catalogName, cubeName, ref size, ref errPtr);
                return errPtr != IntPtr.Zero ? null : new QualifiedCubeNamesHandle(ptr, size);
            });
            errorInfo = cubes != null ? null : new ErrorInformationHandle(errPtr);
            return cubes;
        }

        /// <summary>
        /// Unlike the other creators, this wraps the returned pointer unconditionally with no error
        /// channel. A zero pointer therefore still produces a LoadMetadataHandle.
        /// </summary>
        public LoadMetadataHandle PrepareSapBwLoadMetadata(ConnectionHandle connection)
        {
            return new LoadMetadataHandle(
                NativeMethodExecution.SafeExecute(
                    () => NativeMethods.PrepareSapBwLoadMetadataC(connection.Pointer)));
        }

        /// <summary>
        /// The metadata handle and the error handle are derived independently: metadata from the
        /// returned pointer, the error from errPtr. A caller must check both, because native code
        /// could in principle report an error and still return data, or return neither.
        /// </summary>
        public ErrorInformationHandle ExecuteSapBwLoadMetadata(
            LoadMetadataHandle operation, MetadataExtensions metadataExtensions, string catalogName, string cubeName, 
            out MetadataHandle metadataHandle)
        {
            IntPtr errPtr = IntPtr.Zero;
            metadataHandle = NativeMethodExecution.SafeExecute(() =>
            {
                IntPtr ptr =
                    NativeMethods.ExecuteSapBwLoadMetadataC(operation.Pointer, metadataExtensions, catalogName, cubeName, ref errPtr);
                return ptr != IntPtr.Zero ? new MetadataHandle(ptr) : null;
            });
            return errPtr != IntPtr.Zero ? new ErrorInformationHandle(errPtr) : null;
        }

        /// <summary>
        /// Cancellation and release are separate calls. A cancelled load operation still has to be
        /// passed to FreeSapBwLoadMetadata.
        /// </summary>
        public void CancelSapBwLoadMetadata(LoadMetadataHandle handle)
        {
            NativeMethodExecution.SafeExecute(() => NativeMethods.CancelSapBwLoadMetadataC(handle.Pointer));
        }

        public void FreeSapBwLoadMetadata(LoadMetadataHandle handle)
        {
            NativeMethodExecution.SafeExecute(() => NativeMethods.FreeSapBwLoadMetadataC(handle.Pointer));
        }

        /// <summary>
        /// Releases the metadata object produced by ExecuteSapBwLoadMetadata. This is separate from
        /// freeing the load operation that produced it.
        /// </summary>
        public void FreeSapBwMetadata(MetadataHandle handle)
        {
            NativeMethodExecution.SafeExecute(() => NativeMethods.FreeSapBwMetadataC(handle.Pointer));
        }

        /// <summary>
        /// Creates a native query object from the MDX text. The two enum values are marshalled as
        /// 4-byte unsigned values, so their underlying numbers must match what native code expects.
        /// </summary>
        public ErrorInformationHandle PrepareSapBwMdxQuery(
            ConnectionHandle connection,
            QueryInterface queryInterface,
            QueryExecutionMode executionMode,
            string mdxQuery, string catalogName, string cubeName,
            out MdxQueryHandle queryHandle)
        {
            IntPtr errPtr = IntPtr.Zero;
            queryHandle = NativeMethodExecution.SafeExecute(() =>
            {
                IntPtr ptr = NativeMethods.PrepareSapBwMdxQueryC(
                connection.Pointer, queryInterface, executionMode, mdxQuery, catalogName, cubeName, ref errPtr);
                return ptr != IntPtr.Zero ? new MdxQueryHandle(ptr) : null;
            });
            // As in metadata loading, the out handle and the returned error are derived
            // independently, so both need checking.
            return errPtr != IntPtr.Zero ? new ErrorInformationHandle(errPtr) : null;
        }

        /// <summary>
        /// Runs a previously prepared query. The prepared query handle stays owned by the caller
        /// and is freed separately from the result handle produced here.
        /// </summary>
        public ErrorInformationHandle ExecuteSapBwMdxQuery(
            MdxQueryHandle queryHandle, out MdxQueryResultHandle queryResultHandle)
        {
            IntPtr errPtr = IntPtr.Zero;
            queryResultHandle = NativeMethodExecution.SafeExecute(() =>
            {
                IntPtr ptr = NativeMethods.ExecuteSapBwMdxQueryC(queryHandle.Pointer, ref errPtr);
                return ptr != IntPtr.Zero ? new MdxQueryResultHandle(ptr) : null;
            });
            return errPtr != IntPtr.Zero ? new ErrorInformationHandle(errPtr) : null;
        }

        /// <summary>
        /// Cancel does not release the query. FreeSapBwMdxQuery still has to be called for it.
        /// </summary>
        public void CancelSapBwMdxQuery(MdxQueryHandle queryHandle)
        {
            NativeMethodExecution.SafeExecute(() => NativeMethods.CancelSapBwMdxQueryC(queryHandle.Pointer));
        }

        public void FreeSapBwMdxQuery(MdxQueryHandle handle)
        {
            NativeMethodExecution.SafeExecute(() => NativeMethods.FreeSapBwMdxQueryC(handle.Pointer));
        }

        public void FreeSapBwMdxQueryResult(MdxQueryResultHandle handle)
        {
            NativeMethodExecution.SafeExecute(() => NativeMethods.FreeSapBwMdxQueryResultC(handle.Pointer));
        }

        /// <summary>
        /// Here the native function reports failure through its return value, an error pointer, and
        /// delivers the member array and its count through ref parameters. The roles are reversed
        /// compared with the list methods above.
        /// </summary>
        public ErrorInformationHandle LoadSapBwHierarchyMembers(
            ConnectionHandle connection, string catalogName, string cubeName, string hierarchyUniqueName,
            out MemberDataArrayHandle membersHandle)
        {
            // These locals sit outside the lambda so that native code can fill them through ref
            // and this method can read them after SafeExecute returns.
            uint size = 0;
            IntPtr arrayPtr = IntPtr.Zero;
            ErrorInformationHandle errorInfo = NativeMethodExecution.SafeExecute(() =>
            {
                IntPtr strPtr = NativeMethods.LoadSapBwHierarchyMembersC(
                    connection.Pointer, catalogName, cubeName, hierarchyUniqueName,
                    ref arrayPtr, ref size);
                return strPtr != IntPtr.Zero ? new ErrorInformationHandle(strPtr) : null;
            });
            // The members handle is built only when no error came back. On success it wraps
            // whatever pointer and count native code wrote, which may be zero and 0.
            membersHandle = errorInfo == null ? new MemberDataArrayHandle(arrayPtr, size) : null;
            return errorInfo;
        }

        /// <summary>
        /// Works like LoadSapBwHierarchyMembers, but asks for the children of one member identified
        /// by memberUniqueName.
        /// </summary>
        public ErrorInformationHandle LoadSapBwHierarchyMemberChildren(
            ConnectionHandle connection, string catalogName, string cubeName, string hierarchyUniqueName, 
            string memberUniqueName, 
            out MemberDataArrayHandle membersHandle)
        {
            uint size = 0;
            IntPtr arrayPtr = IntPtr.Zero;
            ErrorInformationHandle errorInfo = NativeMethodExecution.SafeExecute(() =>
            {
                IntPtr strPtr = NativeMethods.LoadSapBwHierarchyMemberChildrenC(
                    connection.Pointer, catalogName, cubeName, hierarchyUniqueName,
                    memberUniqueName,
                    ref arrayPtr, ref size);
                return strPtr != IntPtr.Zero ? new ErrorInformationHandle(strPtr) : null;
            });
            membersHandle = errorInfo == null ? new MemberDataArrayHandle(arrayPtr, size) : null;
            return errorInfo;
        }

        /// <summary>
        /// Frees any member array produced by the hierarchy loaders or by member validation, using
        /// the count stored in the handle.
        /// </summary>
        public void FreeSapBwHierarchyMembers(MemberDataArrayHandle handle)
        {
            NativeMethodExecution.SafeExecute(() => NativeMethods.FreeSapBwHierarchyMembersC(handle.Pointer, handle.Size));
        }

        /// <summary>
        /// Same contract as LoadSapBwHierarchyMembers: a returned error pointer means failure, and
        /// otherwise the array and count filled by native code are wrapped.
        /// </summary>
        public ErrorInformationHandle LoadPrunedSapBwHierarchyAllMembers(
            ConnectionHandle connection, string catalogName, string cubeName, string hierarchyUniqueName,
            out MemberDataArrayHandle membersHandle)
        {
            uint size = 0;
            IntPtr arrayPtr = IntPtr.Zero;
            ErrorInformationHandle errorInfo = NativeMethodExecution.SafeExecute(() =>
            {
                IntPtr strPtr = NativeMethods.LoadPrunedSapBwHierarchyAllMembersC(
                    connection.Pointer, catalogName, cubeName, hierarchyUniqueName,
                    ref arrayPtr, ref size);
                return strPtr != IntPtr.Zero ? new ErrorInformationHandle(strPtr) : null;
            });
            membersHandle = errorInfo == null ? new MemberDataArrayHandle(arrayPtr, size) : null;
            return errorInfo;
        }

        /// <summary>
        /// Sends both a caption and a unique name along with the hierarchy. Results come back as a
        /// member array under the same error-or-array rule as the hierarchy loaders.
        /// </summary>
        public ErrorInformationHandle SapBwMemberValidation(
            ConnectionHandle connection, string catalogName, string cubeName, string hierarchyUniqueName,
            string memberCaption, string memberUniqueName,
            out MemberDataArrayHandle membersHandle)
        {
            uint size = 0;
            IntPtr arrayPtr = IntPtr.Zero;
            ErrorInformationHandle errorInfo = NativeMethodExecution.SafeExecute(() =>
            {
                IntPtr strPtr = NativeMethods.SapBwMemberValidationC(
                    connection.Pointer, catalogName, cubeName, hierarchyUniqueName,
                    memberCaption, memberUniqueName, ref arrayPtr, ref size);
                return strPtr != IntPtr.Zero ? new ErrorInformationHandle(strPtr) : null;
            });
            membersHandle = errorInfo == null ? new MemberDataArrayHandle(arrayPtr, size) : null;
            return errorInfo;
        }

        /// <summary>
        /// Error handles from every method above are released here, whichever channel they came
        /// through.
        /// </summary>
        public void FreeSapBwErrorInformation(ErrorInformationHandle handle)
        {
            NativeMethodExecution.SafeExecute(() => NativeMethods.FreeSapBwErrorInformationC(handle.Pointer));
        }

        /// <summary>
        /// Every import below resolves against this one library file, so the process must be 64-bit
        /// for it to load.
        /// </summary>
        private const string NativeDll = "Elteno.Dxp.Data.Adapters.SapBwNative64.dll";

        /// <summary>
        /// Holds the raw platform-invoke declarations. Each EntryPoint must match a symbol exported
        /// by the native library, and each parameter list must match the native function's order
        /// and types exactly.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport(NativeDll, EntryPoint = "initialize_sapbw_api")]
            public static extern void InitializeSapBwApiC();

            [DllImport(NativeDll, EntryPoint = "free_sapbw_api")]
            public static extern void FreeSapBwApiC();

            /// <summary>
            /// The data is passed as UTF-16 pointers. Nothing comes back, so failures are not
            /// reported to the caller.
            /// </summary>
            [DllImport(NativeDll, EntryPoint = "cache_sapbw_metadata", CharSet = CharSet.Unicode)]
            public static extern void CacheSapBwMetadataC(
                IntPtr connection,
                [In, MarshalAs(UnmanagedType.LPWStr)] string catalogName,
                [In, MarshalAs(UnmanagedType.LPWStr)] string cubeName,
                [In, MarshalAs(UnmanagedType.LPWStr)] string serializedMetadata);

            [DllImport(NativeDll, EntryPoint = "reset_sapbw_logging")]
            public static extern void ResetSapBwLoggingC(
                [In, MarshalAs(UnmanagedType.U4)] LogLevel logLevel);

            /// <summary>
            /// The logger name is marshalled as ANSI, matching the ANSI decoding in the log
            /// callback. With BestFitMapping off, characters that have no ANSI equivalent are not
            /// silently replaced by look-alike characters. The I1 return reads the result as a
            /// one-byte bool instead of the default four-byte Win32 BOOL.
            /// </summary>
            [DllImport(NativeDll, EntryPoint = "set_sapbw_log_level", CharSet = CharSet.Unicode, BestFitMapping = false)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool SetSapBwLogLevelC(
                [In, MarshalAs(UnmanagedType.LPStr)] string loggerName,
                [In, MarshalAs(UnmanagedType.U4)] LogLevel logLevel);

            /// <summary>
            /// Receives the raw function pointer of a rooted delegate, not the delegate itself.
            /// </summary>
            [DllImport(NativeDll, EntryPoint = "set_sapbw_log_method")]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool SetSapBwLogMethodC(IntPtr logMethod);

            /// <summary>
            /// The builder is marshalled as a writable UTF-16 buffer because of CharSet.Unicode.
            /// The capacity is sent as a 4-byte unsigned value.
            /// </summary>
            [DllImport(NativeDll, EntryPoint = "get_sapbw_api_version", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool GetSapBwApiVersionC(
                StringBuilder versionBuilder,
                [In, MarshalAs(UnmanagedType.U4)] uint capacity,
                ref int errorCode);

            [DllImport(NativeDll, EntryPoint = "define_sapbw_settings", CharSet = CharSet.Unicode)]
            public static extern void DefineSapBwSettingsC(
                [In, MarshalAs(UnmanagedType.I4)] int connectionIdleTime);

            /// <summary>
            /// Boolean parameters are marshalled as one byte (I1), and the error pointer is filled
            /// through ref. The order of these parameters is the one the native function expects.
            /// </summary>
            [DllImport(NativeDll, EntryPoint = "open_sapbw_connection", CharSet = CharSet.Unicode)]
            public static extern IntPtr OpenSapBwConnectionC(
                [In, MarshalAs(UnmanagedType.LPWStr)] string serverAddress,
                [In, MarshalAs(UnmanagedType.LPWStr)] string client,
                [In, MarshalAs(UnmanagedType.LPWStr)] string systemNumber,
                [In, MarshalAs(UnmanagedType.LPWStr)] string language,
                [In, MarshalAs(UnmanagedType.I1)] bool integratedSecurity,
                [In, MarshalAs(UnmanagedType.LPWStr)] string userName,
                [In, MarshalAs(UnmanagedType.LPWStr)] string password,
                [In, MarshalAs(UnmanagedType.LPWStr)] string sncPartnerName,
                [In, MarshalAs(UnmanagedType.LPWStr)] string sncLibPath, 
                [In, MarshalAs(UnmanagedType.LPWStr)] string sncQop,
                [In, MarshalAs(UnmanagedType.LPWStr)] string rfcTraceLevel,
                [In, MarshalAs(UnmanagedType.LPWStr)] string keyDate,
                ref IntPtr errorInfo);

            [DllImport(NativeDll, EntryPoint = "open_sapbw_load_balanced_connection", CharSet = CharSet.Unicode)]
            public static extern IntPtr OpenSapBwLoadBalancedConnectionC(
                [In, MarshalAs(UnmanagedType.LPWStr)] string hostAddress,
                [In, MarshalAs(UnmanagedType.LPWStr)] string group,
                [In, MarshalAs(UnmanagedType.LPWStr)] string messageServer,
                [In, MarshalAs(UnmanagedType.LPWStr)] string client,
                [In, MarshalAs(UnmanagedType.LPWStr)] string systemId,
                [In, MarshalAs(UnmanagedType.LPWStr)] string language,
                [In, MarshalAs(UnmanagedType.I1)] bool integratedSecurity,
                [In, MarshalAs(UnmanagedType.LPWStr)] string userName,
                [In, MarshalAs(UnmanagedType.LPWStr)] string password,
                [In, MarshalAs(UnmanagedType.LPWStr)] string sncPartnerName,
                [In, MarshalAs(UnmanagedType.LPWStr)] string sncLibPath, 
                [In, MarshalAs(UnmanagedType.LPWStr)] string sncQop,
                [In, MarshalAs(UnmanagedType.LPWStr)] string rfcTraceLevel,
                [In, MarshalAs(UnmanagedType.LPWStr)] string keyDate,
                ref IntPtr errorInfo);

            /// <summary>
            /// Returns a one-byte bool and, unlike the free functions, reports whether the close
            /// succeeded.
            /// </summary>
            [DllImport(NativeDll, EntryPoint = "close_sapbw_connection", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool CloseSapBwConnectionC(IntPtr connection);

            [DllImport(NativeDll, EntryPoint = "free_sapbw_connection")]
            public static extern void FreeSapBwConnectionC(IntPtr connection);

            /// <summary>
            /// The returned pointer is the array itself, while size and errorInfo are output
            /// parameters written by native code.
            /// </summary>
            [DllImport(NativeDll, EntryPoint = "list_sapbw_catalogs")]
            public static extern IntPtr ListSapBwCatalogsC(IntPtr connection, ref uint size, ref IntPtr errorInfo);

            /// <summary>
            /// The count must be the one returned alongside the pointer by ListSapBwCatalogsC.
            /// </summary>
            [DllImport(NativeDll, EntryPoint = "free_sapbw_catalog_informations")]
            public static extern void FreeSapBwCatalogInformationsC(IntPtr handle, uint size);

            [DllImport(NativeDll, EntryPoint = "list_sapbw_cubes", CharSet = CharSet.Unicode)]
            public static extern IntPtr ListSapBwCubesC(
                IntPtr connection,
                [In, MarshalAs(UnmanagedType.LPWStr)] string catalogName,
                ref uint size,
                ref IntPtr errorInfo);

            [DllImport(NativeDll, EntryPoint = "free_qualified_sapbw_cube_names")]
            public static extern void FreeQualifiedSapBwCubeNamesC(IntPtr handle, uint size);

            [DllImport(NativeDll, EntryPoint = "contains_sapbw_cube", CharSet = CharSet.Unicode)]
            public static extern IntPtr ContainsSapBwCubeC(
                IntPtr connection,
                [In, MarshalAs(UnmanagedType.LPWStr)] string catalogName,
                [In, MarshalAs(UnmanagedType.LPWStr)] string cubeName,
                ref uint size,
                ref IntPtr errorInfo);

            [DllImport(NativeDll, EntryPoint = "prepare_sapbw_load_metadata")]
            public static extern IntPtr PrepareSapBwLoadMetadataC(IntPtr connection);

            /// <summary>
            /// The extensions value is marshalled as a signed 4-byte integer (I4), unlike the U4
            /// enums elsewhere.
            /// </summary>
            [DllImport(NativeDll, EntryPoint = "execute_sapbw_load_metadata", CharSet = CharSet.Unicode)]
            public static extern IntPtr ExecuteSapBwLoadMetadataC(
                IntPtr operation,
                [In, MarshalAs(UnmanagedType.I4)] MetadataExtensions metadataExtensions,
                [In, MarshalAs(UnmanagedType.LPWStr)] string catalogName,
                [In, MarshalAs(UnmanagedType.LPWStr)] string cubeName,
                ref IntPtr errorInfo);

            [DllImport(NativeDll, EntryPoint = "cancel_sapbw_load_metadata")]
            public static extern void CancelSapBwLoadMetadataC(IntPtr handle);

            [DllImport(NativeDll, EntryPoint = "free_sapbw_load_metadata")]
            public static extern void FreeSapBwLoadMetadataC(IntPtr handle);

            [DllImport(NativeDll, EntryPoint = "free_sapbw_metadata")]
            public static extern void FreeSapBwMetadataC(IntPtr handle);

            [DllImport(NativeDll, EntryPoint = "prepare_sapbw_mdx_query", CharSet = CharSet.Unicode)]
            public static extern IntPtr PrepareSapBwMdxQueryC(
                IntPtr connection,
                [In, MarshalAs(UnmanagedType.U4)] QueryInterface queryInterface,
                [In, MarshalAs(UnmanagedType.U4)] QueryExecutionMode executionMode,
                [In, MarshalAs(UnmanagedType.LPWStr)] string mdxQuery,
                [In, MarshalAs(UnmanagedType.LPWStr)] string catalogName,
                [In, MarshalAs(UnmanagedType.LPWStr)] string cubeName,
                ref IntPtr errorInfo);

            [DllImport(NativeDll, EntryPoint = "execute_sapbw_mdx_query", CharSet = CharSet.Unicode)]
            public static extern IntPtr ExecuteSapBwMdxQueryC(
                IntPtr queryHandle,
                ref IntPtr errorInfo);

            [DllImport(NativeDll, EntryPoint = "cancel_sapbw_mdx_query")]
            public static extern void CancelSapBwMdxQueryC(IntPtr queryHandle);

            [DllImport(NativeDll, EntryPoint = "free_sapbw_mdx_query")]
            public static extern void FreeSapBwMdxQueryC(IntPtr handle);

            [DllImport(NativeDll, EntryPoint = "free_sapbw_mdx_query_result")]
            public static extern void FreeSapBwMdxQueryResultC(IntPtr handle);

            /// <summary>
            /// The return value is the error pointer, while the member array and its count come
            /// back through result and size.
            /// </summary>
            [DllImport(NativeDll, EntryPoint = "load_sapbw_hierarchy_members", CharSet = CharSet.Unicode)]
            public static extern IntPtr LoadSapBwHierarchyMembersC(
                IntPtr connection,
                [In, MarshalAs(UnmanagedType.LPWStr)] string catalogName,
                [In, MarshalAs(UnmanagedType.LPWStr)] string cubeName,
                [In, MarshalAs(UnmanagedType.LPWStr)] string hierarchyUniqueName,
                ref IntPtr result,
                ref uint size);

            [DllImport(NativeDll, EntryPoint = "load_sapbw_hierarchy_member_children", CharSet = CharSet.Unicode)]
            public static extern IntPtr LoadSapBwHierarchyMemberChildrenC(
                IntPtr connection,
                [In, MarshalAs(UnmanagedType.LPWStr)] string catalogName,
                [In, MarshalAs(UnmanagedType.LPWStr)] string cubeName,
                [In, MarshalAs(UnmanagedType.LPWStr)] string hierarchyUniqueName,
                [In, MarshalAs(UnmanagedType.LPWStr)] string memberUniqueName,
                ref IntPtr result,
                ref uint size);

            /// <summary>
            /// Shared release function for every member array returned by the loaders and by member
            /// validation.
            /// </summary>
            [DllImport(NativeDll, EntryPoint = "free_sapbw_hierarchy_members")]
            public static extern void FreeSapBwHierarchyMembersC(IntPtr handle, uint size);

            [DllImport(NativeDll, EntryPoint = "load_pruned_sap_bw_hierarchy_all_members", CharSet = CharSet.Unicode)]
            public static extern IntPtr LoadPrunedSapBwHierarchyAllMembersC(
                IntPtr connection,
                [In, MarshalAs(UnmanagedType.LPWStr)] string catalogName,
                [In, MarshalAs(UnmanagedType.LPWStr)] string cubeName,
                [In, MarshalAs(UnmanagedType.LPWStr)] string hierarchyUniqueName,
                ref IntPtr result,
                ref uint size);

            [DllImport(NativeDll, EntryPoint = "sapbw_member_validation", CharSet = CharSet.Unicode)]
            public static extern IntPtr SapBwMemberValidationC(
                IntPtr connection,
                [In, MarshalAs(UnmanagedType.LPWStr)] string catalogName,
                [In, MarshalAs(UnmanagedType.LPWStr)] string cubeName,
                [In, MarshalAs(UnmanagedType.LPWStr)] string hierarchyUniqueName,
                [In, MarshalAs(UnmanagedType.LPWStr)] string memberCaption,
                [In, MarshalAs(UnmanagedType.LPWStr)] string memberUniqueName,
                ref IntPtr result,
                ref uint size);

            /// <summary>
            /// Releases an error object whether it came from a ref parameter or from a function's
            /// return value.
            /// </summary>
            [DllImport(NativeDll, EntryPoint = "free_sapbw_error_information")]
            public static extern void FreeSapBwErrorInformationC(IntPtr handle);
        }

        /// <summary>
        /// The managed signature native code calls for logging: two string pointers decoded by the
        /// wrapper, plus a level passed by value.
        /// </summary>
        private delegate void SapBwLogMethodImpl(IntPtr loggerNamePointer, LogLevel logLevel, IntPtr messagePointer);
        /// <summary>
        /// Keeps every registered log wrapper reachable for the lifetime of this instance. Native
        /// code holds only function pointers to these delegates, and those pointers do not keep
        /// them alive.
        /// </summary>
        private readonly List<Delegate> delegates = new List<Delegate>();
    }
}
