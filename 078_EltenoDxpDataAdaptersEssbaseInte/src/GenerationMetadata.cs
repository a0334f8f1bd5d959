/*
 * Reads one generation entry of a dimension outline in this order: name, unique name, generation
 * number, a 32-bit level type and a data type. There is no write path, so the order must match the
 * sender.
 */
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    internal class GenerationMetadata
    {
        internal GenerationMetadata(BinaryReader reader)
        {
            Name = reader.ReadString();
            UniqueName = reader.ReadString();
            GenerationNumber = reader.ReadUInt16();
            LevelType = reader.ReadInt32();
            DataType = reader.ReadUInt16();
        }

        public string Name { get; private set; }

        public string UniqueName { get; private set; }

        public ushort GenerationNumber { get; private set; }

        public int LevelType { get; private set; }

        public ushort DataType { get; private set; }
    }
}
