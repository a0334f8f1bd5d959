/*
 * Gathers, during one undo or redo pass, the nodes that must be attached again and the mutable
 * properties that were changed. AttachNodes then passes both to DocumentNode.AttachFromUndo in a
 * single call.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.Commands
{
  [DoNotUseOutsideAssemblyAttribute]
  internal class RestoreContext
  {
    [DoNotUseOutsideAssemblyAttribute]
    internal RestoreContext()
    {
      this.nodesToAttach = new List<Node>();
      this.changedMutableProperties = new Set<IMutableProperty>();
    }

    /// <summary>
    /// Nodes are appended in the order the commands add them, with no duplicate check.
    /// </summary>
    public void AddNodeToAttach(Node node)
    {
      this.nodesToAttach.Add(node);
    }

    /// <summary>
    /// Lets a command see whether an earlier command in the same pass has already changed this
    /// property.
    /// </summary>
    public bool HasBeenChangedInCurrentTransaction(IMutableProperty mutableProperty)
    {
      return this.changedMutableProperties.Contains(mutableProperty);
    }

    public void AddChangedMutableProperty(IMutableProperty mutableProperty)
    {
      this.changedMutableProperties.Add(mutableProperty);
    }

    /// <summary>
    /// Call this once, after every command in the pass has run.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal void AttachNodes()
    {
      DocumentNode.AttachFromUndo(this.nodesToAttach, this.changedMutableProperties);
    }

    private readonly List<Node> nodesToAttach;
    private readonly Set<IMutableProperty> changedMutableProperties;
  }
}
