using System.Collections.Generic;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Deserializes a whole MDX result in three sections: a member table, then the axes, then the
    /// cells. The member table is read first into a dictionary keyed by handle. The axis readers
    /// receive that dictionary so axes can refer to members by handle, while cells are read without
    /// it.
    /// </summary>
    internal class MdxQueryResult
    {
        internal MdxQueryResult(BinaryReader reader)
        {
            long memberCount = reader.ReadInt64();
            Dictionary<long, MdxMember> loadedMembers = new Dictionary<long, MdxMember>();
            for (long i = 0; i < memberCount; i++)
            {
                long memberHandle = reader.ReadInt64();
                // If a handle repeats, the indexer overwrites the earlier entry.
                loadedMembers[memberHandle] = new MdxMember(reader, loadedMembers);
            }
            long axesCount = reader.ReadInt64();
            Axes = new MdxAxis[axesCount];
            for (long i = 0; i < axesCount; ++i)
            {
                Axes[i] = new MdxAxis(reader, loadedMembers);
            }
            long cellSetCount = reader.ReadInt64();
            CellSet =  new MdxCell[cellSetCount];
            for (long i = 0; i < cellSetCount; ++i)
            {
                CellSet[i] = new MdxCell(reader);
            }
        }

        public MdxAxis[] Axes { get; private set; }
        public MdxCell[] CellSet { get; private set; }
    }
}
