using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// A mutable collection of supported type casts for a data adapter.
    /// </summary>
    [DataAccessApi]
    public sealed class TypecastCapabilitiesBuilder
    {
        private readonly IDictionary<DataValueType, HashSet<DataValueType>> supportedCasts;

        /// <summary>
        /// Constructs an empty <see cref="TypecastCapabilitiesBuilder"/>.
        /// </summary>
        /// <threadsafety static="true" instance="false"/>
        public TypecastCapabilitiesBuilder()
        {
            this.supportedCasts = new Dictionary<DataValueType, HashSet<DataValueType>>();
        }

        /// <summary>
        /// Constructs a <see cref="TypecastCapabilitiesBuilder"/> from an existing 
        /// <see cref="TypecastCapabilities"/> instance.
        /// </summary>
        /// <param name="capabilities">The existing capabilities to copy.</param>
        /// <threadsafety static="true" instance="false"/>
        public TypecastCapabilitiesBuilder(TypecastCapabilities capabilities)
            : this()
        {
            // Copies by asking for every known type, so an entry whose key is outside
            // DataValueType.AllTypes would not be carried over.
            foreach (var dvt in DataValueType.AllTypes)
            {
                var typecasts = capabilities.GetSupportedCasts(dvt);
                if (typecasts.Any())
                {
                    this.AddSupportedCasts(dvt, typecasts);
                }
            }
        }

        /// <summary>
        /// Adds a mapping of type casts supported by a data adapter.
        /// </summary>
        /// <param name="fromType">The data value type that can be typecast to any type in <paramref name="toTypes"/>.</param>
        /// <param name="toTypes">The collection of types that <paramref name="fromType"/> can be typecast to.</param>
        /// <returns>The same <see cref="TypecastCapabilitiesBuilder"/> instance.</returns>
        /// <threadsafety static="true" instance="false"/>
        public TypecastCapabilitiesBuilder AddSupportedCasts(DataValueType fromType, IEnumerable<DataValueType> toTypes)
        {
            HashSet<DataValueType> typeCapabilities;
            if (!this.supportedCasts.TryGetValue(fromType, out typeCapabilities))
            {
                // Entries are created empty and then filled. Build later drops those that end up
                // with no target other than the key.
                this.supportedCasts[fromType] = typeCapabilities = new HashSet<DataValueType>();
            }

            // Adds to any casts already present, never replaces them, and set semantics remove
            // duplicates.
            typeCapabilities.AddRange(toTypes);
            return this;
        }

        /// <summary>
        /// Adds a collection of data value types that a data adapter can typecast to.
        /// </summary>
        /// <param name="fromTypes">The collection of data value types.</param>
        /// <param name="toTypes">The collection of data value types that <paramref name="fromTypes"/> can be typecast to.</param>
        /// <returns>The same <see cref="TypecastCapabilitiesBuilder"/> instance.</returns>
        /// <threadsafety static="true" instance="false"/>
        public TypecastCapabilitiesBuilder AddSupportedCasts(IEnumerable<DataValueType> fromTypes, IEnumerable<DataValueType> toTypes)
        {
            // The targets are materialized once so a lazy sequence is not enumerated again for
            // each source type.
            var toTypesList = toTypes.ToList();
            foreach (var fromType in fromTypes)
            {
                this.AddSupportedCasts(fromType, toTypesList);
            }

            return this;
        }

        /// <summary>
        /// Construct a <see cref="TypecastCapabilities"/> from the accumulated
        /// properties of the current <see cref="TypecastCapabilitiesBuilder"/>.
        /// </summary>
        /// <returns>The <see cref="TypecastCapabilities"/>.</returns>
        /// <threadsafety static="true" instance="false"/>
        public TypecastCapabilities Build()
        {
            // The builder's dictionary is passed in, but the constructor copies every set into new
            // read-only lists. Later changes to the builder do not reach the built instance.
            return new TypecastCapabilities(this.supportedCasts);
        }
    }
}
