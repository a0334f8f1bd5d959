using System.Collections.Generic;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Data transfer object to describe an axis of resulting query to, to be deserialized when executing a query from IMdxQueryService.
    /// File MdXAxis.cs, MdXCell.cs, MdXDimension.cs, MdxMember.cs, MdxPropertyValue.cs, MdxTuple.cs,
    /// and MdxDimsion.cs are referenced by both the Essbase9 Elteno data adapter for .NET (client)
    /// and the JEssbase9 stand-alone process (server-side).  Ensure both versions are kept in sync.
    /// </summary>
    internal class MdxAxis
    {
        internal MdxAxis(BinaryReader reader, IDictionary<long, MdxMember> loadedMembers)
        {
            // Counts are Int64; values beyond int range make the allocation throw.
            var dimensionCount = reader.ReadInt64();
            Dimensions = new MdxDimension[dimensionCount];
            for (var i = 0L; i < dimensionCount; i++)
            {
                Dimensions[i] = new MdxDimension(reader);
            }

            // Tuples follow all dimensions; each tuple may resolve members through the shared
            // loadedMembers map.
            var tupleCount = reader.ReadInt64();
            Tuples = new MdxTuple[tupleCount];
            for (var i = 0L; i < tupleCount; i++)
            {
                Tuples[i] = new MdxTuple(reader, loadedMembers);
            }
        }

        public MdxDimension[] Dimensions { get; private set; }

        public MdxTuple[] Tuples { get; private set; }
    }
}
