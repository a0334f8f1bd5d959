using System.Collections.Generic;
using Elteno.Dxp.Forms.Framework;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// A wizard page's button states, set before the wizard listens to the page.
	/// </summary>
	public class WizardPageButtonStateTests
	{
		/// <summary>
		/// A page enables Next before the wizard subscribes (as in its constructor): the state is
		/// kept, and showing the page enables the wizard's Next button.
		/// </summary>
		[Fact]
		public void NextEnabledBeforeSubscribing_IsReplayedByShowPage()
		{
			using (var page = new WizardPageBase())
			{
				page.NextButtonEnabled = true;
				Assert.True(page.NextButtonEnabled);

				var states = new Dictionary<WizardButton, bool>();
				page.ButtonEnable += (sender, e) => states[e.Button] = e.Enabled;
				page.ShowPage();
				Assert.True(states[WizardButton.Next]);
			}
		}
	}
}
