/*
 * Holds the commands of one committed transaction together with a visibility flag, and replays
 * them backwards for undo or forwards for redo. Each replay shares one RestoreContext among its
 * commands and records every reported changed property in the given accumulator. Nodes are
 * attached only after all commands have run. Dispose passes through to the commands that implement
 * IDisposable.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Commands
{
  [Serializable]
  [DoNotUseOutsideAssemblyAttribute]
  internal class Transaction : IDisposable
  {
    /// <summary>
    /// The list reference is stored as given, so later changes the caller makes to it show up here.
    /// </summary>
    public Transaction(List<UndoableCommandBase> commands, bool visible)
    {
      this.commands = commands;
      this.visible = visible;
    }

    public List<UndoableCommandBase> Commands
    {
      get { return this.commands; }
    }

    public bool Visible
    {
      get { return visible; }
    }

    public void UnexecuteCommands(PropertyChangedAccumulator eventAccumulator)
    {
      RestoreContext restoreContext = new RestoreContext();

      // Undo runs newest first: commands [c1, c2, c3] unexecute as c3, c2, c1.
      for (int i = this.commands.Count - 1; i >= 0; i--)
      {
        UndoableCommandBase iUndoableCommand = commands[i];

        iUndoableCommand.Unexecute(restoreContext);

        ChangedProperty changedProperty = iUndoableCommand.GetChangedProperty();
        // A null result means the command reports no property change.
        if (changedProperty != null)
        {
          eventAccumulator.Add(changedProperty);
        }
      }

      // Attachment is deferred until every command has run, so each command sees the same pending
      // state.
      restoreContext.AttachNodes();
    }

    public void ReexecuteCommands(PropertyChangedAccumulator eventAccumulator)
    {
      RestoreContext restoreContext = new RestoreContext();
      
      // Redo runs in recorded order, the reverse of UnexecuteCommands.
      for (int i = 0; i < this.commands.Count; i++)
      {
        UndoableCommandBase iUndoableCommand = commands[i];

        iUndoableCommand.Reexecute(restoreContext);

        ChangedProperty changedProperty = iUndoableCommand.GetChangedProperty();
        if (changedProperty != null)
        {
          eventAccumulator.Add(changedProperty);
        }
      }

      restoreContext.AttachNodes();
    }

    public virtual void ForEachOwnedNode(Action<Node> action)
    {
      foreach (UndoableCommandBase command in this.commands)
      {
        command.ForEachOwnedNode(action);
      }
    }

    public void Dispose()
    {
      foreach (UndoableCommandBase iCommand in this.commands)
      {
        IDisposable iDisposable = iCommand as IDisposable;
        if (iDisposable != null)
        {
          iDisposable.Dispose();
        }
      }
    }

    private readonly List<UndoableCommandBase> commands;
    private readonly bool visible;
  }
}
