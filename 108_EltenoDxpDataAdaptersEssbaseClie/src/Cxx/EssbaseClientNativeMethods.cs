/*
 * Declares the contract for calls into the native Essbase client: logging setup, API
 * initialization and teardown, connections, outline and metadata loading, and MDX query execution.
 * Many calls report failure through a bool or handle result plus an out errorCode, which
 * ErrorCodes lets callers match for cancellation and timeout. Each handle type returned here has a
 * matching Free or Close method. LoadEssbaseMetadata, CheckEssbaseOutline and
 * PrepareEssbaseMdxQuery take no application or cube name, so they act on whatever cube the
 * connection already carries, such as one chosen through SetActiveEssbaseCube.
 */
using System.Text;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;

internal static class ErrorCodes
{
    // The error code returned, when the user canceled the MDX query.
    internal const long CanceledErrorCode = -256;

    /// <summary>
    /// Sits next to the canceled code at -256.
    /// </summary>
    internal const long TimeoutErrorCode = -255;
}

/// <summary>
/// Values rise with severity from Trace at 0 to Fatal at 5, with Off last at 6.
/// </summary>
internal enum LogLevel : uint
{
    Trace = 0,
    Debug = 1,
    Info = 2,
    Warning = 3,
    Error = 4,
    Fatal = 5,
    Off = 6
}

/// <summary>
/// If an implementation passes this delegate to native code as a function pointer, the instance
/// must stay referenced while registered, since the garbage collector does not track native copies.
/// </summary>
internal delegate void EssbaseLogMethod(string loggerName, LogLevel logLevel, string message);


internal interface INativeMethods
{
    void ResetLogging(LogLevel logLevel);

    bool SetEssbaseLogLevel(string loggerName, LogLevel logLevel);

    bool SetEssbaseLogMethod(EssbaseLogMethod logMethod);

    void ConfigureMembersCaching(uint maxMembersCached, uint shrinkSize);

    long GetApiVersionNumber();

    bool IsEssbaseApiInstalled();

    bool InitializeEssbaseApi(out long errorCode);

    bool FreeEssbaseApi(out long errorCode);

    /// <summary>
    /// capacity tells the native side how many characters the builder can hold, so it should match
    /// the builder's actual capacity.
    /// </summary>
    bool GetEssbaseApiVersion(StringBuilder versionBuilder, uint capacity, out long errorCode);

    bool GetEssbaseServerVersion(ConnectionHandle connection, StringBuilder versionBuilder, uint capacity,
        out long errorCode);

    ConnectionHandle OpenEssbaseConnection(string serverAddress, string userName, string password, out long errorCode);

    bool IsValidEssbaseConnection(ConnectionHandle connection, out long errorCode);

    QualifiedCubeNamesHandle ListEssbaseCubes(ConnectionHandle connection);

    AliasTableInfoHandle ListEssbaseAliasTables(ConnectionHandle connection, string applicationName, string cubeName,
        out long errorCode);

    CubeInformationHandle ListEssbaseCubeInformation(ConnectionHandle connection, string applicationName, string cubeName,
        out long errorCode);

    bool SetActiveEssbaseCube(ConnectionHandle connection, string applicationName, string cubeName, out long errorCode);

    /// <summary>
    /// Returns two results through out parameters besides the error code: whether the outline has
    /// an account dimension, and a dimension list handle released with FreeDimensionNameDataArray.
    /// </summary>
    bool CheckEssbaseOutline(ConnectionHandle connection, bool useAliasNames, string aliasTableName,
        out bool hasAccountDimension, out DimensionNameDataArrayHandle dimensions, out long errorCode);

    MetadataHandle LoadEssbaseMetadata(ConnectionHandle connection, bool useAliasNames, string aliasTableName,
        out long errorCode);

    /// <summary>
    /// Loads only the dimension named by dimensionName into the same MetadataHandle type that
    /// LoadEssbaseMetadata returns, freed the same way.
    /// </summary>
    MetadataHandle LoadDesignatedAccountDimension(ConnectionHandle connection, string dimensionName,
        bool useAliasNames, string aliasTableName, out long errorCode);

    /// <summary>
    /// Both ExecuteEssbaseMdxQuery and CancelEssbaseMdxQuery take the MdxQueryHandle made here, and
    /// CloseEssbaseMdxQuery releases it.
    /// </summary>
    MdxQueryHandle PrepareEssbaseMdxQuery(ConnectionHandle connection, string mdxQuery, bool useAliasNames,
        string aliasTableName, out long errorCode);

    MdxQueryResultHandle ExecuteEssbaseMdxQuery(MdxQueryHandle query, out long errorCode);

    void CancelEssbaseMdxQuery(MdxQueryHandle query);

    void CloseEssbaseMdxQuery(MdxQueryHandle query);

    /// <summary>
    /// Closing reports status and an error code, while FreeEssbaseConnection reports nothing; they
    /// are separate calls on the same handle.
    /// </summary>
    bool CloseEssbaseConnection(ConnectionHandle connection, out long errorCode);

    void FreeEssbaseMetadata(MetadataHandle metadata);

    void FreeEssbaseMdxQueryResult(MdxQueryResultHandle query);

    void FreeQualifiedEssbaseCubeNames(QualifiedCubeNamesHandle handle);

    void FreeEssbaseAliasTables(AliasTableInfoHandle handle);

    void FreeEssbaseCubeInformation(CubeInformationHandle handle);

    void FreeEssbaseConnection(ConnectionHandle connection);

    void FreeDimensionNameDataArray(DimensionNameDataArrayHandle handle);
}
