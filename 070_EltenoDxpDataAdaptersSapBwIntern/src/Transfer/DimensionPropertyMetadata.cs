/*
 * Holds one property of a dimension and is serialized inside CubeMetadata without a tag byte. The
 * data covers data type, length and numeric details, plus the names of the owning level, hierarchy
 * and dimension. WriteOn and the reading constructor share one field order: four strings, an Int32
 * data type, two Int64 lengths, a UInt16 precision, an Int16 scale and three owner strings.
 */
using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer
{
    internal class DimensionPropertyMetadata
    {
        public DimensionPropertyMetadata()
        {
        }

        internal DimensionPropertyMetadata(BinaryReader reader)
        {
            Name = reader.ReadString();
            Caption = reader.ReadString();
            Description = reader.ReadString();
            AbapDataType = reader.ReadString();
            DataType = reader.ReadInt32();
            MaxLength = reader.ReadInt64();
            MaxOctetLength = reader.ReadInt64();
            // Precision is unsigned and scale is signed. Each is read with the same two-byte width
            // that WriteOn writes, so the owner strings that follow stay aligned.
            NumericPrecision = reader.ReadUInt16();
            NumericScale = reader.ReadInt16();
            OwnerLevel = reader.ReadString();
            OwnerHierarchy = reader.ReadString();
            OwnerDimension = reader.ReadString();
        }

        #region Public properties

        public String Name { get; set; }

        public String Caption { get; set; }

        public String Description { get; set; }

        public String AbapDataType { get; set; }

        public Int32 DataType { get; set; }

        public Int64 MaxLength { get; set; }

        public Int64 MaxOctetLength { get; set; }

        public UInt16 NumericPrecision { get; set; }

        public Int16 NumericScale { get; set; }

        public String OwnerLevel { get; set; }

        public String OwnerHierarchy { get; set; }

        public String OwnerDimension { get; set; }

        #endregion

        public void WriteOn(BinaryWriter writer)
        {
            // Null strings are sent as empty strings; numeric fields are written as they are.
            writer.Write(Name ?? String.Empty);
            writer.Write(Caption ?? String.Empty);
            writer.Write(Description ?? String.Empty);
            writer.Write(AbapDataType ?? String.Empty);
            writer.Write(DataType);
            writer.Write(MaxLength);
            writer.Write(MaxOctetLength);
            writer.Write(NumericPrecision);
            writer.Write(NumericScale);
            writer.Write(OwnerLevel ?? String.Empty);
            writer.Write(OwnerHierarchy ?? String.Empty);
            writer.Write(OwnerDimension ?? String.Empty);
        }
    }
}
