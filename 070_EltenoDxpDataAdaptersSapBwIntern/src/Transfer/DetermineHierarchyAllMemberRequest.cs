/*
 * Asks for the all member of a hierarchy, identified by its unique name within a cube and catalog,
 * on a given connection handle and within a timeout. Write emits the command byte followed by the
 * handle, catalog, cube, hierarchy name and timeout. The reading constructor begins with the
 * handle, so the command byte must be consumed already. The reply type is
 * DetermineHierarchyAllMemberResponse.
 */
using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer
{
    internal class DetermineHierarchyAllMemberRequest
    {
        #region Constants

        public const byte CommandByte     = 11;

        #endregion

        public DetermineHierarchyAllMemberRequest(Int64 connectionHandle,
                                                  String catalogName,
                                                  String cubeName,
                                                  String hierarchyUniqueName,
                                                  int operationTimeout)
        {
            ConnectionHandle = connectionHandle;
            CatalogName = catalogName;
            CubeName = cubeName;
            HierarchyUniqueName = hierarchyUniqueName;
            OperationTimeout = operationTimeout;
        }

        public DetermineHierarchyAllMemberRequest(BinaryReader reader)
        {
            // Fields are read in exactly the order Write emits them. Reordering either side shifts
            // every later field.
            ConnectionHandle = reader.ReadInt64();
            CatalogName = reader.ReadString();
            CubeName = reader.ReadString();
            HierarchyUniqueName = reader.ReadString();
            OperationTimeout = reader.ReadInt32();
        }

        #region Public properties

        public Int64 ConnectionHandle { get; private set; }

        public String CatalogName { get; private set; }

        public String CubeName { get; private set; }

        public String HierarchyUniqueName { get; private set; }

        public int OperationTimeout { get; private set; }

        #endregion
        
        public void Write(BinaryWriter writer)
        {
            writer.Write(DetermineHierarchyAllMemberRequest.CommandByte);

            writer.Write(ConnectionHandle);
            // Null strings are written as empty, so the receiving side sees empty strings rather
            // than null.
            writer.Write(CatalogName ?? String.Empty);
            writer.Write(CubeName ?? String.Empty);
            writer.Write(HierarchyUniqueName ?? String.Empty);
            writer.Write(OperationTimeout);
        }
    }
}
