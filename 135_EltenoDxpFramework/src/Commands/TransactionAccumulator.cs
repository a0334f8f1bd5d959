/*
 * Builds up the commands of the transaction being recorded and turns them into a Transaction.
 * Close ends accumulation and hands over the list. ForceTransactionsToUndoStack pushes the current
 * commands to the undo manager as an unnamed transaction with Guid.Empty, then starts again with
 * an empty list and stays open.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Commands
{
  [DoNotUseOutsideAssemblyAttribute]
  internal class TransactionAccumulator
  {
    public TransactionAccumulator()
    {
      this.commands = new List<UndoableCommandBase>();
      // Becomes true once any non-hiding command is pushed. For example, pushing with hiding true
      // and then false gives a visible transaction.
      this.containsVisibleCommands = false;
      this.open = true;
    }

    private void ValidateOpen()
    {
      if (!this.open)
      {
        throw ExceptionHelper.InvalidOperation("Cannot operate on a closed transaction accumulator");
      }
    }

    public void Push(UndoableCommandBase command, bool hiding)
    {
      this.commands.Add(command);
      if (!hiding)
        this.containsVisibleCommands = true;
    }

    /// <summary>
    /// The Transaction takes the list itself. Clearing the field stops this accumulator from
    /// changing it afterwards, and CommandCount then returns 0.
    /// </summary>
    public Transaction Close()
    {
      this.ValidateOpen();

      Transaction transaction =
        new Transaction(this.commands, this.containsVisibleCommands);

      this.commands = null;
      this.containsVisibleCommands = false;
      this.open = false;

      return transaction;
    }

    internal void ForceTransactionsToUndoStack(UndoRedoManager undoRedoManager)
    {
      Transaction transaction =
        new Transaction(this.commands, this.containsVisibleCommands);
      // The pushed Transaction owns the old list, and a new list is created below for what
      // follows.
      undoRedoManager.PushTransaction(string.Empty, transaction, false, Guid.Empty);

      this.commands = new List<UndoableCommandBase>();
      this.containsVisibleCommands = false;
      this.open = true;
    }


    [DoNotUseOutsideAssemblyAttribute]
    internal void AddTransaction(Transaction transaction)
    {
      ValidateOpen();
      this.commands.AddRange(transaction.Commands);
      // Appends the other transaction's commands in order. The result is visible if either side
      // was.
      this.containsVisibleCommands = this.containsVisibleCommands || transaction.Visible;
    }

    public int CommandCount
    {
      // Returns 0 after Close instead of throwing.
      get { return (this.commands != null) ? this.commands.Count : 0; }
    }

    private bool open;
    private List<UndoableCommandBase> commands;
    private bool containsVisibleCommands;
  }
}
