using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Data.OnDemand;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The help button of the on-demand limitation dialog.
	/// </summary>
	public class OnDemandLimitationHelpTests
	{
		/// <summary>
		/// Pressing Help runs the dialog's help handler. (Mono's Help.ShowHelp with a navigator does
		/// nothing, so the handlers the click runs are read from the button.)
		/// </summary>
		[Fact]
		public void HelpButton_Click_ShowsHelp()
		{
			const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic;
			using (var dialog = (OnDemandLimitationDialog)Activator.CreateInstance(typeof(OnDemandLimitationDialog), true))
			{
				var help = (Button)typeof(OnDemandLimitationDialog).GetField("helpButton", Any).GetValue(dialog);
				var events = (EventHandlerList)typeof(Component).GetProperty("Events", Any).GetValue(help);
				var key = typeof(Control).GetFields(BindingFlags.Static | BindingFlags.NonPublic).First(f => f.Name == "ClickEvent" || f.Name == "EventClick").GetValue(null);

				var click = events[key];
				Assert.NotNull(click);
				Assert.Contains(click.GetInvocationList(), d => d.Target == dialog && d.Method.Name == "HelpButton_Click");
			}
		}
	}
}
