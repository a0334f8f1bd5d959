using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Data transfer object for an entry for the list of dimensions and aliases from an Essbase 9.3.1+ Cube.  DimensionNameData.cs
    /// is referenced by both the Essbase9 Elteno data adapter for .NET (client) and the JEssbase9 stand-alone process (server-side).
    /// Ensure both versions are kept in sync.
    /// </summary>
    internal class DimensionNameData
    {
        /// <summary>
        /// Null arguments become empty because Write cannot write null strings.
        /// </summary>
        public DimensionNameData(string name, string alias, string uniqueName, string description)
        {
            Name = name ?? string.Empty;
            Alias = alias ?? string.Empty;
            UniqueName = uniqueName ?? string.Empty;
            Description = description ?? string.Empty;
        }

        internal DimensionNameData(BinaryReader reader)
        {
            // Reads name, alias, unique name, description, the same order Write uses.
            Name = reader.ReadString();
            Alias = reader.ReadString();
            UniqueName = reader.ReadString();
            Description = reader.ReadString();
        }

        /// <summary>
        /// The name of the dimension.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The alias of the dimension of the cube's alias table (from the Essbase Metadata Layer).
        /// </summary>
        public string Alias { get; private set; }

        public string UniqueName { get; private set; }

        public string Description { get; private set; }

        internal void Write(BinaryWriter writer)
        {
            writer.Write(Name);
            writer.Write(Alias);
            writer.Write(UniqueName);
            writer.Write(Description);
        }
    }
}
