/*
 * Asks whether a cube exists for a connection handle, catalog and cube name within an operation
 * timeout. Write sends the command byte and then the handle, catalog, cube and timeout. The
 * reading constructor starts at the handle, so the command byte is consumed before it is called.
 * The reply is ContainsCubeResponse, which uses the same byte value, 99.
 */
using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer
{
    internal class ContainsCubeRequest
    {
        #region Constants

        public const byte CommandByte = 99;

        #endregion

        public ContainsCubeRequest(Int64 connectionHandle, String catalogName, String cubeName, int operationTimeout)
        {
            ConnectionHandle = connectionHandle;
            CatalogName = catalogName;
            CubeName = cubeName;
            OperationTimeout = operationTimeout;
        }

        public ContainsCubeRequest(BinaryReader reader)
        {
            ConnectionHandle = reader.ReadInt64();
            CatalogName = reader.ReadString();
            CubeName = reader.ReadString();
            OperationTimeout = reader.ReadInt32();
        }

        #region Public properties

        public Int64 ConnectionHandle { get; private set; }

        public String CatalogName { get; private set; }

        public String CubeName { get; private set; }

        public int OperationTimeout { get; private set; }

        #endregion
        
        public void Write(BinaryWriter writer)
        {
            writer.Write(ContainsCubeRequest.CommandByte);

            writer.Write(ConnectionHandle);
            // Null names go out as empty strings, because writing a null string throws. The reader
            // therefore gets empty strings back.
            writer.Write(CatalogName ?? String.Empty);
            writer.Write(CubeName ?? String.Empty);
            writer.Write(OperationTimeout);
        }
    }
}
