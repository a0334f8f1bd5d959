using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Odbo;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Cxx
{
    /// <summary>
    /// The signature of the method that a .NET application can provide for logging in to native code.
    /// </summary>
    /// <param name="loggerName">A specific logger identifier or null to set for all loggers.</param>
    /// <param name="logLevel">The level requesting logging.</param>
    /// <param name="message">The message to log.</param>
    /// <remarks>
    /// This is the signature of the callback method (or delegate) that the managed code provides to the native code
    /// via the call to SetLogMethod and through which the native code logs.
    /// </remarks>
    internal delegate void SapBwLogMethod(string loggerName, LogLevel logLevel, string message);

    /// <summary>
    /// Interface for definition of P/Invoke methods. (The intention is that this interface be used by a single class
    /// whose only responsibility it is to define P/Invoke methods. For all intents and purposes, the implementation
    /// class is internal.) It should be noted that nothing is expected to be defined as exported (<c>__declspec(export)</c>)
    /// and nothing else is tagged with <c>extern "C"</c>.
    /// </summary>
    internal interface INativeMethods
    {
        /// <summary>
        /// Reports whether or not the wrapper and SAP BW API have been loaded to the corresponding 64-bit counterparts.
        /// </summary>
        bool Is64BitsArchitecture { get; }

        /// <summary>
        /// Prepares the SAP BW wrapper for execution by mostly initiating the SAP BW API. Should be called prior to any
        /// other operations.
        /// </summary>
        void InitializeSapBwApi();

        /// <summary>
        /// Frees SAP BW API. Should only be called after all connections have been freed or otherwise closed.
        /// </summary>
        void FreeSapBwApi();

        /// <summary>
        /// Caches SAP BW server metadata for a specific catalog and cube.
        /// </summary>
        /// <param name="connection">An existing connection.</param>
        /// <param name="catalogName">An optional catalog name.</param>
        /// <param name="cubeName">The cube name.</param>
        /// <param name="serializedMetadata">A binary from the underlying ODBO connection representing OLAP metadata.</param>
        void CacheSapBwMetadata(ConnectionHandle connection, string catalogName, string cubeName, string serializedMetadata);

        /// <summary>
        /// Resets logging behavior by setting log level for all loggers.
        /// </summary>
        /// <param name="logLevel">The log level to set.</param>
        void ResetLogging(LogLevel logLevel);

        /// <summary>
        /// Sets log level for a specific logger.
        /// </summary>
        /// <param name="loggerName">A logger name or null to set for all loggers.</param>
        /// <param name="logLevel">The level to set.</param>
        /// <returns>True if succesful, otherwise false.</returns>
        bool SetLogLevel(string loggerName, LogLevel logLevel);

        /// <summary>
        /// Sets a log method. (Any previously set log method is replaced.)
        /// </summary>
        /// <param name="logMethod">The log method to set.</param>
        /// <returns>True if succesful, otherwise false.</returns>
        /// <remarks>
        /// If an exception arrives from managed code when executing a method provided from native code
        /// an <c>InvalidOperationException</c> will be thrown by the managed code (after the exception arrival).
        /// It is not expected for such exceptions to arrive and any occurence should be considered a defect.
        /// (Any native code using this method should operate similarly, i.e. it should not register a callback
        /// method that explicitly throws an execption.)
        /// </remarks>
        bool SetLogMethod(SapBwLogMethod logMethod);

        /// <summary>
        /// Returns SAP BW API version.
        /// </summary>
        /// <param name="versionBuilder">A string builder to write the version information in.</param>
        /// <param name="capacity">The capacity of the string builder in characters.</param>
        /// <param name="errorCode">An optional error code set in the case of errors.</param>
        /// <returns>True if succesful, otherwise false.</returns>
        bool GetSapBwApiVersion(StringBuilder versionBuilder, uint capacity, out int errorCode);

        /// <summary>
        /// Defines the behavior over SAP BW Server Connections. By default these (internal) connections are closed as soon they
        /// are not being used which can be counter productive if we have a huge number of requests within a small time period.
        /// This function should be called before opening any connection.
        /// </summary>
        /// <param name="connectionIdleTime">For how much time(in miliseconds) the internal connection is going to remain open after it is not anymore on use by the providers.</param>
        void DefineSapBwSettings(int connectionIdleTime);

        /// <summary>
        /// Opens connection over SAP BW Application Server connections.
        /// </summary>
        /// <param name="serverAddress">System/server name.</param>
        /// <param name="client">Client number.</param>
        /// <param name="systemNumber">System/instance number.</param>
        /// <param name="sncPartnerName">SNC myname.</param>
        /// <param name="sncLibPath">SNC library path.</param>
        /// <param name="sncQop">SNC quality of protection number.</param>
        /// <param name="language">Login language.</param>
        /// <param name="integratedSecurity">Whether to use integrated security mode.</param>
        /// <param name="userName">Login user name.</param>
        /// <param name="password">Login password for user.</param>
        /// <param name="rfcTraceLevel">RFC trace level.</param>
        /// <param name="keyDate">Date of key figures.</param>
        /// <param name="errorInfo">An optional error information object in case operation fails during execution indicating the cause.</param>
        /// <returns>A handle to newly opened connection, or null if the operation fails.</returns>
        ConnectionHandle OpenSapBwConnection(string serverAddress, string client, string systemNumber, string sncPartnerName, string sncLibPath, string sncQop, string language,
                                             bool integratedSecurity, string userName, string password, string rfcTraceLevel, string keyDate, out ErrorInformationHandle errorInfo);

        /// <summary>
        /// Opens connection over SAP BW Message Server (Load Balanced mode) connections.
        /// </summary>
        /// <param name="hostAddress">Host name of computer with message server service.</param>
        /// <param name="group">Logon group specification.</param>
        /// <param name="messageServer">Message server specification.</param>
        /// <param name="client">Client number.</param>
        /// <param name="systemId">System ID.</param>
        /// <param name="language">Login language.</param>
        /// <param name="integratedSecurity">Whether to use integrated security mode.</param>
        /// <param name="userName">Login user name.</param>
        /// <param name="password">Login password for user.</param>
        /// <param name="sncPartnerName">SNC myname.</param>
        /// <param name="sncLibPath">SNC library path.</param>
        /// <param name="sncQop">SNC quality of protection number.</param>
        /// <param name="rfcTraceLevel">RFC trace level.</param>
        /// <param name="keyDate">Date of key figures.</param>
        /// <param name="errorInfo">An optional error information object in case operation fails during execution indicating the cause.</param>
        /// <returns>A handle to newly opened connection, or null if the operation fails.</returns>
        ConnectionHandle OpenSapBwLoadBalancedConnection(string hostAddress, string group, string messageServer, string client, string systemId, string language,
                                                         bool integratedSecurity, string userName, string password, string sncPartnerName, string sncLibPath,
                                                         string sncQop, string rfcTraceLevel, string keyDate, out ErrorInformationHandle errorInfo);

        /// <summary>
        /// Closes an existing SAP BW connection.
        /// </summary>
        /// <param name="connection">An existing connection.</param>
        /// <returns>True if succesful, otherwise false.</returns>
        /// <remarks>
        /// The connection handle itself remains valid until it is released. However, it must no longer be used to
        /// identify a specific connection after this method has completed. It should still be released.
        /// If released without this method having been called, the connection will first be closed, then released.
        /// </remarks>
        bool CloseSapBwConnection(ConnectionHandle connection);

        /// <summary>
        /// Frees an SAP BW connection.
        /// </summary>
        /// <param name="connection">An existing connection.</param>
        void FreeSapBwConnection(ConnectionHandle connection);

        /// <summary>
        /// Returns available SAP BW catalog information.
        /// </summary>
        /// <param name="connection">An existing connection.</param>
        /// <param name="errorInfo">An optional error information object in case operation fails during execution indicating the cause.</param>
        /// <returns>A handle to SAP BW catalog information if operation is succesful, <c>null</c> if operation fails.</returns>
        CatalogInformationsHandle ListSapBwCatalogs(ConnectionHandle connection, out ErrorInformationHandle errorInfo);

        /// <summary>
        /// Frees a complete set of SAP BW catalog information.
        /// </summary>
        /// <param name="handle">A handle to SAP BW catalog information.</param>
        void FreeSapBwCatalogInformations(CatalogInformationsHandle handle);

        /// <summary>
        /// Returns available SAP BW catalog and cube combinations.
        /// </summary>
        /// <param name="connection">An existing connection.</param>
        /// <param name="catalogName">An optional catalog name.</param>
        /// <param name="errorInfo">An optional error information object in case operation fails during execution indicating the cause.</param>
        /// <returns>A handle to SAP BW cube (name) information if operation is succesful, <c>null</c> otherwise.</returns>
        /// <remarks>Catalog name can be supplied as is, or replaced with empty string or null to not limit to a specific catalog.</remarks>
        QualifiedCubeNamesHandle ListSapBwCubes(ConnectionHandle connection, string catalogName, out ErrorInformationHandle errorInfo);

        /// <summary>
        /// Frees a complete array of qualified SAP BW cube names.
        /// </summary>
        /// <param name="handle">A handle to SAP BW cube (name) information.</param>
        void FreeQualifiedSapBwCubeNames(QualifiedCubeNamesHandle handle);

        /// <summary>
        /// Checks for the existence of a SAP BW catalog and cube combination.
        /// </summary>
        /// <param name="connection">An existing connection.</param>
        /// <param name="catalogName">An optional catalog name.</param>
        /// <param name="cubeName">Cube name.</param>
        /// <param name="errorInfo">An optional error information object in case operation fails during execution indicating the cause.</param>
        /// <returns>A handle to a single SAP BW catalog and cube if the combinations is valid (pairwise check), otherwise an empty/non-existent array;
        /// or <c>null</c> if the operation fails in which case its existence will not be known.</returns>
        QualifiedCubeNamesHandle ContainsSapBwCube(ConnectionHandle connection, string catalogName, string cubeName, out ErrorInformationHandle errorInfo);

        /// <summary>
        /// Prepares operation to load metadata for a specific SAP BW catalog and cube.
        /// </summary>
        /// <param name="connection">An existing connection.</param>
        /// <returns>A handle to operations or <c>null</c> if operation fails.</returns>
        LoadMetadataHandle PrepareSapBwLoadMetadata(ConnectionHandle connection);

        /// <summary>
        /// Executes operation to load metadata for a specific SAP BW catalog and cube.
        /// </summary>
        /// <param name="operation">An operation handle.</param>
        /// <param name="metadataExtensions">Flag to indicate if SAP BW dimensions are requested.</param>
        /// <param name="catalogName">An optional catalog name.</param>
        /// <param name="cubeName">Cube name.</param>
        /// <param name="metadataHandle">After succesful executions, the caller is responsible for releasing this handle. It is null if operation fails during execution.</param>
        /// <returns>An error information object on failure, otherwise null.</returns>
        ErrorInformationHandle ExecuteSapBwLoadMetadata(LoadMetadataHandle operation, MetadataExtensions metadataExtensions, string catalogName, string cubeName,
                                                        out MetadataHandle metadataHandle);

        /// <summary>
        /// Cancels an operation to load metadata for a specific SAP BW catalog and cube. Should be called from another thread than the one doing the execution.
        /// The operation handle itself remains valid until it is released.
        /// </summary>
        /// <param name="handle">An operation handle.</param>
        void CancelSapBwLoadMetadata(LoadMetadataHandle handle);

        /// <summary>
        /// Frees loading of SAP BW metadata.
        /// </summary>
        /// <param name="handle">An operation handle.</param>
        void FreeSapBwLoadMetadata(LoadMetadataHandle handle);

        /// <summary>
        /// Frees SAP BW cube metadata.
        /// </summary>
        /// <param name="handle">A handle to SAP BW cube metadata.</param>
        void FreeSapBwMetadata(MetadataHandle handle);

        /// <summary>
        /// Prepares an operation to execute a MDX query over SAP BW.
        /// </summary>
        /// <param name="connection">An existing connection.</param>
        /// <param name="queryInterface">The queryInterface to use.</param>
        /// <param name="executionMode">The execution mode to use. Usually this parameter is ignored,
        /// except when the query interface is RsrMdx and the catalog name is the metadata catalog.</param>
        /// <param name="mdxQuery">The MDX query expression to execute.</param>
        /// <param name="catalogName">An optional catalog name.</param>
        /// <param name="cubeName">The cube name.</param>
        /// <param name="queryHandle">After succesful operation, the caller is responsible for releasing this handle. It is null if operation fails during execution.</param>
        /// <returns>An error information object on failure, otherwise null.</returns>
        ErrorInformationHandle PrepareSapBwMdxQuery(ConnectionHandle connection, QueryInterface queryInterface, QueryExecutionMode executionMode, string mdxQuery,
                                                    string catalogName, string cubeName, out MdxQueryHandle queryHandle);

        /// <summary>
        /// Executes MDX query operation (perpared by earlier call to the PrepareSapBwMdxQuery) and returns a query result.
        /// </summary>
        /// <param name="queryHandle">An MDX query handle.</param>
        /// <param name="queryResultHandle">After succesful operation, the caller is responsible for releasing this handle. It is null if operation fails during execution.</param>
        /// <returns>An error information object on failure, otherwise null.</returns>
        ErrorInformationHandle ExecuteSapBwMdxQuery(MdxQueryHandle queryHandle, out MdxQueryResultHandle queryResultHandle);

        /// <summary>
        /// Cancels execution an MDX query. Should be called from another thread than the one doing the execution.
        /// The operation handle itself remains valid until it is released.
        /// </summary>
        /// <param name="queryHandle">An MDX query handle.</param>
        void CancelSapBwMdxQuery(MdxQueryHandle queryHandle);

        /// <summary>
        /// Frees MDX query operation from earlier call to PrepareSapBwMdxQuery.
        /// </summary>
        /// <param name="handle">A handle to an MDX query operation.</param>
        void FreeSapBwMdxQuery(MdxQueryHandle handle);

        /// <summary>
        /// Frees MDX query execution result from earlier call to ExecuteSapBwMdxQuery.
        /// </summary>
        /// <param name="handle">A handle to an MDX query execution result.</param>
        void FreeSapBwMdxQueryResult(MdxQueryResultHandle handle);

        /// <summary>
        /// Invokes the SAP Method "GetHierarchyMembers" which returns Hierarchy Root Member only.
        /// </summary>
        /// <param name="connection">An existing connection.</param>
        /// <param name="catalogName">An optional catalog name.</param>
        /// <param name="cubeName">An optional cube name.</param>
        /// <param name="hierarchyUniqueName">The hierarchy Unique Name</param>
        /// <param name="membersHandle">After succesful operation, the caller is responsible for releasing this handle. It is null if operation fails during execution.</param>
        /// <returns>Members are returned along with hierarchy ID and some level information from SAP.</returns>
        ErrorInformationHandle LoadSapBwHierarchyMembers(ConnectionHandle connection, string catalogName, string cubeName, string hierarchyUniqueName, out MemberDataArrayHandle membersHandle);

        /// <summary>
        /// Invokes the SAP Method "GetHierarchyMemberChildren" which returns HierarchyRoot children and all information available for children.
        /// </summary>
        /// <param name="connection">An existing connection.</param>
        /// <param name="catalogName">An optional catalog name.</param>
        /// <param name="cubeName">An optional cube name.</param>
        /// <param name="hierarchyUniqueName">The hierarchy Unique Name</param>
        /// <param name="memberUniqueName">The root member Unique Name (HierarchyRootName)</param>
        /// <param name="membersHandle">After succesful operation, the caller is responsible for releasing this handle. It is null if operation fails during execution.</param>
        /// <returns>Root member is returned along with hierarchy root children from SAP. </returns>
        ErrorInformationHandle LoadSapBwHierarchyMemberChildren(ConnectionHandle connection, string catalogName, string cubeName, string hierarchyUniqueName, string memberUniqueName,
                                                                out MemberDataArrayHandle membersHandle);

        /// <summary>
        /// Frees SAP BW hierarchy members&apos;s structure.
        /// </summary>
        /// <param name="handle">A handle to SAP BW's members array.</param>
        void FreeSapBwHierarchyMembers(MemberDataArrayHandle handle);

        /// <summary>
        /// Invokes the SAP Method "GetHierarchyMembers" for all available members by using the pruneUnbooked option.
        /// </summary>
        /// <param name="connection">An existing connection.</param>
        /// <param name="catalogName">An optional catalog name.</param>
        /// <param name="cubeName">An optional cube name.</param>
        /// <param name="hierarchyUniqueName">The hierarchy Unique Name</param>
        /// <param name="membersHandle">After succesful operation, the caller is responsible for releasing this handle. It is null if operation fails during execution.</param>
        /// <returns>All the available members for a given hierarachy including its root member. </returns>
        ErrorInformationHandle LoadPrunedSapBwHierarchyAllMembers(ConnectionHandle connection, string catalogName, string cubeName, string hierarchyUniqueName, out MemberDataArrayHandle membersHandle);

        /// <summary>
        /// Converts a member caption into providers internal unique member name.
        /// </summary>
        /// <param name="connection">An existing connection.</param>
        /// <param name="catalogName">An optional catalog name.</param>
        /// <param name="cubeName">An optional cube name.</param>
        /// <param name="hierarchyUniqueName">A non-empty hierarchy unique name used with the call to ODBO.ValidateSelectionMdx.</param>
        /// <param name="memberCaption">A member caption to transform to member unique name.</param>
        /// <param name="memberUniqueName">A member unique unique name sent as part of the validation request along with the caption.
        /// This is only set by the native code when validation fails (the provider) requests so an alternative unique name for the same caption.</param>
        /// <param name="membersHandle">After succesful operation, the caller is responsible for releasing this handle. It is null if operation fails during execution.</param>
        /// <returns>An error information object on failure, otherwise null.</returns>
        ErrorInformationHandle SapBwMemberValidation(ConnectionHandle connection, string catalogName, string cubeName, string hierarchyUniqueName, string memberCaption,
                                                    string memberUniqueName, out MemberDataArrayHandle membersHandle);

        /// <summary>
        /// Frees SAP BW error information data.
        /// </summary>
        /// <param name="handle">An error information object handle.</param>
        /// <remarks>There is only a single call to this method because, oftentimes, the caller simply releases the data when transferred to the caller.</remarks>
        void FreeSapBwErrorInformation(ErrorInformationHandle handle);
    }

    /// <summary>
    /// Structure to hold SAP BW Error Information
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct RfcErrorInformation
    {
        /// <summary>
        /// Error Category
        /// </summary>
        public int ErrorCategory;
        /// <summary>
        /// This MarshalAs sits above the doc comment but applies to the next field, FunctionName,
        /// not to ErrorCategory. Every attribute in these structs works this way, so moving a doc
        /// comment or attribute can silently change which field marshals as a wide-character
        /// pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Function Name.
        /// </summary>
        public string FunctionName;

        /// <summary>
        /// Error Code
        /// </summary>
        public int ErrorCode;
        /// <summary>
        /// This applies to Message. The int fields ErrorCategory, ErrorCode and ErrorGroup carry no
        /// attribute and marshal as four-byte integers.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Error Message.
        /// </summary>
        public string Message;

        /// <summary>
        /// Error Group
        /// </summary>
        public int ErrorGroup;
        /// <summary>
        /// This applies to ErrorKey. With LayoutKind.Sequential the field order here is the native
        /// struct layout, so fields may not be reordered, inserted or removed unless the native
        /// declaration changes in the same way.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Error Key
        /// </summary>
        public string ErrorKey;
        /// <summary>
        /// This applies to AbapMessageType. Each LPWStr field is a pointer-sized slot in the native
        /// struct, so its offset differs between 32-bit and 64-bit processes (see
        /// Is64BitsArchitecture).
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// ABAP Message Type; E.g.: Error, Warning, etc.
        /// </summary>
        public string AbapMessageType;
        /// <summary>
        /// This applies to AbapMessageClass.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// ABAP Message Class
        /// </summary>
        public string AbapMessageClass;
        /// <summary>
        /// This applies to AbapMessageNumber. The number is carried as a string rather than an
        /// integer, so it must be declared as a native wide-character pointer too.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// ABAP Message Number
        /// </summary>
        public string AbapMessageNumber;
        /// <summary>
        /// This applies to the last field, ApabMessageDetails. Its spelling is part of the managed
        /// name only and does not affect marshalling, which is positional.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Details from the ABAP layer associated to the error happened.
        /// </summary>
        public string ApabMessageDetails;
    }

    /// <summary>
    /// Structure to hold qualified cube name
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct QualifiedCubeName
    {
        /// <summary>
        /// This applies to CatalogName. Callers must accept both null and the empty string as
        /// meaning no catalog.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Catalog name, set to empty string or null if not catalogs are present.
        /// </summary>
        public string CatalogName;
        /// <summary>
        /// This applies to CubeName. This is the only field of the struct that is always expected
        /// to hold a value.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Cube name.
        /// </summary>
        public string CubeName;
        /// <summary>
        /// This applies to Description. The empty string means no description, so it need not be
        /// null-checked like CubeType.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Description. The empty string indicates no description.
        /// </summary>
        public string Description;
        /// <summary>
        /// This applies to CubeType. Here both null and empty mean no information, so treat them
        /// alike.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Cube type. The empty (or null) string indicates no information.
        /// </summary>
        public string CubeType;
    }

    /// <summary>
    /// Structure to hold Level metadata
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct LevelMetadata
    {
        /// <summary>
        /// This applies to Name. The string fields come first and the numeric fields follow,
        /// matching the native order.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Level Name, For e.g. "Q0CUST_SOLD"
        /// </summary>
        public string Name;
        /// <summary>
        /// This applies to UniqueName.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Unique Name, For e.g. "[0CUST_SOLD].[LEVEL01]"
        /// </summary>
        public string UniqueName;
        /// <summary>
        /// This applies to Caption.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Caption, For e.g. "Sold To Party"
        /// </summary>
        public string Caption;
        /// <summary>
        /// This applies to Description. The long LevelNumber and Cardinality fields that follow are
        /// eight bytes, so the native side must use a 64-bit integer type for them.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Description, For e.g. "Sold To Party"
        /// </summary>
        public string Description;

        /// <summary>
        /// Hierarchy level
        /// </summary>
        public long LevelNumber;

        /// <summary>
        /// Level Type.
        /// </summary>
        public int LevelType;

        /// <summary>
        /// Cardinality.
        /// </summary>
        public long Cardinality;
        /// <summary>
        /// This applies to OwnerHierarchy. It comes after the numeric fields, so it is affected by
        /// any padding the native compiler inserts after Cardinality.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Owner of the level. For e.g. "[0CUST_SOLD].[0CUST_SOLD].[HIER1]"
        /// </summary>
        public string OwnerHierarchy;
        /// <summary>
        /// This applies to OwnerDimension, the last field of LevelMetadata.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Dimension of which the hierarchy is a part. For e.g. "0CUST_SOLD"
        /// </summary>
        public string OwnerDimension;
    }

    /// <summary>
    /// Structure to hold variable metadata
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct VariableMetadata
    {
        /// <summary>
        /// This applies to Name.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Variable Name, For e.g. "SYSMDIO"
        /// </summary>
        public string Name;
        /// <summary>
        /// This applies to Caption.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Caption, For e.g. "DocumentInfo"
        /// </summary>
        public string Caption;
        /// <summary>
        /// This applies to Description. OrdinalNumber and VariableType that follow are two-byte
        /// shorts, so their native counterparts must be 16-bit.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Description, For e.g. "Document Info,Version,version,No default specified."
        /// </summary>
        public string Description;

        /// <summary>
        /// The ordinal number.
        /// </summary>
        public short OrdinalNumber;

        /// <summary>
        /// Variable Type.
        /// </summary>
        public short VariableType;
        /// <summary>
        /// This applies to DataType, which follows the two shorts. Sequential layout pads before it
        /// to pointer alignment, and the native compiler must do the same.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// DataType, For e.g. "STRING"
        /// </summary>
        public string DataType;

        /// <summary>
        /// Max Length, if exist.
        /// </summary>
        public long MaxLength;

        /// <summary>
        /// VariableProcessingType.
        /// </summary>
        public int VariableProcessingType;

        /// <summary>
        /// VariableSelectionType.
        /// </summary>
        public int VariableSelectionType;

        /// <summary>
        /// Entry Type.
        /// </summary>
        public int EntryType;
        /// <summary>
        /// This applies to DefaultValueMin. MaxLength (long) and the three int fields before it
        /// must keep their sizes for this offset to match.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Default Value Min, For e.g. "FCE_BW_DATAFLOW"
        /// </summary>
        public string DefaultValueMin;
        /// <summary>
        /// This applies to DefaultValueMinCaption.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Default Value Min Caption, For e.g. "FCE_BW_DATAFLOW"
        /// </summary>
        public string DefaultValueMinCaption;
        /// <summary>
        /// This applies to DefaultValueMax.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Default Value Max, For e.g. "TABLE"
        /// </summary>
        public string DefaultValueMax;
        /// <summary>
        /// This applies to DefaultValueMaxCaption.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Default Value Max Caption, For e.g. "TABLE"
        /// </summary>
        public string DefaultValueMaxCaption;
        /// <summary>
        /// This applies to ReferenceHierarchy.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Reference Hierarchy.
        /// </summary>
        public string ReferenceHierarchy;
        /// <summary>
        /// This applies to ReferenceDimension, the last field of VariableMetadata.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Reference Dimension.
        /// </summary>
        public string ReferenceDimension;
    }

    /// <summary>
    /// Structure that holds KeyFigure metadata
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct KeyFigureMetadata
    {
        /// <summary>
        /// This applies to Name.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// KeyFigure Name, For e.g. "RS000092"
        /// </summary>
        public string Name;
        /// <summary>
        /// This applies to UniqueName.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Unique Name, For e.g. "0LESSCALLS.RS000092"
        /// </summary>
        public string UniqueName;
        /// <summary>
        /// This applies to Caption.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Caption, For e.g. "FM: Actual Data"
        /// </summary>
        public string Caption;
        /// <summary>
        /// This applies to Description. AggregationOperator follows as a four-byte int.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Description, For e.g. "FM: Actual Data" (like DEV100 is Description)
        /// </summary>
        public string Description;

        /// <summary>
        /// Aggregation Operator.
        /// </summary>
        public int AggregationOperator;
        /// <summary>
        /// This applies to DataType. NumericPrecision (ushort) and NumericScale (short) follow it,
        /// each two bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// DataType, For e.g. "VT_BSTR"
        /// </summary>
        public string DataType;

        /// <summary>
        /// Numeric Precision.
        /// </summary>
        public ushort NumericPrecision;

        /// <summary>
        /// Numeric Scale.
        /// </summary>
        public short NumericScale;
        /// <summary>
        /// This applies to Unit. It is padded to pointer alignment after the two 16-bit fields.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Unit, For e.g. "0LOC_CURRCY"
        /// </summary>
        public string Unit;
    }

    /// <summary>
    /// Structure to hold Member Parameters
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct MemberData
    {
        /// <summary>
        /// This applies to UniqueName. The four int fields after the strings must stay 32-bit to
        /// match the native member record.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Unique Name, For e.g. "[0LEASE_STAT].[LEASE_STAT].[Q0LEASE_STAT].&amp;[01]"
        /// </summary>
        public string UniqueName;
        /// <summary>
        /// This applies to Caption.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Caption, For e.g. "New Lease Details"
        /// </summary>
        public string Caption;
        /// <summary>
        /// This applies to ParentUniqueName.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Parent Unique Name. For e.g. "[0CUST_SOLD].[LEVEL01].[AC06]"
        /// </summary>
        public string ParentUniqueName;

        /// <summary>
        /// Member Type. 0: Regular,1: All,2:Measure, -1: Unknown
        /// </summary>
        public int MemberType;

        /// <summary>
        /// Level Number.
        /// </summary>
        public int LevelNumber;

        /// <summary>
        /// Order Number.
        /// </summary>
        public int OrdinalNumber;

        /// <summary>
        /// Number of Children for a member.
        /// </summary>
        public int ChildrenCount;
    }

    /// <summary>
    /// Structure to represent a column meta data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct MdxColumn
    {
        /// <summary>
        /// This applies to Value, whose doc comment calls it the unique name. Field order Value
        /// then DataType is the native order.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Unique Name
        /// </summary>
        public string Value;
        /// <summary>
        /// This applies to DataType.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// DataType
        /// </summary>
        public string DataType;
    }

    /// <summary>
    /// Structure to hold each MDX Cell's value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct MdxCell
    {
        /// <summary>
        /// This applies to IsEmpty. I1 marshals the bool as one byte; without it the default would
        /// be a four-byte Win32 BOOL and every later field would shift.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]

        /// <summary>
        /// Type Value indicates whether Value is empty.
        /// </summary>
        public bool IsEmpty;
        /// <summary>
        /// This applies to IsNull, also one byte. The two bools occupy adjacent bytes, and the
        /// string after them is padded to pointer alignment.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]

        /// <summary>
        /// Type Value indicates whether Value is Null.
        /// </summary>
        public bool IsNull;
        /// <summary>
        /// This applies to Value, a wide-character string. Read IsEmpty and IsNull to interpret it
        /// rather than relying on Value being null.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// The value itself.
        /// </summary>
        public string Value;
        /// <summary>
        /// This applies to ValueType, which has no doc comment of its own.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string ValueType;
        /// <summary>
        /// This applies to Currency.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Description is related to pro-vided currency information (keyfigure unit).
        /// </summary>
        public string Currency;
        /// <summary>
        /// This applies to Unit, the last field of MdxCell.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]

        /// <summary>
        /// Unit is not applicable currently as this info is not provided by managed provider.
        /// </summary>
        public string Unit;
    }

    /// <summary>
    /// Structure to hold MDX Query&apos;s return type.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct MdxQueryResult
    {
        /// <summary>
        /// Number of Columns.
        /// </summary>
        public int ColumnCount;

        /// <summary>
        /// Number of Rows.
        /// </summary>
        public int RowCount;
        /// <summary>
        /// This is a native pointer, not a marshalled array. ColumnCount gives the number of
        /// entries it addresses, and they must be read manually (for example with
        /// Marshal.PtrToStructure) while the owning MdxQueryResultHandle is still alive.
        /// </summary>
        public IntPtr Columns;
        /// <summary>
        /// This is a native pointer to the cell data. It remains valid only until
        /// FreeSapBwMdxQueryResult releases the result, so values must be copied out before that.
        /// </summary>
        public IntPtr Data;
    }

    /// <summary>
    /// Flags for metadata extensions.
    /// </summary>
    /// <remarks>Should match SapBwMetadataExtensions.idl (and MetadataProtocolEnums.asn1).</remarks>
    [Flags]
    internal enum MetadataExtensions : int
    {
        /// <summary>
        /// Indicates that no extension flags are set.
        /// </summary>
        OnlyDefault = 0x00,

        /// <summary>
        /// Request support for SAP BW dimensions (see OLAP online help).
        /// </summary>
        SapBwDimensions = 0x01,

        /// <summary>
        /// Request support for time dependent hierarchies (see OLAP online help).
        /// </summary>
        TimeDependentHierarchies = 0x02
    }

    #region C++/CX Enumerations (Mirrored from Protocol.h)

    /// <summary>
    /// Enumeration of possible log levels.
    /// </summary>
    internal enum LogLevel : uint
    {
        /// <summary>
        /// A detailed tracing messages that can either be used to monitor very detailed execution, or to track intermediary stages that
        /// primarily are indicative of success or failure. Messages logged at this level will mostly likly by filtered out in production
        /// code.
        /// </summary>
        Trace = 0x00000000,

        /// <summary>
        /// A message primarily meant to lead to understanding the root cause of a failure or when executing in a particular fashion.
        /// Messages logged at this level will mostly likely by filtered out in production code.
        /// </summary>
        Debug = 0x00000001,

        /// <summary>
        /// An informational message denoting high-level successful execution within a certain area.
        /// </summary>
        Info = 0x00000002,

        /// <summary>
        /// A warning indicating failure on a sub-level which is recovered, or determining that a failure may occur.
        /// </summary>
        Warning = 0x00000003,

        /// <summary>
        /// An error indicating a failure that did not prevent Elteno from continuing execution but necessarily altering the control-flow.
        /// </summary>
        Error = 0x00000004,

        /// <summary>
        /// A message indicating a failure that prevents Elteno from continuing further execution which if possible should terminate Elteno.
        /// </summary>
        Fatal = 0x00000005,

        /// <summary>
        /// A level indicating that nothing should be logged.
        /// </summary>
        Off = 0x00000006
    }

    /// <summary>
    /// Indicates which query interface to use.
    /// </summary>
    internal enum QueryInterface : uint
    {
        /// <summary>
        /// The OLAP BAPI.
        /// </summary>
        OlapBapi = 0x00000000,

        /// <summary>
        /// The ODBO RSR MDX interface.
        /// </summary>
        RsrMdx = 0x00000001
    }

    /// <summary>
    /// Indicates the execution mode to use when executing a query.
    /// </summary>
    internal enum QueryExecutionMode : uint
    {
        /// <summary>
        /// ODBO Flattening
        /// </summary>
        OdboFlattening = 0x00000000,

        /// <summary>
        /// Flattering
        /// </summary>
        Flattening = 0x00000001
    }

    #endregion
}
