/*
 * Holds one key figure of a cube and is serialized inside CubeMetadata without a tag byte. The
 * data covers its aggregation operator, ABAP and numeric data types, precision, scale and unit.
 * WriteOn and the reading constructor share the order: four strings, an Int32 aggregation
 * operator, the ABAP type string, an Int32 data type, a UInt16 precision, an Int16 scale and the
 * unit string.
 */
using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer
{
    internal class KeyFigureMetadata
    {
        public KeyFigureMetadata()
        {
        }

        internal KeyFigureMetadata(BinaryReader reader)
        {
            Name = reader.ReadString();
            UniqueName = reader.ReadString();
            Caption = reader.ReadString();
            Description = reader.ReadString();
            // Any change to this order or these widths must be made in WriteOn too. Otherwise
            // every later record in the cube's key figure array is misread.
            AggregationOperator = reader.ReadInt32();
            AbapDataType = reader.ReadString();
            DataType = reader.ReadInt32();
            NumericPrecision = reader.ReadUInt16();
            NumericScale = reader.ReadInt16();
            Unit = reader.ReadString();
        }

        #region Public properties

        public String Name { get; set; }

        public String UniqueName { get; set; }

        public String Caption { get; set; }

        public String Description { get; set; }

        public Int32 AggregationOperator { get; set; }

        public String AbapDataType { get; set; }

        public Int32 DataType { get; set; }

        public UInt16 NumericPrecision { get; set; }

        public Int16 NumericScale { get; set; }

        public String Unit { get; set; }

        #endregion

        public void WriteOn(BinaryWriter writer)
        {
            writer.Write(Name ?? String.Empty);
            writer.Write(UniqueName ?? String.Empty);
            writer.Write(Caption ?? String.Empty);
            writer.Write(Description ?? String.Empty);
            writer.Write(AggregationOperator);
            writer.Write(AbapDataType ?? String.Empty);
            writer.Write(DataType);
            writer.Write(NumericPrecision);
            writer.Write(NumericScale);
            writer.Write(Unit ?? String.Empty);
        }
    }
}
