/*
 * Sends an MDX query with its query interface, execution mode, catalog, cube, connection handle
 * and timeout. Write emits the command byte, then the Int64 handle, both enums as UInt32, the
 * query, catalog and cube strings, and the Int32 timeout. The reading constructor starts at the
 * handle, so the command byte must be consumed first. The result comes back as
 * ExecuteMdxQueryResponse.
 */
using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer
{
    internal class ExecuteMdxQueryRequest
    {
        #region Constants

        public const byte CommandByte = 7;

        #endregion

        public ExecuteMdxQueryRequest(long connectionHandle,
                                      QueryInterfaceEnum queryInterface,
                                      QueryExecutionModeEnum executionMode,
                                      String mdxQuery,
                                      String catalogName,
                                      String cubeName, int operationTimeout)
        {
            ConnectionHandle = connectionHandle;
            QueryInterface = queryInterface;
            ExecutionMode = executionMode;
            MdxQuery = mdxQuery;
            CatalogName = catalogName;
            CubeName = cubeName;
            OperationTimeout = operationTimeout;
        }

        public ExecuteMdxQueryRequest(BinaryReader reader)
        {
            ConnectionHandle = reader.ReadInt64();
            // Unlike ErrorResponse, there is no Enum.IsDefined check here; the UInt32 is cast
            // directly to the enum type.
            QueryInterface = (QueryInterfaceEnum)reader.ReadUInt32();
            ExecutionMode = (QueryExecutionModeEnum)reader.ReadUInt32();
            MdxQuery = reader.ReadString();
            CatalogName = reader.ReadString();
            CubeName = reader.ReadString();
            OperationTimeout = reader.ReadInt32();
        }

        #region Public properties

        public Int64 ConnectionHandle { get; private set; }

        public QueryInterfaceEnum QueryInterface { get; private set; }

        public QueryExecutionModeEnum ExecutionMode { get; private set; }

        public String MdxQuery { get; private set; }

        public String CatalogName { get; private set; }

        public String CubeName { get; private set; }

        public int OperationTimeout { get; private set; }

        #endregion

        public void Write(BinaryWriter writer)
        {
            writer.Write(ExecuteMdxQueryRequest.CommandByte);

            writer.Write(ConnectionHandle);
            // The casts to UInt32 fix each enum at four bytes on the wire, matching the ReadUInt32
            // calls on the reading side.
            writer.Write((UInt32)QueryInterface);
            writer.Write((UInt32)ExecutionMode);
            // Null strings go out as empty strings, so the receiving side sees empty strings.
            writer.Write(MdxQuery ?? String.Empty);
            writer.Write(CatalogName ?? String.Empty);
            writer.Write(CubeName ?? String.Empty);
            writer.Write(OperationTimeout);
        }
    }
}
