using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Reads one named member property: a name, a type byte, then a double and a string. Both
    /// values are always read whatever the type, which keeps the stream aligned for the next read.
    /// </summary>
    internal class MdxMemberProperty
    {
        /// <summary>
        /// Possible values for the Type byte.
        /// </summary>
        public const byte UnsignedLongType = 1;
        public const byte StringType = 2;
        public const byte BoolType = 3;
        public const byte DoubleType = 4;
        public const byte DateTimeType = 4;

        internal MdxMemberProperty(BinaryReader reader)
        {
            Name = reader.ReadString();
            Type = reader.ReadByte();
            DoubleValue = reader.ReadDouble();
            StringValue = reader.ReadString();
        }

        public String Name { get; private set; }
        public byte Type { get; private set; }
        public Double DoubleValue { get; private set; }
        public String StringValue { get; private set; }
    }
}
