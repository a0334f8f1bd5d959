using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Carries an MDX query for a connection handle, together with alias settings and a timeout,
    /// and converts it to and from a binary stream. Write puts the PrepareMdxQuery command byte
    /// first and then the fields in the order the reader constructor reads them, so that
    /// constructor expects the command byte to be gone already.
    /// </summary>
    internal class PrepareMdxQueryRequest
    {
        public const byte CommandByte = (byte)RequestHeaders.PrepareMdxQuery;

        public PrepareMdxQueryRequest(Int64 connectionHandle, String mdxQuery, Boolean useAliases, String aliasTableName, int operationTimeout)
        {
            ConnectionHandle = connectionHandle;
            QueryString = mdxQuery;
            UseAliases = useAliases;
            // A null alias table name becomes an empty string, so Write never passes null to
            // BinaryWriter.Write(string), which rejects it.
            AliasTableName = aliasTableName ?? String.Empty;
            OperationTimeout = operationTimeout;
        }

        public PrepareMdxQueryRequest(BinaryReader reader)
        {
            ConnectionHandle = reader.ReadInt64();
            QueryString = reader.ReadString();
            UseAliases = reader.ReadBoolean();
            AliasTableName = reader.ReadString();
            OperationTimeout = reader.ReadInt32();
        }

        public Int64 ConnectionHandle { get; private set; }
        public String QueryString { get; private set; }
        public Boolean UseAliases { get; private set; }
        public String AliasTableName { get; private set; }
        public Int32 OperationTimeout { get; private set; }

        public void Write(BinaryWriter writer)
        {
            writer.Write(CommandByte);
            writer.Write(ConnectionHandle);
            writer.Write(QueryString);
            writer.Write(UseAliases);
            writer.Write(AliasTableName);
            writer.Write(OperationTimeout);
        }
    }
}
