using System.Collections.Generic;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Data transfer object for EssLcttNames, to be serialized when Java server is returning account labels.
    /// </summary>
    internal class AccountLabel
    {
        /// <summary>
        /// Reads the label's names and alias, followed by a reference number for its parent label.
        /// The parent is looked up in loadedAccountLabels by that reference; an unknown reference gives no parent.
        /// </summary>
        internal AccountLabel(BinaryReader reader, IDictionary<long, AccountLabel> loadedAccountLabels)
        {
            // Fields are read in wire order: name, full name, alias, then the parent reference;
            // the sender must write them in exactly this sequence.
            Name = reader.ReadString();
            FullName = reader.ReadString();
            Alias = reader.ReadString();
            // A blank or whitespace-only alias is stored as null, so callers test for null rather
            // than empty.
            if (string.IsNullOrWhiteSpace(Alias)) Alias = null;

            var parentReference = reader.ReadInt64();
            AccountLabel parent;
            // The parent must already be in loadedAccountLabels, so parents have to arrive before
            // their children.
            ParentLabel = loadedAccountLabels.TryGetValue(parentReference, out parent) ? parent : null;
        }

        /// <summary>
        /// The name of the account label
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The full name of the account label
        /// </summary>
        public string FullName { get; private set; }

        /// <summary>
        /// The alias of the account label
        /// </summary>
        public string Alias { get; private set; }

        /// <summary>
        /// The parent of the account label
        /// </summary>
        public AccountLabel ParentLabel { get; private set; }
    }
}
