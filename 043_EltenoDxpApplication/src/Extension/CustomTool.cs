using System;
using System.Drawing;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension
{
	/// <summary>
	/// This class is used by clients to add custom tools to Elteno.
	/// Tools can be found in the Elteno UI in the Tools-menu.
	/// </summary>
	/// <remarks>
	/// Note that Elteno may run the clients custom code on the UI thread,
	/// which means that long running processes in the custom methods may block
	/// Elteno, especially during initialization.
	/// </remarks>
	[ApiVersion("2.0")]
	[ApiExtendable]
	public abstract class CustomTool<TContext> : Tool<TContext> where TContext : class
	{
		/// <summary>
		/// Null when a constructor without an icon was used, which is why the menu image getter
		/// uses a null-conditional access.
		/// </summary>
		private readonly string menuText;
		/// <summary>
		/// Taken once per instance at construction, so tools are ordered in menus by the order in
		/// which they were created.
		/// </summary>
		private readonly ushort priority = Tool.GetNextPriority();
		private readonly ExtensionIcon menuIcon;

		/// <summary>
		/// Creates a custom tool for Elteno.
		/// </summary>
		/// <param name="menuText">The text used to identify the tool in menus</param>
		/// <param name="requiredLicense">The license required for this tool to be used in Elteno</param>
		/// <param name="menuCategory">The category of the tool</param>
		/// <param name="image">The image used to identify the tool in menus.In case a high resolution image is used it is most suitable to create it by loading it from the file system using the GetAbsoluteExtensionFilePath function.</param>
		[ApiVersion("3.2.0")]
		[Obsolete("This API will not work on Linux. Please use ctor with ExtensionIcon instead.")]
		protected CustomTool(string menuText, LicensedFunction requiredLicense, MenuCategory menuCategory, Image image)
			: this(menuText,  requiredLicense, menuCategory, ExtensionIcon.FromSystemDrawingImage(image)) { }

		/// <summary>
		/// Creates a custom tool for Elteno.
		/// </summary>
		/// <param name="menuText">The text used to identify the tool in menus</param>
		/// <param name="requiredLicense">The license required for this tool to be used in Elteno</param>
		/// <param name="menuCategory">The category of the tool</param>
		/// <param name="icon">The icon used to identify the tool in menus. Maximum size is 16x16.</param>
		[ApiVersion("12.5.0")]
		protected CustomTool(string menuText, LicensedFunction requiredLicense, MenuCategory menuCategory, ExtensionIcon icon)
			: base(requiredLicense, menuCategory)
		{
			// Ties the icon's disposal to application shutdown rather than to this tool. The icon
			// must not be null here, because the extension method is called on it directly.
			menuIcon = icon.DisposeOnShutdown();
			this.menuText = menuText;
		}

		/// <summary>
		/// Creates a custom tool for Elteno.
		/// </summary>
		/// <param name="menuText">The text used to identify the tool in menus</param>
		/// <param name="requiredLicense">The license required for this tool to be used in Elteno</param>
		/// <param name="menuCategory">The category of the tool</param>
		[ApiVersion("3.2.0")]
		protected CustomTool(string menuText, LicensedFunction requiredLicense, MenuCategory menuCategory)
			: base(requiredLicense, menuCategory)
		{
			this.menuText = menuText;
		}

		/// <summary>
		/// Creates a custom tool for Elteno.
		/// </summary>
		/// <param name="menuText">The text used to identify the tool in menus</param>
		/// <param name="requiredLicense">The license required for this tool to be used in Elteno</param>
		/// <param name="toolCategory">The category of the tool</param>
		[ApiVersion("2.0.3")]
		[Obsolete("Use MenuCategory instead of ToolCategory.")]
		protected CustomTool(string menuText, LicensedFunction requiredLicense, ToolCategory toolCategory)
			: base(requiredLicense, MenuCategory.CreateBackwardCompatibility2_0_3MenuCategory(toolCategory))
		{
			this.menuText = menuText;
		}

		/// <summary>
		/// Creates a custom tool for Elteno.
		/// </summary>
		/// <param name="menuText">The text used to identify the tool in menus</param>
		/// <param name="requiredLicense">The license required for this tool to be used in Elteno</param>
		[ApiVersion("2.0")]
		protected CustomTool(string menuText, LicensedFunction requiredLicense)
			: base(requiredLicense)
		{
			this.menuText = menuText;
		}

		/// <summary>
		/// Creates a custom tool for Elteno.
		/// </summary>
		/// <param name="menuText">The text used to identify the tool in menus</param>
		[ApiVersion("2.0")]
		protected CustomTool(string menuText)
			: base(null)
		{
			this.menuText = menuText;
		}

		/// <summary>
		/// Determines whether the custom tool's menu command is available.
		/// </summary>
		/// <param name="licenceManager">Gives access to the user's license information.</param>
		/// <returns>true if licensed</returns>
		internal sealed override bool IsLicensed(LicenseManager licenceManager)
		{
			// Sealed so that subclasses cannot drop the extension-access requirement. The tool's
			// own license and the extension license must both be enabled.
			bool isLicensed = base.IsLicensed(licenceManager) && licenceManager.IsEnabled(CustomLicense.Functions.AccessToExtensions);
			return isLicensed;
		}

		internal override string MenuText
		{
			// Goes through the virtual hook so that subclasses overriding GetMenuTextCore take
			// precedence over the stored text.
			get { return GetMenuTextCore(); }
		}

		internal override SfImage MenuImage
		{
			// Returns null when no icon was given.
			get { return menuIcon?.Image; }
		}

		internal override ushort MenuPriority
		{
			get { return priority; }
		}

		/// <summary>
		/// Gets the menu text.
		/// </summary>
		/// <returns>An unlocalized text.</returns>
		[ApiVersion("4.0.0")]
		protected virtual string GetMenuTextCore()
		{
			return this.menuText;
		}
	}
}
