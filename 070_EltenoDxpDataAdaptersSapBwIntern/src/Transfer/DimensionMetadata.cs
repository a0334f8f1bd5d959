/*
 * Holds one dimension of a cube and is serialized inside CubeMetadata with no tag byte. The record
 * is four strings, an Int64 ordinal, an Int16 dimension type, an Int64 cardinality and three more
 * strings, in an order shared by WriteOn and the reading constructor.
 */
using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer
{
    internal class DimensionMetadata
    {
        public DimensionMetadata()
        {
        }

        internal DimensionMetadata(BinaryReader reader)
        {
            Name = reader.ReadString();
            UniqueName = reader.ReadString();
            Caption = reader.ReadString();
            Description = reader.ReadString();
            // The numeric widths matter. Reading a different size than WriteOn wrote, such as
            // Int32 for the ordinal, would misalign every later field and the rest of the cube
            // record.
            OrdinalNumber = reader.ReadInt64();
            DimensionType = reader.ReadInt16();
            Cardinality = reader.ReadInt64();
            DefaultHierarchy = reader.ReadString();
            SapBwDimensionName = reader.ReadString();
            SapBwDimensionInfoObjectName = reader.ReadString();
        }

        #region Public properties

        public String Name { get; set; }

        public String UniqueName { get; set; }

        public String Caption { get; set; }

        public String Description { get; set; }

        public Int64 OrdinalNumber { get; set; }

        public Int16 DimensionType { get; set; }

        public Int64 Cardinality { get; set; }

        public String DefaultHierarchy { get; set; }
        
        public String SapBwDimensionName { get; set; }
        public String SapBwDimensionInfoObjectName { get; set; }

        #endregion

        public void WriteOn(BinaryWriter writer)
        {
            // Null strings are written as empty, so a round trip turns null into an empty string.
            writer.Write(Name ?? String.Empty);
            writer.Write(UniqueName ?? String.Empty);
            writer.Write(Caption ?? String.Empty);
            writer.Write(Description ?? String.Empty);
            writer.Write(OrdinalNumber);
            writer.Write(DimensionType);
            writer.Write(Cardinality);
            writer.Write(DefaultHierarchy ?? String.Empty);
            writer.Write(SapBwDimensionName ?? String.Empty);
            writer.Write(SapBwDimensionInfoObjectName ?? String.Empty);
        }
    }
}
