using System;
using System.Drawing;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Extension
{
	/// <summary>
	/// Custom implementation of ShareTool that supports backward compatibility with extensions
	/// created by Elteno 4.0 and later. Extensions, following the Elteno 4.0 API, was
	/// allowed to access protected Elteno 4.0 API.
	/// </summary>
	/// <typeparam name="TContext">the 4.0 context of the extension</typeparam>
	[ApiVersion("4.0.0")]
	[ApiExtendable]
	public abstract class CustomShareTool<TContext> : ShareTool<TContext> where TContext : class
	{
		/// <summary>
		/// The default constructor of ShareTool that is invoked by the Elteno 4.0 extensions.
		/// </summary>
		/// <param name="menuText">The text used to identify the share tool in menus</param>
		/// <param name="image">The image used to identify the share tool in menus. Maximum size is 16x16.</param>
		/// <param name="requiredLicense">The license required for this share tool to be used</param>
		[Obsolete("This API will not work on Linux. Please use ctor with ExtensionIcon instead.")]
		[ApiVersion("4.0.0")]
		protected CustomShareTool(string menuText, Image image, LicensedFunction requiredLicense)
			: this(menuText, ExtensionIcon.FromSystemDrawingImage(image), requiredLicense) { }

		/// <summary>
		/// Creates a share tool with the given menu text, icon and license.
		/// </summary>
		/// <param name="menuText">The text used to identify the share tool in menus</param>
		/// <param name="icon">The icon used to identify the share tool in menus. Maximum size is 16x16.</param>
		/// <param name="requiredLicense">The license required for this share tool to be used</param>
		[ApiVersion("12.5.0")]
		protected CustomShareTool(string menuText, ExtensionIcon icon, LicensedFunction requiredLicense)
			: base(menuText, icon, requiredLicense) { }

		/// <summary>
		/// This constructor is invoked by the Elteno 4.0 extensions. They MUST override
		/// GetMenuTextCore.
		/// </summary>
		/// <param name="menuText">The text used to identify the share tool in menus</param>
		[ApiVersion("4.0.0")]
		protected CustomShareTool(string menuText)
			: this(menuText, (ExtensionIcon)null, null) { }

		/// <summary>
		/// This constructor is invoked by the Elteno 4.0 extensions. They MUST override
		/// GetMenuTextCore.
		/// </summary>
		/// <param name="menuText">The text used to identify the share tool in menus</param>
		/// <param name="image">The image used to identify the share tool in menus</param>
		[Obsolete("This API will not work on Linux. Please use ctor with ExtensionIcon instead.")]
		[ApiVersion("4.0.0")]
		protected CustomShareTool(string menuText, Image image)
			: this(menuText, image, null) { }

		/// <summary>
		/// This method MUST be overridden by extensions.
		/// </summary>
		/// <returns>The menu text in the Elteno UI</returns>
		[ApiVersion("4.0.0")]
		protected abstract string GetMenuTextCore();

		/// <summary>
		/// Gets the menu text provided by the extension.
		/// </summary>
		internal override string MenuText { get { return GetMenuTextCore(); } }

		/// <summary>
		/// Determines whether the share tool is licensed, which also requires access to extensions.
		/// </summary>
		/// <param name="licenceManager">the license manager</param>
		/// <returns>true if licensed</returns>
		internal override bool IsLicensed(LicenseManager licenceManager)
		{
			// Both checks must pass, so a tool whose own required license is enabled still stays
			// hidden unless the extension-access license is also enabled. The base check runs
			// first and short-circuits the second.
			var isLicensed = base.IsLicensed(licenceManager) && licenceManager.IsEnabled(CustomLicense.Functions.AccessToExtensions);
			return isLicensed;
		}
	}
}
