using System;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Utilities = Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension;

/// <summary>
/// Provides an abstract base class that should be derived by all factories capable of creating value renderer instances of one type.
/// </summary>
/// <typeparam name="TRenderer">The type of value renderer instances supported by this factory.</typeparam>
/// <typeparam name="TSettings">The type of settings instances supported by this factory.</typeparam>
[ApiVersion("2.2.0")]
public abstract class ValueRendererFactory<TRenderer, TSettings> : ValueRendererFactory where TRenderer : ValueRenderer where TSettings : ValueRendererSettings
{
	/// <summary>
	/// Create a settings instance of the inherited type.
	/// </summary>
	/// <returns></returns>
	[ApiVersion("2.2.0")]
	protected abstract TSettings CreateRendererSettingsCore();

	internal ValueRendererFactory(TypeIdentifier typeId)
		: base(typeId)
	{
	}

	[Obsolete]
	internal override ValueRenderer CreateRenderer(ValueRendererSettings settings)
	{
		// In legacy mode the renderer is built inside a snapshot read of the settings, and the
		// snapshot is disposed when the method returns. If no snapshot can be created, the result
		// is null rather than an exception.
		if (useLegacyApiBehavior)
		{
			using Snapshot<ValueRendererSettings> snapshot = Snapshot<ValueRendererSettings>.Create(settings);
			if (snapshot == null)
			{
				return null;
			}
			ValueRenderer renderer = null;
			// The renderer is captured by the lambda, so it stays null if Read never invokes the
			// callback.
			snapshot.Read((vrs) => { renderer = CreateRendererCore((TSettings)vrs); });
			return renderer;
		}
		// The cast throws InvalidCastException when settings belong to another factory type; a
		// null settings object passes through to CreateRendererCore.
		return CreateRendererCore((TSettings)settings);
	}

#pragma warning disable CS0618 // Ignore the deprecation warning
	/// <summary>
	/// Create a value renderer instance from the given settings. Make a clone of the provided settings.
	/// </summary>
	/// <param name="settings">A read-only document node.</param>
	/// <returns>A new value renderer instance.</returns>
	/// <exception cref="ArgumentNullException"><paramref name="settings"/> is null.</exception>
	/// <exception cref="ArgumentException"><paramref name="settings"/> is not compatible with this <see cref="ValueRendererFactory{TRenderer, TSettings}"/>.</exception>
	[ApiVersion("2.2.0")]
	[Obsolete("Use CreateRendererCore without parameters instead.")]
	protected virtual TRenderer CreateRendererCore(TSettings settings)
	{
		throw ExceptionHelper.NotImplemented("When not overriding SupportsCreateRendererCore, CreateRendererCore(settings) must be overridden.");
	}

#pragma warning restore CS0618

	/// <summary>
	/// Stamps the factory's TypeId onto every new settings object, so the registry can later map
	/// saved settings back to this factory through FindFactory.
	/// </summary>
	internal override ValueRendererSettings CreateRendererSettings()
	{
		ValueRendererSettings settings = CreateRendererSettingsCore();
		// A null from the override fails here, before the TypeId assignment could dereference it.
		Utilities.Robustness.Validate(settings != null, "CreateRendererSettingCore returned null.");
		settings.TypeId = TypeId;
		return settings;
	}

	internal override ValueRenderer CreateRenderer()
	{
		return CreateRendererCore();
	}

	/// <summary>
	/// The key returned by the override is checked by WorkerFactory before use, so a key type that
	/// is not allowed fails here rather than when a worker thread is shared.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal override object GetModelKey(ValueRendererSettings model)
	{
		// The cast throws when the model is not of this factory's settings type.
		var key = GetModelKeyCore((TSettings)model);
		WorkerFactory.ValidateAllowedKey(key);
		return key;
	}

	/// <summary>
	/// Create a value renderer instance.
	/// </summary>
	/// <returns>A new value renderer instance.</returns>
	[ApiVersion("3.0.0")]
	protected virtual TRenderer CreateRendererCore()
	{
		throw ExceptionHelper.NotImplemented("CreateRendererCore() has not been overridden. When overriding SupportsCreateRendererCore, CreateRendererCore() must be overridden.");
	}

	/// <summary>
	/// Returns the worker thread sharing model for a certain ValueRenderer settings instance. Visuals sharing the same worker thread will appear as calling synchronously from the same thread.
	/// A return value of null indicates that a new worker thread should be created. The key must not derive from <see cref="AbstractWorkerThread"/>, so that worker threads cannot be shared between value renderers and visuals.
	/// </summary>
	/// <seealso cref="WorkerFactory"/>
	[ApiVersion("3.0.0")]
	protected virtual object GetModelKeyCore(TSettings settings)
	{
		throw ExceptionHelper.NotImplemented("GetModelKeyCore has not been overridden. When SupportsCreateRendererCore has been overridden and caching has been specified, GetModelKeyCore must be overridden.");
	}
}
