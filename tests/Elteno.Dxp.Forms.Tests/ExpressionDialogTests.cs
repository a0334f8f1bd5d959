using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Data;
using Elteno.Dxp.Forms.Scintilla;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The expression editor as the data limiting page opens it: a WHERE clause over the document's
	/// table in the <see cref="ExpressionDialog"/>, shown modally, handing its expression back on OK.
	/// The application runs behind the licence check of a server that granted nothing.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class ExpressionDialogTests
	{
		private const string Sales = "Category\tValue\r\nA\t1\r\nB\t2\r\nA\t3\r\nC\t4\r\nB\t5\r\n";

		private static IEnumerable<Control> All(Control parent)
		{
			foreach (Control child in parent.Controls)
			{
				yield return child;
				foreach (Control grandChild in All(child))
					yield return grandChild;
			}
		}

		/// <summary>
		/// Opens the dialog over a WHERE clause of <paramref name="table"/> as the data limiting page
		/// does, types <paramref name="text"/> into its editor and clicks Create. The editor hands its
		/// text to the expression once typing has paused (200 ms), so the click comes a few timer
		/// ticks later; it is made after the tick returns, as a timer does not tick again while its
		/// own handler runs. A message box that the click opens is read and closed with its button.
		/// </summary>
		private static DialogResult Edit(DataTable table, WhereClauseExpression whereClause, string text, List<string> steps)
		{
			using (var dialog = new ExpressionDialog("Limit data", whereClause, table.Context.GetService<DataManager>()))
			using (var timer = new Timer { Interval = 100 })
			{
				int tick = 0;
				timer.Tick += delegate
				{
					switch (++tick)
					{
						case 1:
							steps.Add("opened: editor " + All(dialog).OfType<ScintillaTextBox>().Count() + ", cancel " + All(dialog).OfType<Button>().Count(b => b.DialogResult == DialogResult.Cancel));
							All(dialog).OfType<ScintillaTextBox>().Single().Text = text;
							break;
						case 5:
							dialog.BeginInvoke((Action)All(dialog).OfType<Button>().Single(b => b.DialogResult == DialogResult.OK).PerformClick);
							break;
						case 7:
							timer.Stop();
							Form message = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != dialog && f.Visible);
							if (message != null)
							{
								steps.Add("refused");
								message.BeginInvoke((Action)All(message).OfType<Button>().First().PerformClick);
							}
							// Left open after a refusal, it is cancelled as the user would.
							dialog.BeginInvoke((Action)delegate { if (dialog.Visible) dialog.Close(); });
							break;
					}
				};
				timer.Start();
				return dialog.ShowDialog();
			}
		}

		/// <summary>
		/// The dialog opens with its editor and its Cancel button; a valid clause closes it with OK
		/// and is handed back; a malformed clause is refused with a message and the dialog does not answer OK.
		/// </summary>
		[Fact]
		public void ExpressionDialog_HandsBackAValidClause_AndRefusesAMalformedOne()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				DataTable table = application.Document.Data.Tables.Single();
				// The editor's font is a user preference (Courier New by default). A family the machine
				// lacks falls back to the bundled Roboto, which Mono's libgdiplus cannot draw from
				// memory; the preference is set to a family installed here.
				application.GetService<PreferenceManager>().GetPreference<ExpressionPreferences>().FontInfo = new FontInfo("DejaVu Sans Mono", 11);

				var steps = new List<string>();
				var valid = new WhereClauseExpression(table) { Expression = string.Empty };
				Assert.Equal(DialogResult.OK, Edit(table, valid, "[Value] > 2", steps));
				Assert.Equal("[Value] > 2", valid.Expression);

				var malformed = new WhereClauseExpression(table) { Expression = string.Empty };
				Assert.NotEqual(DialogResult.OK, Edit(table, malformed, "[Value] >", steps));

				Assert.Equal(new[] { "opened: editor 1, cancel 1", "opened: editor 1, cancel 1", "refused" }, steps);
			});
		}
	}
}
