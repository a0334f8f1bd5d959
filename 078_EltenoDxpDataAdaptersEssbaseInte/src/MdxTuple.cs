using System.Collections.Generic;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Reads a tuple as a count followed by that many member handles, each resolved against the
    /// members already loaded.
    /// </summary>
    internal class MdxTuple
    {
        internal MdxTuple(BinaryReader reader, IDictionary<long, MdxMember> loadedMembers)
        {
            long tupleMemberCount = reader.ReadInt64();
            Members = new MdxMember[tupleMemberCount];
            for (long j = 0; j < tupleMemberCount; j++)
            {
                long memberHandle = reader.ReadInt64();
                // Unlike the parent lookup in MdxMember, an unknown handle here throws
                // KeyNotFoundException.
                Members[j] = loadedMembers[memberHandle];
            }
        }

        public MdxMember[] Members { get; private set; }
    }
}
