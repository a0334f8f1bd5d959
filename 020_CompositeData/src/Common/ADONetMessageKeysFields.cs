/*
 * Defines the message keys that the data layer hands to ADONetMessages to build error text.
 * ADONetMessages.GetString looks each value up in the AdoProperties resources and appends it as
 * "[ADO.NET-" + value + "]", so the value is both the lookup key and the code shown to the user.
 * The first block holds word keys, and the rest hold seven-digit numeric codes grouped under
 * component headings. The struct has no instance fields, so its instances carry nothing and every
 * use goes through the static fields.
 */
using System.Resources;

namespace Composite.Data.Common
{
	/// <summary>
	/// The fields are static readonly rather than const, so they are read at run time and cannot be
	/// used as switch case labels or attribute arguments. Compare keys with string equality
	/// instead.
	/// </summary>
	internal struct ADONetMessageKeysFields
	{
		/// <summary>
		/// Most values in this block repeat their field name, so GetString appends, for example,
		/// "[ADO.NET-DpiUserName]". Where a value differs from its name, the lookup uses the value,
		/// not the name.
		/// </summary>
		public static readonly string DpiUserName = "DpiUserName";
		public static readonly string DpiPassword = "DpiPassword";
		public static readonly string DpiHostAddress  = "DpiHostAddress";
		public static readonly string DpiPort = "DpiPort";
		public static readonly string DpiDomain = "DpiDomain";
		public static readonly string DpiDataSource = "DpiDataSource";
		public static readonly string InvalidURLFormat = "InvalidURLFormat";
		public static readonly string MissingDriverParameter = "MissingDriverParameter";
		public static readonly string InvalidPort = "InvalidPort";
		public static readonly string MetaDataUnavailable = "MetaDataUnavailable";
		public static readonly string TypeMismatch = "TypeMismatch";
		public static readonly string InvalidNumberFormat = "InvalidNumberFormat";
		public static readonly string InvalidDateFormat = "InvalidDateFormat";
		public static readonly string InvalidTimeFormat = "InvalidTimeFormat";
		public static readonly string InvalidTimestampFormat = "InvalidTimestampFormat";
		public static readonly string InvalidBigDecimalFormat = "InvalidBigDecimalFormat";
		public static readonly string InvalidColumnName = "InvalidColumnName";
		public static readonly string InvalidSchemaNamePattern = "InvalidSchemaNamePatter";
		public static readonly string InvalidTableNamePattern = "InvalidTableNamePattern";
		public static readonly string InvalidColumnNamePattern = "InvalidColumnNamePattern";
		public static readonly string InvalidProcedureNamePattern = "InvalidProcedureNamePattern";
		public static readonly string InvalidTypePattern = "InvalidTypePattern";
		public static readonly string InvalidRsType = "InvalidRsType";
		public static readonly string InvalidRsConcurrency = "InvalidRsConcurrency";
		public static readonly string InvalidRsHoldability = "InvalidRsHoldability";
		public static readonly string UnsupportedJdbcType = "UnsupportedJdbcType";
        //General
        public static readonly string NotSetProperty = "1947001";
        public static readonly string AlreadySetProperty = "1947002";
        public static readonly string IndexOutofRange = "1947003";
        public static readonly string UnsupportedProperty = "1947004";
        public static readonly string UnsupportedOperation = "1947005";
        public static readonly string PropertyNotSuuportedOnPlatform = "1947006";
        //DbConnection
        public static readonly string ConnectionMustValidAndOpen = "1900101";
        public static readonly string TransactionFinished = "1900102";
        public static readonly string ForbidModifingConnectionString = "1900109";
        public static readonly string UnsupportedIsolationLevel = "1900110";
        public static readonly string PoolingException = "1900111";
        public static readonly string UnknownHost = "1900113";
        public static readonly string FailedToCreateConnection = "1900114";
        public static readonly string FoundASecurityException = "1900115";
        public static readonly string InvalidChannelContext = "1900116";
        //AceDataProvider
        public static readonly string ConnectionTimeout = "1900103";
        public static readonly string WriteBeBlocking = "1900104";
        public static readonly string InvalidCommand = "1900105";
        public static readonly string RequestCancelled = "1900106";
        public static readonly string RequestTimeout = "1900107";
        public static readonly string ArgumentNegative = "1900108";
        public static readonly string ConnectServerFailed = "1900112";
        public static readonly string PingTimeout = "1900118";
        //DbCommand
        public static readonly string UnsupportedCommandType = "1902501";
        public static readonly string DataReaderExisted = "1902502";
        public static readonly string SQLStatementMustNotEmpty = "1902503";
        public static readonly string ParametersIsEmpty = "1902504";
        public static readonly string ParameterNamesRequirement = "1902505";
        public static readonly string DbTypeUnsupported = "1902506";
        public static readonly string OnlyAcceptCompositeParameter = "1902507";
        public static readonly string ParameterAlreadyExist = "1902508";
        public static readonly string ParameterNotFound = "1902509";
        public static readonly string ParameterCountNotMatch = "1902510";
        public static readonly string FailedToAssignTransaction = "1902522";
        //DbStatement
        public static readonly string StatementClosed = "1902511";
        public static readonly string MissingResultSet = "1902512";
        public static readonly string MissingUpdateCount = "1902513";
        public static readonly string InvalidTimeout = "1902514";
        public static readonly string InvalidFetchSize = "1902515";
        //DbCallableStatement
        public static readonly string ProcedureNotYetInvoked = "1902516";
        public static readonly string InvalidOutParameterIndex = "1902517";
        public static readonly string InvalidOutParameterName = "1902518";
        public static readonly string ParameterIndexOutOfRange = "1902519";
        public static readonly string UnparseCallableStatement = "1902520";
        public static readonly string UnparseUpdateCount = "1902521";
        //DataReader
        public static readonly string DataReaderClosed = "1903501";
        public static readonly string ConvertObjectToOtherType = "1903505";
        public static readonly string BufferIndoexOutOfRange = "1903506";
        public static readonly string BufferArrayNoEnoughSpace = "1903507";
        public static readonly string FailedReadDataFromColumn = "1903508";
        public static readonly string DataIndoexOutOfRange = "1903509";
        //DbResultSet
        public static readonly string BeforeFirst = "1903502";
        public static readonly string AfterLast = "1903503";
        public static readonly string ColumnIndexOutOfRange = "1903504";
        public static readonly string UnableRetrieveMetadata = "1903510";
        //DbDataAdapter
        public static readonly string DataAdapterAlreadySet = "1942001";
        //ByteBuffer
        public static readonly string ByteBufferIndexOutofRange = "1911001";
        public static readonly string InvalidMarkValue = "1911002";
        public static readonly string CapacityRange = "1911003";
        public static readonly string NoEnoughDataToRead = "1911004";
        public static readonly string NoEnoughSpaceToPut = "1911005";
        public static readonly string ByteBufferNextPutOutofRange = "1911006";
        public static readonly string ByteBufferNextGetOutofRange = "1911007";
        //NIO selector
        public static readonly string SelectionKeyHasNullPointer = "1938001";
        public static readonly string SelectEventIsZero = "1938002";
        public static readonly string SelectionCloseFailed = "1938003";
        public static readonly string SelectorIllegalStateException = "1938004";
        public static readonly string SelectorSocketError = "1938005";
        public static readonly string SelectorWaitFailed = "1938006";
        public static readonly string SocketIsClosed = "1938007";
        public static readonly string IllegalChannelStatus = "1938008";
        //Crypto
        public static readonly string BadKeyLength = "1945001";
        public static readonly string BadHexLength = "1945002";
        public static readonly string BadEncLength = "1945003";
        //Protocol
        public static readonly string ConnectionClosed = "1908512";
        public static readonly string PosssibleProtocolCorruption = "1908501";
        public static readonly string FailedCommuniateWithServer = "1908502";
        public static readonly string ProtocolErrorCommuniateWithServer = "1908503";
        public static readonly string BadCommand = "1908504";
        public static readonly string CommandTooLong = "1908505";
        public static readonly string TypeCoderMismatch = "1908506";
        public static readonly string StringDecodingError = "1908507";
        public static readonly string BadlyFormatedCommand = "1908518";
        //SSL 
        public static readonly string MissingServerCertificate = "1908519";
        public static readonly string FailedCreateCertContext = "1908520";
        public static readonly string FailedAcquireCertContext = "1908521";
        public static readonly string FailedGenSessionKey = "1908522";
        public static readonly string FailedImportPubKey = "1908523";
        public static readonly string FailedExportSessionKey = "1908524";
        public static readonly string FailedEcryption = "1908525";
        public static readonly string FailedSessionEcryption = "1908526";
        public static readonly string InvalidHostName = "1908527";
        public static readonly string FailedGetSubjectName = "1908528";
        public static readonly string InvalidCertChain = "1908529";
        public static readonly string RemoteCertificateNotAvailable = "1908530";
        public static readonly string InstallSelfSignedCertificate = "1908531";
        public static readonly string FailedWriteData = "1908532";
        public static readonly string AuthFailedForSslConnection = "1908533";
        //AceMessage 
        public static readonly string ErrorWhenExecCmd = "1906507";
        //Result 
        public static readonly string UnableConvertToDataTime = "1905501";
        public static readonly string ErrorWhenExecSQL = "1906510";
    }
}
