using System;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Menus;
using Xunit;

namespace Elteno.Dxp.Web.Tests
{
	/// <summary>
	/// The texts of the web controls, read from the embedded resources and handed to the web
	/// client, and the handlers of menu items that the client carries out itself.
	/// </summary>
	public class MenusAndResourcesTests
	{
		[Fact]
		public void WebTextsAreReadFromTheResourcesAndSentToTheClient()
		{
			var text = WebControlResources.ActionsFlyout_AttachToTriggerToolTip;
			Assert.False(string.IsNullOrEmpty(text));

			var bundle = new JsonBundle();
			LocalizationBundle.Populate(bundle);
			Assert.Equal(text, bundle.GetString("ActionsFlyout_AttachToTriggerToolTip"));
			Assert.Equal(WebControlResources.MainFormArrangeEvenly, bundle.GetString("MainFormArrangeEvenly"));
		}

		[Fact]
		public void ClientHandledItemsHideWhileDisabledOnlyWhenAskedAndNeverRunOnTheServer()
		{
			var enabled = false;
			var hiding = MenuItemHandler.CreateClientHandled(() => enabled, null, hideIfDisabled: true);
			var showing = MenuItemHandler.CreateClientHandled(() => enabled);
			var ownVisibility = MenuItemHandler.CreateClientHandled(() => enabled, null, hideIfDisabled: true, () => true);

			Assert.False(hiding.IsVisible());
			Assert.True(showing.IsVisible());
			Assert.True(ownVisibility.IsVisible());

			enabled = true;
			Assert.True(hiding.IsVisible());
			Assert.True(hiding.IsEnabled());

			Assert.True(hiding.IsClientHandled);
			Assert.True(hiding.RequiresAuthor);
			Assert.Throws<InvalidOperationException>(() => hiding.Execute());
		}
	}
}
