using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Data contract for requesting a specific variant on the account dimension.
    /// 
    /// Essbase 9.3.1.1 introduced a method to request parameterized outlines and aliases:  using "key,value" pairs in the CUBE_OUTLINE select
    /// string, a user could request values specific to a particular account dimension alias (or the base dimension).  The select string w/ value 
    /// overrides. *after* the one specified via the "Alias=" key,value pair.  This is exposed via distinct operations because the methods vary by
    /// Essbase version and dimension name-namespace is global across applications (since "Determine dimension" does not know "Account" is a designated
    /// dimension, nor should it--the current WS object is stateless per select statement).
    /// </summary>
    internal class LoadDesignatedAccountDimensionRequest
    {
        /// <summary>
        /// Command byte for loading the designated account dimension; it must stay unique among
        /// request types.
        /// </summary>
        public const byte CommandByte = 14;

        public LoadDesignatedAccountDimensionRequest(long connectionHandle, string dimensionName, bool useAliases, string aliasTableName, int operationTimeout)
        {
            ConnectionHandle = connectionHandle;
            // Nulls become empty because BinaryWriter cannot write null strings.
            DimensionName = dimensionName ?? string.Empty;
            UseAliases = useAliases;
            AliasTableName = aliasTableName ?? string.Empty;
            OperationTimeout = operationTimeout;
        }

        public LoadDesignatedAccountDimensionRequest(BinaryReader reader)
        {
            // The order must match Write: handle, dimension, alias flag, alias table, timeout.
            ConnectionHandle = reader.ReadInt64();
            DimensionName = reader.ReadString();
            UseAliases = reader.ReadBoolean();
            AliasTableName = reader.ReadString();
            OperationTimeout = reader.ReadInt32();
        }

        public long ConnectionHandle { get; private set; }

        public string DimensionName { get; private set; }

        public bool UseAliases { get; private set; }

        public string AliasTableName { get; private set; }

        public int OperationTimeout { get; private set; }

        public void Write(BinaryWriter writer)
        {
            writer.Write(CommandByte);

            writer.Write(ConnectionHandle);
            writer.Write(DimensionName);
            writer.Write(UseAliases);
            writer.Write(AliasTableName);
            writer.Write(OperationTimeout);
        }
    }
}
