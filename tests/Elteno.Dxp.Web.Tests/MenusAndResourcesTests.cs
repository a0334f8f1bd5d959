using System;
using System.Diagnostics;
using System.IO;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;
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

		[Fact]
		public void AboutItemShowsTheVersionAndTheBuildYearOfTheFileVersion()
		{
			string script = null;
			// The Help menu's About item as FormsMenuItems registers it, with the client's branding (none here).
			new OpenAboutDropDownMenuItem(new CobrandingService(Path.Combine(Path.GetTempPath(), "none", "cobranding.config")), s => script = s).ToMenuItemHandler().Execute();

			// The build number counts months since January 2008 times 100 (AssemblyInformation's scheme).
			var fileVersion = new Version(FileVersionInfo.GetVersionInfo(typeof(OpenAboutDropDownMenuItem).Assembly.Location).FileVersion);
			Assert.Equal(new Version(14, 6), new Version(fileVersion.Major, fileVersion.Minor));
			Assert.StartsWith("Elteno.AboutPopup.show(", script);
			Assert.Contains("14.6.1", script);
			Assert.Contains("Copyright © " + (2008 + fileVersion.Build / 1200), script);
		}
	}
}
