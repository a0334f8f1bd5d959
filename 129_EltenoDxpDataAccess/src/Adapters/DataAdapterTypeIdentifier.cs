using System.ComponentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Describes a data adapter connector service.
    /// </summary>
    [ImmutableObject(true)]
    [DataAccessApi]
    public sealed class DataAdapterTypeIdentifier
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">The name of the data adapter connector service.</param>
        public DataAdapterTypeIdentifier(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Gets the name of the data adapter connector service.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// <see cref="System.Object.Equals(object)" />
        /// </summary>
        public override bool Equals(object? obj)
        {
            // Names compare ordinally, so case matters, unlike method lookup in the registry;
            // GetHashCode must stay ordinal too to match.
            return obj is DataAdapterTypeIdentifier other &&
                   Name.EqualsOrdinal(other.Name);
        }

        /// <summary>
        /// <see cref="System.Object.GetHashCode" />
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCodeOrdinal();
        }

        /// <summary>
        /// <see cref="System.Object.ToString" />
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
