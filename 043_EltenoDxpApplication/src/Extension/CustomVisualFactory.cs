using System;
using System.Drawing;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Extension
{
	/// <summary>
	/// Implements the <see cref="VisualFactory{T}"/> interface by exposing the CreateType method as protected methods.
	/// Clients inherit from this class to add custom visualization types to Elteno.
	///
	/// Instances of the type must support the <see cref="ICloneable"/> interface and properly implement the <see cref="object.GetHashCode"/> and <see cref="object.Equals(object)"/> methods for comparison to work properly.
	/// Think carefully about what you mean by "equal".
	/// </summary>
	/// <typeparam name="T">The custom visualization type</typeparam>
	[ApiExtendable]
	[ApiVersion("2.0")]
	public class CustomVisualFactory<T> : VisualFactory<T> where T : CustomVisual
	{
		[ApiVersion("2.0")]
		[Obsolete("This API will not work on Linux. Please use ctor with ExtensionIcon instead.")]
		public CustomVisualFactory(CustomTypeIdentifier typeId, VisualCategory visualCategory, Image image)
			: this((typeId, visualCategory, ExtensionIcon.FromSystemDrawingImage(image), null)) { }

		[ApiVersion("2.0")]
		[Obsolete("This API will not work on Linux. Please use ctor with ExtensionIcon instead.")]
		public CustomVisualFactory(CustomTypeIdentifier typeId, VisualCategory visualCategory, Image image, LicensedFunction requiredLicense)
			: this((typeId, visualCategory, ExtensionIcon.FromSystemDrawingImage(image), requiredLicense)) { }

		/// <summary>
		/// Creates a new instance supporting the custom visualization extension.
		/// </summary>
		/// <param name="typeId">Identifies the implementation that should be instantiated.</param>
		/// <param name="visualCategory">The standard Elteno category for the visualization.</param>
		/// <param name="icon">The icon used to identify the visualization in menus. Maximum size is 16x16.</param>
		/// <param name="requiredLicense">Optional license required for the visualization to be used.</param>
		[ApiVersion("12.5.0")]
		public CustomVisualFactory(CustomTypeIdentifier typeId, VisualCategory visualCategory, ExtensionIcon icon, LicensedFunction requiredLicense = null)
			: this((typeId, visualCategory, icon, requiredLicense)) { }

		/// <summary>
		/// The tuple form gives all public constructors a single path to the base. The display name
		/// is read lazily from the type identifier on each call.
		/// </summary>
		internal CustomVisualFactory((CustomTypeIdentifier typeId, VisualCategory visualCategory, ExtensionIcon icon, LicensedFunction requiredLicense) internalArgs)
			: base(internalArgs.typeId, internalArgs.visualCategory, () => internalArgs.typeId.DisplayName, internalArgs.icon, internalArgs.requiredLicense, null)
		{
		}

		/// <summary>
		/// Determines whether the custom visualization is available.
		/// </summary>
		/// <param name="licenceManager">Gives access to the user's license information.</param>
		/// <returns>true if licensed</returns>
		internal sealed override bool IsLicensed(LicenseManager licenceManager)
		{
			// Sealed so that the extension-access requirement cannot be bypassed. The
			// visualization's own license and extension access must both be enabled.
			bool isLicensed = base.IsLicensed(licenceManager) && licenceManager.IsEnabled(CustomLicense.Functions.AccessToExtensions);
			return isLicensed;
		}

		/// <summary>
		/// Gets the name of the custom visualization to be used in menus and tool tips.
		/// </summary>
		/// <returns>An unlocalized text.</returns>
		[ApiVersion("11.3.0")]
		protected override string GetDisplayNameCore()
		{
			// These overrides only forward to the base so that the hooks appear as protected
			// members of this class for extensions to override.
			return base.GetDisplayNameCore();
		}

		/// <summary>
		/// Gets the custom visualization title to be used in tool tips.
		/// </summary>
		/// <returns>An unlocalized text.</returns>
		[ApiVersion("11.3.0")]
		protected override string GetTooltipTitleCore()
		{
			return base.GetTooltipTitleCore();
		}

		/// <summary>
		/// Gets the custom visualization description to be used in tool tips.
		/// </summary>
		/// <returns>An unlocalized text.</returns>
		[ApiVersion("11.3.0")]
		protected override string GetTooltipDescriptionCore()
		{
			return base.GetTooltipDescriptionCore();
		}
	}
}
