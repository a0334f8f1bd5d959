/*
 * Holds one hierarchy of a cube, including its default member, all member and owning dimension,
 * and is serialized inside CubeMetadata with no tag byte. WriteOn and the reading constructor
 * share the order: four strings, an Int16 dimension type, an Int64 cardinality and three strings.
 */
using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer
{
    internal class HierarchyMetadata
    {
        public HierarchyMetadata()
        {
        }

        internal HierarchyMetadata(BinaryReader reader)
        {
            Name = reader.ReadString();
            UniqueName = reader.ReadString();
            Caption = reader.ReadString();
            Description = reader.ReadString();
            DimensionType = reader.ReadInt16();
            // Cardinality is eight bytes on the wire. Reading it with another width would shift
            // DefaultMember and every later field.
            Cardinality = reader.ReadInt64();
            DefaultMember = reader.ReadString();
            AllMember = reader.ReadString();
            OwnerDimension = reader.ReadString();
        }

        #region Public properties

        public String Name { get; set; }

        public String UniqueName { get; set; }

        public String Caption { get; set; }

        public String Description { get; set; }

        public Int16 DimensionType { get; set; }

        public Int64 Cardinality { get; set; }

        public String DefaultMember { get; set; }

        public String AllMember { get; set; }

        public String OwnerDimension { get; set; }

        #endregion

        public void WriteOn(BinaryWriter writer)
        {
            // Null strings are written as empty, so they read back as empty strings.
            writer.Write(Name ?? String.Empty);
            writer.Write(UniqueName ?? String.Empty);
            writer.Write(Caption ?? String.Empty);
            writer.Write(Description ?? String.Empty);
            writer.Write(DimensionType);
            writer.Write(Cardinality);
            writer.Write(DefaultMember ?? String.Empty);
            writer.Write(AllMember ?? String.Empty);
            writer.Write(OwnerDimension ?? String.Empty);
        }
    }
}
