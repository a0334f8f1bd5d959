using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Forms.Framework;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The error dialogs as a user meets them: the client's (109 ErrorDialogBase.ShowErrorDialog),
	/// the data adapters' (109 DataAdapterErrorDialog) and the Job Builder's (045 ErrorDialog), each shown
	/// with a message of two lines and details of three, looked at after Load, collapsed and then expanded.
	/// </summary>
	public class ErrorDialogLayoutTests
	{
		const string Message = "Your license does not allow opening sales.csv.\nAsk your administrator for a license that allows CSV files.";
		const string Details = "Opening C:\\Data\\sales.csv\nLicense feature Elteno.Dxp.Import.Csv: refused\nServer: http://127.0.0.1:8099/";

		static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

		static T Find<T>(Form dialog, string name) where T : Control => All(dialog).OfType<T>().Single(c => c.Name == name);

		/// <summary>The form fits the screen, no visible control leaves its parent or lies over a visible sibling, the message fits its label.</summary>
		static void Check(Form dialog, string label, string state, List<string> faults)
		{
			string at = dialog.GetType().Name + " " + state + ": ";
			if (dialog.Width > 1024 || dialog.Height > 768)
				faults.Add(at + "form is " + dialog.Size);
			foreach (Control parent in new Control[] { dialog }.Concat(All(dialog)).Where(c => c.Visible))
			{
				Control[] shown = parent.Controls.Cast<Control>().Where(c => c.Visible).ToArray();
				foreach (Control c in shown.Where(c => !new Rectangle(Point.Empty, parent.ClientSize).Contains(c.Bounds)))
					faults.Add(at + c.Name + " " + c.Bounds + " outside " + parent.Name + " " + parent.ClientSize);
				for (int i = 0; i < shown.Length; i++)
					for (int j = i + 1; j < shown.Length; j++)
						if (shown[i].Bounds.IntersectsWith(shown[j].Bounds))
							faults.Add(at + shown[i].Name + " " + shown[i].Bounds + " over " + shown[j].Name + " " + shown[j].Bounds);
			}
			Label message = Find<Label>(dialog, label);
			Size needed = TextRenderer.MeasureText(message.Text, message.Font, new Size(message.Width, 0), TextFormatFlags.WordBreak);
			if (message.Text != Message || needed.Width > message.Width || needed.Height > message.Height)
				faults.Add(at + label + " " + message.Size + " needs " + needed + " for \"" + message.Text + "\"");
		}

		/// <summary>Shows a dialog with <paramref name="show"/>; once it has loaded, looks at it, opens its details with <paramref name="expand"/>, looks again and closes it.</summary>
		static void Show(Action show, string label, Action<Form> expand, List<string> faults)
		{
			using (var timer = new Timer { Interval = 100 })
			{
				int tick = 0;
				timer.Tick += delegate
				{
					Form dialog = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Modal);
					if (dialog == null)
						return;
					try
					{
						if (++tick == 1)
						{
							Check(dialog, label, "collapsed", faults);
							expand(dialog);
						}
						else
						{
							Check(dialog, label, "expanded", faults);
							dialog.Close();
						}
					}
					catch (Exception e)
					{
						faults.Add(e.ToString());
						dialog.Close();
					}
				};
				timer.Start();
				show();
			}
		}

		[Fact]
		public void ErrorDialogsShowTheirMessageDetailsAndButtonsCollapsedAndExpanded()
		{
			var faults = new List<string>();
			Show(() => ErrorDialogBase.ShowErrorDialog((IWin32Window)null, "Open", Message, Details), "messageLabel",
				dialog => Find<Button>(dialog, "detailsButton").PerformClick(), faults);
			Show(() => { using (var dialog = new DataAdapterErrorDialog(Message, Details)) dialog.ShowDialog(); }, "errorLabel",
				dialog => typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Find<Label>(dialog, "titleLabel"), new object[] { EventArgs.Empty }), faults);
#pragma warning disable 612, 618
			Show(() => Elteno.Dxp.Automation.Utilities.ErrorDialog.ShowDialog("Job Builder", Message, new InvalidOperationException("License feature Elteno.Dxp.Import.Csv: refused")), "messageLabel",
				dialog => Find<Button>(dialog, "detailsButton").PerformClick(), faults);
#pragma warning restore 612, 618
			Assert.True(faults.Count == 0, string.Join("\n", faults));
		}

		/// <summary>
		/// The details that the client's error dialog makes of a message and an exception (109 ErrorDialog,
		/// 135 ErrorDialogPromptModel.GetDescriptionText) put their heading on a line of its own, the message below it.
		/// </summary>
		[Fact]
		public void ErrorDialogDetails_HaveTheirHeadingOnItsOwnLine()
		{
			var faults = new List<string>();
			string[] lines = null;
			Show(() => ErrorDialog.ShowDialog((Form)null, "Open", Message, new InvalidOperationException("License feature Elteno.Dxp.Import.Csv: refused")), "messageLabel",
				dialog => lines = Find<TextBox>(dialog, "exceptionText").Text.Split('\n').Select(line => line.TrimEnd('\r')).ToArray(), faults);
			Assert.True(faults.Count == 0, string.Join("\n", faults));
			Assert.NotEqual(string.Empty, lines[0]);
			Assert.Equal(Message.Split('\n'), lines.Skip(1).Take(2));
		}
	}
}
