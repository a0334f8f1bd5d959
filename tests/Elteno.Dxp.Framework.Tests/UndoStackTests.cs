/*
 * Checks that a document's in-memory undo stack, holding one change, is written out as a
 * PersistedUndoRedoManager on a pool thread within 30 seconds.
 */
using System.Threading.Tasks;
using Elteno.Dxp.Framework.Commands;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// The undo stack of a document's <see cref="CommandHistory"/>, written out as a crash dump
	/// writes it.
	/// </summary>
	public class UndoStackTests
	{
		[Fact]
		public void AnUndoStackKeptInMemoryIsWrittenOut()
		{
			// The switch is static, so its old value is put back in the finally block.
			bool useFile = CommandHistory.UseFileForUndoRedoStack;
			CommandHistory.UseFileForUndoRedoStack = false;
			try
			{
				SharedDocumentTests.WithDocument(manager =>
				{
					var document = manager.Document;
					document.Transactions.ExecuteTransaction(() => document.Text = "changed");

					var history = manager.CommandHistory;
					Task<PersistedUndoRedoManager> written = Task.Run(() => history.CreatePersistedUndoRedoManager());
					// Wait returns false on timeout, so a hung write fails here instead of
					// blocking.
					Assert.True(written.Wait(30000), "Writing the undo stack did not finish.");
				}, serializeUsingWorkerThread: true);
			}
			finally
			{
				CommandHistory.UseFileForUndoRedoStack = useFile;
			}
		}
	}
}
