using System;
using Elteno.Dxp.Framework.Commands;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Owners form a chain through Owner, which ends at the root owner.
    /// </summary>
    internal interface IDocumentNodeOwner : IServiceProvider
    {
        /// <summary>
        /// This command history is what the node's transactions run against.
        /// </summary>
        CommandHistory GetCommandHistory();

        /// <summary>
        /// This is the owner's current generation number.
        /// </summary>
        int Generation { get; }

        /// <summary>
        /// Gets the owner of this node.
        /// </summary>
        IDocumentNodeOwner Owner { get; }
    }
}
