using System;
using System.Reflection;
using System.Threading;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Data;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The preview dialog of the data connection dialogs and the expression dialog.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class PreviewDialogTests
	{
		/// <summary>
		/// A preview whose load ends before the dialog is shown still ends the busy state once shown.
		/// </summary>
		[Fact]
		public void LoadEndsBeforeShown_BusyEndsOnceShown()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource("Region\tSales\r\nEast\t10\r\n")));
				var loaded = new ManualResetEventSlim();
				var calculator = PreviewCalculator.Create(application.Document.Data.Properties, (toDispose, maxRows, properties, token) =>
				{
					loaded.Set();
					return null;
				});
				using (var dialog = new PreviewDialog(calculator, application))
				{
					var busy = (BusyIndicator)typeof(PreviewDialog).GetField("BusyIndicator", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
					Assert.True(loaded.Wait(5000));
					Thread.Sleep(200);
					dialog.Show();
					DateTime until = DateTime.UtcNow.AddSeconds(5);
					while (busy.Busy && DateTime.UtcNow < until)
					{
						System.Windows.Forms.Application.DoEvents();
						Thread.Sleep(20);
					}

					Assert.False(busy.Busy);
					dialog.Close();
				}
			});
		}
	}
}
