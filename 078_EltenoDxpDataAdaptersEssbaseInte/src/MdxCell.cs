using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Data transfer object to describe a point of resulting query, to be deserialized when executing a query from IMdxQueryService.
    /// File MdXAxis.cs, MdXCell.cs, MdXDimension.cs, MdxMember.cs, MdxPropertyValue.cs, MdxTuple.cs,
    /// and MdxDimsion.cs are referenced by both the Essbase9 Elteno data adapter for .NET (client)
    /// and the JEssbase9 stand-alone process (server-side).  Ensure both versions are kept in sync.
    /// </summary>
    internal class MdxCell
    {
        internal MdxCell(BinaryReader reader)
        {
            // Two flags come before the value; the double is read even for missing or no-access
            // cells.
            IsMissing = reader.ReadBoolean();
            NoAccess = reader.ReadBoolean();
            DoubleValue = reader.ReadDouble();
        }

        public bool IsMissing { get; private set; }

        public bool NoAccess { get; private set; }

        public double DoubleValue { get; private set; }
    }
}
