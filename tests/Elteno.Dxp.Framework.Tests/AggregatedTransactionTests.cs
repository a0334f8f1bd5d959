using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// Aggregated transactions of a document's command history that are still open when the undo
	/// stack is written out, as a crash dump writes it.
	/// </summary>
	public class AggregatedTransactionTests
	{
		[Fact]
		public void NestedAggregatedTransactionsWrittenOutWhileOpenAreUndoneNewestFirst()
		{
			SharedDocumentTests.WithDocument(manager =>
			{
				var document = manager.Document;
				var history = manager.CommandHistory;
				var outer = history.BeginAggregatedTransaction("outer", false, null);
				document.Transactions.ExecuteTransaction(() => document.Text = "two");
				var inner = history.BeginAggregatedTransaction("inner", false, null);
				document.Transactions.ExecuteTransaction(() => document.Text = "three");

				history.CreatePersistedUndoRedoManager();
				inner.Commit();
				outer.Commit();

				history.UndoCommand();
				Assert.Equal("two", document.Text);
			});
		}
	}
}
