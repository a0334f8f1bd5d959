using System;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Utilities = Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension;

/// <summary>
/// Contains reflected information about a visual class.
/// </summary>
[ApiVersion("2.0")]
public abstract class VisualFactory
{
	private TypeIdentifier typeId;

	private Type visualType;

	private VisualCategory visualCategory;

	private ILicensedFeature requiredLicense;

	private Func<string> displayNameCallback;

	private Func<string> defaultTitleGenerator;

	private ExtensionIcon icon;

	internal abstract void AutoConfigure(VisualContent visual);

	internal abstract VisualContent Create(IServiceProvider context);

	internal abstract void Initialize(VisualContent visual);

	[Protected]
	internal VisualFactory(TypeIdentifier typeId, Type visualType, VisualCategory visualCategory, Func<string> displayNameCallback, ExtensionIcon icon, ILicensedFeature requiredLicense, Func<string> defaultTitleGenerator = null)
	{
		Utilities.Robustness.ValidateArgumentNotNull("typeId", typeId);
		Utilities.Robustness.ValidateArgumentNotNull("visualType", visualType);
		Utilities.Robustness.ValidateArgumentNotNull("displayNameCallback", displayNameCallback);
		// Rejects types that do not derive from VisualContent here, so Create and the typed casts
		// cannot receive an unrelated type later.
		if (!typeof(VisualContent).IsAssignableFrom(visualType))
		{
			throw new ArgumentException(Localization.Format("The type \"{0}\" must be derived from a Visual", visualType.FullName), "visualType");
		}
		this.typeId = typeId;
		this.visualType = visualType;
		this.visualCategory = visualCategory;
		this.displayNameCallback = displayNameCallback;
		this.defaultTitleGenerator = defaultTitleGenerator;
		// The icon is registered for disposal at shutdown; icon is not null-checked here, while
		// Image tolerates a null icon.
		this.icon = icon.DisposeOnShutdown();
		// A missing licence falls back to an always-enabled feature, so IsLicensed never sees a
		// null.
		this.requiredLicense = requiredLicense ?? Framework.License.License.Functions.AlwaysEnabled;
	}

	/// <summary>
	/// Gets the default visual title.
	/// </summary>
	internal string DefaultTitle => defaultTitleGenerator == null ? DisplayName : defaultTitleGenerator();

	/// <summary>
	/// Gets the display name of the visual, for example "Pie Chart" or "Map Chart".
	/// The returned text will be localized.
	/// </summary>
	internal string DisplayName
	{
		get
		{
			// A non-empty override of GetDisplayNameCore takes priority over the constructor
			// callback.
			var displayName = GetDisplayNameCore();
			return string.IsNullOrEmpty(displayName) ? displayNameCallback() : displayName;
		}
	}

	/// <summary>
	/// Gets the tootltip title of the visual, for example "Pie Chart" or "Map Chart".
	/// The returned text will be localized.
	/// </summary>
	internal string TooltipTitle
	{
		get
		{
			var title = GetTooltipTitleCore();
			// An empty tooltip title falls back to the display name, while an empty description
			// becomes an empty string.
			return string.IsNullOrEmpty(title) ? DisplayName : title;
		}
	}

	/// <summary>
	/// Gets the tooltip description of the visual, for example "A pie graph...".
	/// The returned text will be localized.
	/// </summary>
	internal string TooltipDescription
	{
		get
		{
			var description = GetTooltipDescriptionCore();
			return string.IsNullOrEmpty(description) ? string.Empty : description;
		}
	}

	/// <summary>
	/// Gets the icon of the visual.
	/// </summary>
	internal SfImage Image => icon?.Image;

	/// <summary>
	/// Gets an internal ID to use in the preferences. For built-ins, this is "Builtin." + TypeId.Name,
	/// for custom visuals it is "Custom." + "AddinName." + TypeId.Name.
	/// </summary>
	internal PreferenceIds.InternalId InternalId => PreferenceIds.InternalId.FromInternalString(TypeId.Name);

	internal ILicensedFeature RequiredLicense
	{
		[DoNotUseOutsideAssemblyAttribute]
		get { return requiredLicense; }
	}

	/// <summary>
	/// Gets the type identifier. Should be unique for each visual.
	/// </summary>
	internal TypeIdentifier TypeId => typeId;

	/// <summary>
	/// Gets the category of the visual.
	/// </summary>
	internal VisualCategory VisualCategory => visualCategory;

	/// <summary>
	/// Gets the type of visual class.
	/// </summary>
	internal Type VisualType => visualType;

	/// <inheritsdoc />
	public override string ToString() => DisplayName;

	internal virtual bool IsLicensed(LicenseManager licenceManager)
	{
		return licenceManager.IsEnabled(RequiredLicense);
	}

	/// <summary>
	/// Gets the display name of the visual, for example "Pie Chart" or "Map Chart".
	/// The returned text will be localized.
	/// </summary>
	[ApiVersion("11.3.0")]
	protected virtual string GetDisplayNameCore()
	{
		return string.Empty;
	}

	/// <summary>
	/// Gets the tootltip title of the visual, for example "Pie Chart" or "Map Chart".
	/// The returned text will be localized.
	/// </summary>
	[ApiVersion("11.3.0")]
	protected virtual string GetTooltipTitleCore()
	{
		return string.Empty;
	}

	/// <summary>
	/// Gets the tooltip description of the visual, for example "A pie graph...".
	/// The returned text will be localized.
	/// </summary>
	[ApiVersion("11.3.0")]
	protected virtual string GetTooltipDescriptionCore()
	{
		return string.Empty;
	}
}
