/*
 * Wraps an Executor delegate as a transaction-completing callback. The delegate runs only if the
 * document node is still attached when the transaction completes, and nothing runs on rollback.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Commands
{
  [DoNotUseOutsideAssemblyAttribute]
  internal sealed class RollbackAgnosticTransactionCompletingCallback : ITransactionCompletingCallback
  {
    internal RollbackAgnosticTransactionCompletingCallback(DocumentNode documentNode, Executor transactionCompletingCallback)
    {
      this.documentNode = documentNode;
      this.transactionCompletingCallback = transactionCompletingCallback;
    }

    public void OnTransactionCompleting()
    {
      // A node detached during the transaction skips the delegate entirely.
      if (this.documentNode.IsAttached)
      {
        this.transactionCompletingCallback();
      }
    }

    /// <summary>
    /// Rollback runs nothing, so the delegate can fire only on completion.
    /// </summary>
    public void OnTransactionRollbacking()
    {
    }

    private readonly DocumentNode documentNode;
    private readonly Executor transactionCompletingCallback;
  }
}
