using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Data.OnDemand;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The dialog that picks one value for an on-demand input (Select value...).
	/// </summary>
	public class OnDemandSelectValueDialogTests
	{
		/// <summary>
		/// Typing a search clears the selected value, and OK is then off until a value is picked again.
		/// </summary>
		[Fact]
		public void Search_ClearsSelection_DisablesOk()
		{
			const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic;
			using (var dialog = new OnDemandSelectValueDialog(DataType.String.CreateLocalizedFormatter(), new[] { "East", "West" }, "West"))
			{
				var ok = (Button)typeof(OnDemandSelectValueDialog).GetField("okButton", Any).GetValue(dialog);
				var search = (TextBox)typeof(OnDemandSelectValueDialog).GetField("searchTextBox", Any).GetValue(dialog);
				dialog.Show();
				System.Windows.Forms.Application.DoEvents();
				Assert.Equal("West", dialog.Value);
				Assert.True(ok.Enabled);

				search.Focus();
				System.Windows.Forms.Application.DoEvents();
				search.Text = "Ea";
				DateTime until = DateTime.UtcNow.AddSeconds(5);
				while (dialog.Value != null && DateTime.UtcNow < until)
				{
					System.Windows.Forms.Application.DoEvents();
					Thread.Sleep(20);
				}

				Assert.Null(dialog.Value);
				Assert.False(ok.Enabled);
				dialog.Close();
			}
		}
	}
}
