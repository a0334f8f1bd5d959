/*
 * Carries a cube's alias table names and the position of the active one, after header byte 6. The
 * body is a name count, the names, and then the active index as a 32-bit int, and the reader
 * constructor reads them back in that order.
 */
using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Data transfer object for a list of alias tables, to be deserialized when listing the alias tables of a cube.
    /// </summary>
    internal class ListAliasTablesResponse : Response
    {
        public const byte HeaderByte = 6;

        public ListAliasTablesResponse(string[] aliasTableNames, int activeAliasTableIndex)
        {
            AliasTableNames = aliasTableNames ?? Array.Empty<string>();
            // The index is stored as given and is not checked against the array length.
            ActiveAliasTable = activeAliasTableIndex;
        }

        public ListAliasTablesResponse(BinaryReader reader)
        {
            var count = reader.ReadInt32();
            AliasTableNames = new string[count];
            for (var i = 0; i < count; i++)
            {
                AliasTableNames[i] = reader.ReadString();
            }
            ActiveAliasTable = reader.ReadInt32();
        }

        public string[] AliasTableNames { get; private set; }

        public int ActiveAliasTable { get; private set; }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(HeaderByte);

            writer.Write(AliasTableNames.Length);
            foreach (string aliasTableName in AliasTableNames)
            {
                // Null entries in the array are written as empty strings, so they come back empty
                // rather than null.
                writer.Write(aliasTableName ?? string.Empty);
            }
            writer.Write(ActiveAliasTable);
        }
    }
}
