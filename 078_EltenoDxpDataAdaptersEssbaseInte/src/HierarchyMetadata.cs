/*
 * Reads one alternate hierarchy of a dimension: five strings (name, unique name, full name, alias,
 * description), a dynamic flag and the highest generation number. Unlike the account label types,
 * it keeps an empty alias as read instead of turning it into null.
 */
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    internal class HierarchyMetadata
    {
        internal HierarchyMetadata(BinaryReader reader)
        {
            Name = reader.ReadString();
            UniqueName = reader.ReadString();
            FullName = reader.ReadString();
            Alias = reader.ReadString();
            Description = reader.ReadString();
            Dynamic = reader.ReadBoolean();
            MaxGenerationNumber = reader.ReadUInt16();
        }

        public string Name { get; private set; }

        public string UniqueName { get; private set; }

        public string FullName { get; private set; }

        public string Alias { get; private set; }

        public string Description { get; private set; }

        public bool Dynamic { get; private set; }

        public ushort MaxGenerationNumber { get; private set; }
    }
}
