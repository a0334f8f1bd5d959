using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Portfolio.Controls
{
	/// <summary>
	/// This class handles the setting up of selection transactions.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	abstract class SelectionTransaction
	{
		/// <summary>
		/// Initializes a new instance of the SelectionTransaction class
		/// </summary>
		protected SelectionTransaction()
		{
		}

		/// <summary>
		/// Executes the selection transaction.
		/// </summary>
		/// <param name="executor">The actions.</param>
		public void Execute(Executor executor)
		{
			BeginTransaction();
			try
			{
				executor();
			}
			finally
			{
				// Commit is in finally, so the transaction is always ended, even when the executor
				// throws. The exception still propagates after Commit.
				Commit();
			}

		}

		/// <summary>
		/// The start of the transaction.
		/// </summary>
		protected abstract void BeginTransaction();

		/// <summary>
		/// Commits the transaction. This will end the transaction
		/// </summary>
		protected abstract void Commit();
	}
}
