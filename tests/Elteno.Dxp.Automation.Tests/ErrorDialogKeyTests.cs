using System;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Automation.Utilities;
using Xunit;

namespace Elteno.Dxp.Automation.Tests
{
	/// <summary>
	/// Keys pressed in the Job Builder's error dialog (045 ErrorDialog), which previews keys to copy on Ctrl+C.
	/// </summary>
	public class ErrorDialogKeyTests
	{
		[Fact]
		public void ArrowKeyInTheDetailsText_ReachesTheTextBox()
		{
			using (var dialog = new ErrorDialog("Job Builder", new InvalidOperationException("Export failed")))
			{
				dialog.CreateControl();
				var details = (TextBox)dialog.Controls.Find("exceptionText", true)[0];
				int keyDowns = 0;
				details.KeyDown += (sender, e) => keyDowns++;

				// The key as the text box receives it from the window: the form's preview comes first.
				Message m = Message.Create(details.Handle, 0x100 /* WM_KEYDOWN */, (IntPtr)Keys.Right, IntPtr.Zero);
				typeof(Control).GetMethod("ProcessKeyMessage", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(details, new object[] { m });

				Assert.Equal(1, keyDowns);
			}
		}
	}
}
