using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Defines a unique and persistent alias identifier for <see cref="DataAdapterAlias"/>.
    /// </summary>
    [DataAccessApi]
    public sealed class DataAdapterAliasName
    {
        internal DataAdapterAliasName(string name)
        {
            // Rejecting null here keeps GetHashCode's call on Name from throwing.
            Robustness.ValidateArgumentNotNull(nameof(name), name);
            Name = name;
        }

        /// <summary>
        /// A persistent name that can be used as an identifier.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Returns own <see cref="Name"/> property.
        /// </summary>
        public override string ToString() => Name;

        public override bool Equals(object obj)
        {
            if (obj is DataAdapterAliasName other)
            {
                // Exact, case-sensitive match on Name, consistent with the ordinal hash below.
                return Name == other.Name;
            }
            return false;
        }

        public override int GetHashCode() => Name.GetHashCodeOrdinal();

        /// <summary>
        /// Compares the given objects on their <see cref="Name"/> properties.
        /// </summary>
        /// <returns>True if and only if the objects' <see cref="Name"/> properties are equal.</returns>
        public static bool operator ==(DataAdapterAliasName obj1, DataAdapterAliasName obj2)
        {
            // Two null references count as equal, and a null never equals a non-null name.
            if (obj1 is null)
                return obj2 is null;
            return obj1.Equals(obj2);
        }

        /// <summary>
        /// Returns <c>!(<paramref name="obj1"/> == <paramref name="obj2"/>)</c>,
        /// i.e. compares the objects' <see cref="Name"/> properties for inequality.
        /// </summary>
        public static bool operator !=(DataAdapterAliasName obj1, DataAdapterAliasName obj2) => !(obj1 == obj2);
    }
}
