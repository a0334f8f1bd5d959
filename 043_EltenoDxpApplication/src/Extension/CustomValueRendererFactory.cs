using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Extension
{
	/// <summary>
	/// Base class for custom implementations of the <see cref="ValueRendererFactory{TRenderer,TSettings}"/> contract.
	/// </summary>
	/// <typeparam name="TRenderer">The type of renderer the factory will create.</typeparam>
	/// <typeparam name="TSettings">The ValueRendererSetting class used together with the renderer.</typeparam>
	[ApiExtendable]
	[ApiVersion("2.2.0")]
	public abstract class CustomValueRendererFactory<TRenderer, TSettings> : ValueRendererFactory<TRenderer,TSettings>
		where TRenderer : CustomValueRenderer
		where TSettings : CustomValueRendererSettings
	{
		/// <summary>
		/// Never null after construction, because a missing license falls back to AlwaysEnabled.
		/// </summary>
		private LicensedFunction requiredLicense;
		private LicensedFunction extensionLicense;

		/// <summary>
		/// Creates a value renderer factory of the specified type with the given settings type.
		/// See <see cref="ValueRendererFactory{TRenderer,TSettings}"/> for comments on
		/// the generic type arguments.
		/// </summary>
		/// <param name="typeId">Identifies the implementation to create. The same TypeIdentifier must be used in the interface description.</param>
		/// <param name="requiredLicense">Optional license required for the clients factory to be used</param>
		[ApiVersion("2.2.0")]
		protected CustomValueRendererFactory(CustomTypeIdentifier typeId, LicensedFunction requiredLicense)
			: base(typeId)
		{
			// A null license means the renderer needs no extra license, so only extension access
			// is checked.
			this.requiredLicense = requiredLicense ?? License.Functions.AlwaysEnabled;
			// Self-assignment: the field is still null at this point, so it always ends up as
			// AlwaysEnabled.
			this.extensionLicense = extensionLicense ?? License.Functions.AlwaysEnabled;
		}

		/// <summary>
		/// Creates a value renderer factory of the specified type with the given settings type.
		/// See <see cref="ValueRendererFactory{TRenderer,TSettings}"/> for comments on
		/// the generic type arguments.
		/// </summary>
		/// <param name="typeId">Identifies the implementation to create. The same TypeIdentifier must be used in the interface description.</param>
		[ApiVersion("2.2.0")]
		protected CustomValueRendererFactory(CustomTypeIdentifier typeId)
			: this(typeId, null) { }

		/// <summary>
		/// Determines whether the factory is licensed.
		/// </summary>
		/// <param name="licenceManager">Provides access to the license status.</param>
		/// <returns>true if licensed</returns>
		[Protected]
		internal override bool IsLicensed(LicenseManager licenceManager)
		{
			// Both the renderer's own license and extension access are required. Unlike the other
			// factories, the base license check is not called here.
			return licenceManager.IsEnabled(requiredLicense) && licenceManager.IsEnabled(CustomLicense.Functions.AccessToExtensions);
		}
	}
}
