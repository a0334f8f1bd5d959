using System;
using System.ComponentModel;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Utilities = Elteno.Dxp.Internal.Utilities;
using LicenseManager = Elteno.Dxp.Framework.License.LicenseManager;

namespace Elteno.Dxp.Application.Extension;

/// <summary>
/// Provides an abstract base class that should be derived by all factories capable of creating <see cref="ValueRenderer"/>s.
/// </summary>
[ApiVersion("2.2.0")]
public abstract class ValueRendererFactory
{
	private readonly TypeIdentifier typeId;

	/// <summary>
	/// When true, the obsolete settings-based CreateRenderer reads the settings through a snapshot
	/// instead of passing the node straight through.
	/// </summary>
	internal bool useLegacyApiBehavior = false;

	/// <summary>
	/// Create a ValueRendererSettings for this ValueRendererFactory.
	/// </summary>
	/// <returns>A new ValueRendererSettings.</returns>
	internal abstract ValueRendererSettings CreateRendererSettings();

	/// <summary>
	/// Create a value renderer for an instance of ValueRendererSettings handled by this type
	/// </summary>
	/// <param name="settings"></param>
	/// <returns>A value renderer based on the provided settings.</returns>
	/// <exception cref="ArgumentNullException"><paramref name="settings"/> is null.</exception>
	/// <exception cref="ArgumentException"><paramref name="settings"/> is not compatible with this <see cref="ValueRendererFactory"/>.</exception>
	[Obsolete("Use CreateRenderer without settings instead.")]
	internal abstract ValueRenderer CreateRenderer(ValueRendererSettings settings);

	[DoNotUseOutsideAssembly]
	internal abstract object GetModelKey(ValueRendererSettings model);

	/// <summary>
	/// Determines the match of this value renderer for a particular set of data values
	/// </summary>
	/// <param name="dataValueProperties"></param>
	/// <returns>A match value between 0 and 1. 0.5 is considered to be the default match.</returns>
	[ApiVersion("2.2.0")]
	protected abstract float GetRendererMatchCore(DataValueProperties dataValueProperties);

	internal abstract ValueRenderer CreateRenderer();

	/// <summary>
	/// Constructors are internal, so add-ins can only derive through the generic
	/// ValueRendererFactory class; a null typeId is rejected because TypeId is the identity used
	/// for registry lookups and duplicate checks.
	/// </summary>
	internal ValueRendererFactory(TypeIdentifier typeId)
	{
		Utilities.Robustness.ValidateArgumentNotNull("typeId", typeId);
		this.typeId = typeId;
	}

	/// <summary>
	/// Gets a <see cref="ThreadingModel"/> suitable for this type of <see cref="ValueRenderer"/>.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal ThreadingModel ThreadingModel => GetThreadingModelCore();

	/// <summary>
	/// Gets the <see cref="CachingBehavior"/> to use for this <see cref="ValueRenderer"/>. In later versions (11.3 and later) this property influences how worker threads are managed and optimal performance is recommended before changing CachingBehavior from the default "Undefined" value.
	/// </summary>
	/// <seealso cref="CachingBehavior.Undefined"/>
	[DoNotUseOutsideAssembly]
	internal CachingBehavior CachingBehavior => GetCachingBehaviorCore();

	/// <summary>
	/// Validation runs before the flag is set, so a failed check leaves the factory in its previous
	/// mode.
	/// </summary>
	internal void EnableLegacyApiBehavior()
	{
		Validate2_2API();
		useLegacyApiBehavior = true;
	}

	/// <summary>
	/// Guards the legacy switch: a factory that uses the parameterless CreateRendererCore must
	/// never be put into legacy mode, so the request fails validation instead of quietly picking
	/// the wrong creation path.
	/// </summary>
	private void Validate2_2API()
	{
		Utilities.Robustness.Validate(!SupportsCreateRendererCore, Localization.FormatInvariant("This method should not be called if SupportsCreateRendererCore returns true."));
	}

	/// <summary>
	/// Gets the type identifier. Should be unique for each value renderer.
	/// </summary>
	[ApiVersion("2.2.0")]
	public TypeIdentifier TypeId
	{
		[ApiVersion("2.2.0")]
		get { return typeId; }
	}

	internal float GetRendererMatch(DataValueProperties dataValueProperties)
	{
		return GetRendererMatchCore(dataValueProperties);
	}

	[Protected]
	internal virtual bool IsLicensed(LicenseManager licenceManager)
	{
		// The base class places no licence restriction on value renderers.
		return true;
	}

	/// <summary>
	/// Determines if the <see cref="CreateRendererCore()">CreateRendererCore()</see> should be called (if true) instead of <see cref="CreateRendererCore(TSettings)">CreateRendererCore(TSettings settings)</see> (if false).
	/// </summary>
	protected virtual bool SupportsCreateRendererCore
	{
		[ApiVersion("3.0.0")]
		get { return false; }
	}

	/// <summary>
	/// Lets code inside the assembly read the protected SupportsCreateRendererCore switch.
	/// </summary>
	internal bool SupportsCreate()
	{
		return SupportsCreateRendererCore;
	}

	/// <summary>
	/// Gets the <see cref="ThreadingModel"/> to use for this type of <see cref="ValueRenderer"/>.
	/// </summary>
	[ApiVersion("3.0.0")]
	protected virtual ThreadingModel GetThreadingModelCore()
	{
		// The default is a dedicated threading model with an argument of 1, used by every factory
		// that does not override this.
		return ThreadingModel.CreateDedicatedThreadingModel(1);
	}

	/// <summary>
	/// Gets the <see cref="CachingBehavior"/> to use for this <see cref="ValueRenderer"/>. In later versions (11.3 and later) this influences how worker threads are managed and optimal performance is recommended before changing CachingBehavior from the default "Undefined" value.
	/// </summary>
	/// <seealso cref="CachingBehavior.Undefined"/>
	[ApiVersion("3.0.0")]
	protected virtual CachingBehavior GetCachingBehaviorCore()
	{
		// There is no default caching behaviour: reading CachingBehavior on a factory that does
		// not override this always throws, so factories using the newer creation path must supply
		// one.
		throw ExceptionHelper.NotImplemented("GetCachingBehaviorCore has not been overridden. When overriding SupportsCreateRendererCore, GetCachingBehaviorCore must be overridden.");
	}
}
