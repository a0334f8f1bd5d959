using System;
using System.Text;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.DataTableProperties
{
	/// <summary>
	/// Shows the history of a data table (its sources, and the steps and settings applied to
	/// them) as indented, read-only text.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class TableHistoryControl : UserControl
	{
		private const string Indent = "    ";
		private readonly TextBox historyTextBox = new TextBox();

		/// <summary>
		/// Creates the control.
		/// </summary>
		public TableHistoryControl()
		{
			historyTextBox.Multiline = true;
			historyTextBox.ReadOnly = true;
			historyTextBox.ScrollBars = ScrollBars.Both;
			historyTextBox.WordWrap = false;
			historyTextBox.Dock = DockStyle.Fill;
			Controls.Add(historyTextBox);
		}

		/// <summary>
		/// Fills the control with the history of the table; empty for no table.
		/// </summary>
		public void GenerateTableHistoryText(DataTable table)
		{
			var builder = new StringBuilder();
			if (table != null)
			{
				AppendEntry(builder, table.GenerateDataHistory(), 0);
			}

			historyTextBox.Text = builder.ToString();
		}

		private static void AppendEntry(StringBuilder builder, DataHistoryEntry entry, int level)
		{
			for (; entry != null; entry = entry.NextEntry)
			{
				for (int i = 0; i < level; i++)
				{
					builder.Append(Indent);
				}

				builder.Append(entry.MainInformation);
				if (entry.Values != null && entry.Values.Count > 0)
				{
					builder.Append(string.IsNullOrEmpty(entry.MainInformation) ? string.Empty : ": ");
					builder.Append(string.Join(", ", entry.Values));
				}

				builder.Append(Environment.NewLine);
				AppendEntry(builder, entry.DetailEntry, level + 1);
			}
		}
	}
}
