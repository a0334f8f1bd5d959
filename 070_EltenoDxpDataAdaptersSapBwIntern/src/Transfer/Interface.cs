using System;
using System.Runtime.CompilerServices;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer
{
    /// <summary>
    /// Flags for metadata extensions.
    /// </summary>
    /// <remarks>Should match SapBwMetadataExtensions.idl in native code.</remarks>
    [Flags]
    internal enum MetadataExtensionsEnum : int
    {
        /// <summary>
        /// Indicates that no extension flags are set.
        /// </summary>
        OnlyDefault = 0x0,

        /// <summary>
        /// Request support for SAP BW dimensions (see OLAP online help).
        /// </summary>
        SapBwDimensions = 0x01,

        /// <summary>
        /// Request support for time dependent hierarchies (see OLAP online help).
        /// </summary>
        TimeDependentHierarchies = 0x02,
    }

    /// <summary>
    /// Enumeration of possible log levels for native logging.
    /// </summary>
    internal enum LogLevelEnum : uint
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
        Off = 0x00000006,
    }

    /// <summary>
    /// Indicates the execution mode to use when executing a query.
    /// </summary>
    internal enum QueryExecutionModeEnum : uint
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

    /// <summary>
    /// Indicates which query interface to use.
    /// </summary>
    internal enum QueryInterfaceEnum : uint
    {
        /// <summary>
        /// The OLAP BAPI.
        /// </summary>
        OlapBapi = 0x00000000,

        /// <summary>
        /// The ODBO RSR MDX interface
        /// </summary>
        RsrMdx = 0x00000001
    }

    /// <summary>
    /// Possible response headers.<br/>
    /// Should match ResponseId in MetadataProtocolEnums.asn1.
    /// </summary>
    /// <remarks>
    /// Each response is or will be augmented with a specific payload. The payload will lie in-between the following
    /// bytes, the total message size in bytes and the headers. This to make receiving of the message easier.
    /// </remarks>
    internal enum ResponseHeaders : byte
    {
        /// <summary>
        /// The values are one-byte codes shared with the helper process. Entries without an
        /// explicit value count up from the previous one, so inserting an entry renumbers all that
        /// follow it.
        /// </summary>
        OpenedConnection = 0x01,
        /// <summary>
        /// Implicitly 2. The request code with the same name is 4, so request and response codes
        /// must not be compared directly.
        /// </summary>
        ListCatalogs,
        ListCubes,
        PrepareMetadataLoading,
        LoadMetadata,
        ExecuteMdxQuery,
        LoadHierarchyMembers,
        LoadHierarchyMemberChildren,
        MemberValidation,
        /// <summary>
        /// This is the last of the consecutive run and equals 10. Any new entry here would take 11
        /// and must also be added on the native side.
        /// </summary>
        DetermineHierarchyAllMember,
        /// <summary>
        /// This is fixed at 99 independently of the run above it.
        /// </summary>
        ContainsCube = 99,
        /// <summary>
        /// This is fixed at 121. The entries after it are 122 to 127, with Error at 127. The
        /// request with the same name is 124.
        /// </summary>
        GetApiVersion = 121,
        GetEnvironmentReport,
        LogEntry,
        /// <summary>
        /// This is 124. False and True (125) are response codes carrying a boolean answer; they are
        /// not the bytes 0 and 1.
        /// </summary>
        False,
        True,
        Cancel,
        /// <summary>
        /// This is 127. The byte underlying type caps the codes at 255.
        /// </summary>
        Error,
    }

    /// <summary>
    /// Possible request headers.<br/>
    /// Should match RequestId in MetadataProtocolEnums.asn1.
    /// </summary>
    /// <remarks>
    /// Each request is or will be augmented with a specific payload. The payload will lie in-between the following
    /// bytes, the total message size in bytes and the headers. This to make receiving of the message easier.
    /// </remarks>
    internal enum RequestHeaders : byte
    {
        /// <summary>
        /// As with the responses, values are consecutive from 1 unless set explicitly.
        /// ConfigureLogging is 1 and CacheMetadata ends the run at 12.
        /// </summary>
        ConfigureLogging = 0x01,
        OpenApplicationServerConnection,
        OpenLoadBalancedConnection,
        ListCatalogs,
        ListCubes,
        LoadMetadata,
        ExecuteMdxQuery,
        LoadHierarchyMembers,
        LoadHierarchyMemberChildren,
        MemberValidation,
        DetermineHierarchyAllMember,
        CacheMetadata,
        /// <summary>
        /// This is fixed at 14, so 13 is not assigned to any request.
        /// </summary>
        SettingsDefined = 0x0E,
        /// <summary>
        /// This is 99, the same number as ContainsCube in ResponseHeaders.
        /// </summary>
        ContainsCube = 0x63,
        /// <summary>
        /// This is 122. CancelOperation, GetApiVersion, IsApiInitialized, GetEnvironmentReport and
        /// Exit follow as 123 to 127.
        /// </summary>
        CreateOperationsHandler = 0x7A,
        CancelOperation,
        GetApiVersion,
        IsApiInitialized,
        GetEnvironmentReport,
        /// <summary>
        /// This is 127, the highest request code.
        /// </summary>
        Exit
    }
}
