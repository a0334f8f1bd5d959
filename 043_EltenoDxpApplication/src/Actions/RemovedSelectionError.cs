/*
 * Carries the names of selections that an action uses but that have been removed from the
 * document. It formats them into a log message with a header line followed by one name per line.
 * The list passed in is kept by reference, not copied.
 */
using System.Collections.Generic;
using System.Text;

namespace Elteno.Dxp.Application.Actions {

	internal sealed class RemovedSelectionError {
		private readonly List<string> removedSelections;

		public RemovedSelectionError(List<string> removedSelections) {
			this.removedSelections = removedSelections;
		}

		public List<string> RemovedSelections {
			get { return this.removedSelections; }
		}

		public string GetLogMessage() {
			StringBuilder builder = new StringBuilder();
			builder.AppendLine("The following selections used in the action has been removed from the document:");
			foreach (string s in this.removedSelections) {
				builder.AppendLine(s);
			}
			return builder.ToString();
		}
	}
}
