using System;
using System.Collections.Generic;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Reads one member of an MDX result from a binary stream, field by field, in a fixed order
    /// that must match the writer on the other side. The caller passes a dictionary of members
    /// already read, keyed by handle, so the parent link resolves to an existing object instead of
    /// staying a handle.
    /// </summary>
    internal class MdxMember
    {
        internal MdxMember(BinaryReader reader, IDictionary<long, MdxMember> loadedMembers)
        {
            Name = reader.ReadString();
            QualifiedName = reader.ReadString();
            AliasName = reader.ReadString();
            // Alias and attribute strings that are empty or only whitespace become null, so
            // callers test for null rather than for empty text.
            if (String.IsNullOrWhiteSpace(AliasName))
            {
                AliasName = null;
            }
            AttrValueImage = reader.ReadString();
            if (String.IsNullOrWhiteSpace(AttrValueImage))
            {
                AttrValueImage = null;
            }
            GenerationName = reader.ReadString();
            GenerationNumber = reader.ReadUInt16();
            DataType = reader.ReadUInt16();
            SharedMember = reader.ReadBoolean();
            ShareOption = reader.ReadUInt16();
            ConsolidationType = reader.ReadUInt16();
            SolveOrder = reader.ReadByte();
            long parentHandle = reader.ReadInt64();
            MdxMember parent;
            // A parent handle that is not yet in the dictionary gives a null Parent, so a parent
            // must come earlier in the stream than its child. The current member is added only
            // after its constructor returns, so it can never resolve to itself.
            if(loadedMembers.TryGetValue(parentHandle, out parent))
            {
                Parent = parent;
            }
            else
            {
                Parent = null;
            }
            long propertyCount = reader.ReadInt64();
            Properties = new MdxMemberProperty[propertyCount];
            for (long j = 0; j < propertyCount; ++j)
            {
                Properties[j] = new MdxMemberProperty(reader);
            }
        }

        public String Name { get; private set; }
        public String QualifiedName { get; private set; }
        public String AliasName { get; private set; }
        public String AttrValueImage { get; private set; }
        public String GenerationName { get; private set; }
        public UInt16 GenerationNumber { get; private set; }
        public UInt16 DataType { get; private set; }
        public Boolean SharedMember { get; private set; }
        public UInt16 ShareOption { get; set; }
        public UInt16 ConsolidationType { get; set; }
        public byte SolveOrder { get; set; }
        public MdxMember Parent { get; private set; }
        public MdxMemberProperty[] Properties { get; private set; }
    }
}
