using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Represents a collection of <see cref="DataAdapterAlias"/>.
    /// </summary>
    [DataAccessApi]
    public sealed class DataAdapterAliases : IEnumerable<DataAdapterAlias>
    {
        /// <summary>
        /// Takes a snapshot of the sequence, so a lazy Select from the builder runs exactly once,
        /// at construction.
        /// </summary>
        internal DataAdapterAliases(IEnumerable<DataAdapterAlias> aliases)
        {
            Aliases = aliases.ToList().AsReadOnly();
        }

        /// <summary>
        /// A null bundle, or one without an "Aliases" entry, yields an empty collection instead of
        /// throwing.
        /// </summary>
        internal DataAdapterAliases(JsonBundle bundle)
        {
            Aliases = (bundle?.GetBundles("Aliases") ?? Array.Empty<JsonBundle>()).Select(b => new DataAdapterAlias(b)).ToList().AsReadOnly();
        }

        /// <summary>
        /// Returns a read-only collection of all the data adapter aliases that were added when building this instance.
        /// </summary>
        public IReadOnlyCollection<DataAdapterAlias> Aliases { get; }

        /// <summary>
        /// Writes the same "Aliases" key that the bundle constructor reads, so a save and load
        /// round trip keeps the aliases in order.
        /// </summary>
        internal JsonBundle ToJsonBundle()
        {
            return new JsonBundle
            {
                ["Aliases"] = Aliases.Select(c => c.ToJsonBundle()).ToList()
            };
        }

        #region Implementation of IEnumerable

        /// <inheritdoc/>
        public IEnumerator<DataAdapterAlias> GetEnumerator()
        {
            return Aliases.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
