using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Data transfer object to describe a dimension of resulting query, to be deserialized when executing a query from IMdxQueryService.
    /// File MdXAxis.cs, MdXCell.cs, MdXDimension.cs, MdxMember.cs, MdxPropertyValue.cs, MdxTuple.cs,
    /// and MdxDimsion.cs are referenced by both the Essbase9 Elteno data adapter for .NET (client)
    /// and the JEssbase9 stand-alone process (server-side).  Ensure both versions are kept in sync.
    /// </summary>
    internal class MdxDimension
    {
        internal MdxDimension(BinaryReader reader)
        {
            // Name, unique name, then the account flag, which must match the sender's order.
            Name = reader.ReadString();
            UniqueName = reader.ReadString();
            IsAccount = reader.ReadBoolean();
        }

        public string Name { get; private set; }

        public string UniqueName { get; private set; }

        public bool IsAccount { get; private set; }
    }
}
