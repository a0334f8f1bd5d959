/*
 * Reads one dimension's outline description: fixed scalar fields, then a count-prefixed list of
 * generations, then a count-prefixed list of alternate hierarchies. Each nested entry is parsed by
 * its own reader constructor, so the order here, in GenerationMetadata and in HierarchyMetadata
 * must match the sender exactly. This type has no write path.
 */
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    internal class DimensionMetadata
    {
        internal DimensionMetadata(BinaryReader reader)
        {
            Name = reader.ReadString();
            UniqueName = reader.ReadString();
            Description = reader.ReadString();
            Category = reader.ReadString();
            DimensionType = reader.ReadUInt16();
            Dynamic = reader.ReadBoolean();
            DimensionDistributionType = reader.ReadString();
            DeclaredDimensionSize = reader.ReadUInt64();
            ActualDimensionSize = reader.ReadUInt64();
            MinGenerationNumber = reader.ReadUInt16();
            MaxGenerationNumber = reader.ReadUInt16();

            // Read an array of generations.
            long generationCount = reader.ReadInt64();
            // Counts are 64-bit on the wire. A count of 3 allocates three slots, and the loop
            // fills them in stream order. A negative count throws when the array is created.
            Generations = new GenerationMetadata[generationCount];

            for (int i = 0; i < generationCount; ++i)
                Generations[i] = new GenerationMetadata(reader);

            // The hierarchy count follows the last generation with no marker, so it is read
            // correctly only after every generation has been consumed.
            long multiHierarchyCount = reader.ReadInt64();
            MultipleHierarchies = new HierarchyMetadata[multiHierarchyCount];

            for (int i = 0; i < multiHierarchyCount; ++i)
                MultipleHierarchies[i] = new HierarchyMetadata(reader);
        }

        public string Name { get; private set; }

        public string UniqueName { get; private set; }

        public string Description { get; private set; }

        public string Category { get; private set; }

        public ushort DimensionType { get; private set; }

        public bool Dynamic { get; private set; }

        public string DimensionDistributionType { get; private set; }

        public ulong DeclaredDimensionSize { get; private set; }

        public ulong ActualDimensionSize { get; private set; }

        public ushort MinGenerationNumber { get; private set; }

        public ushort MaxGenerationNumber { get; private set; }

        public GenerationMetadata[] Generations { get; private set; }

        public HierarchyMetadata[] MultipleHierarchies { get; private set; }
    }
}
