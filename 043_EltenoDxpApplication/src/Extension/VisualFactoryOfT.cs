/*
 * Narrows the base visual factory to one visual class T. The sealed overrides Create,
 * AutoConfigure and Initialize cast the incoming VisualContent to T and forward it to overridable
 * Core hooks. Create builds the instance through CreateCore, which by default calls T's
 * parameterless constructor by reflection. By default, InitializeCore sets the visual's title from
 * DefaultTitle.
 */
using System;
using System.Reflection;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Utilities = Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension;

/// <summary>
/// Contains reflected information about a visual class.
/// </summary>
[ApiVersion("2.0")]
public abstract class VisualFactory<T> : VisualFactory where T : VisualContent
{
	internal VisualFactory(TypeIdentifier typeId, VisualCategory visualCategory, Func<string> displayNameCallback, ExtensionIcon icon, ILicensedFeature requiredLicense, Func<string> defaultTitleGenerator = null)
		: base(typeId, typeof(T), visualCategory, displayNameCallback, icon, requiredLicense, defaultTitleGenerator)
	{
	}

	internal sealed override void AutoConfigure(VisualContent visual)
	{
		AutoConfigureCore(ConvertType(visual));
	}

	internal sealed override VisualContent Create(IServiceProvider context)
	{
		Utilities.Robustness.ValidateArgumentNotNull("context", context);

		T result = CreateCore(context);
		// This runs after CreateCore, so an override need not set TypeId, and any value it sets is
		// overwritten.
		result.TypeId = TypeId;
		return result;
	}

	internal virtual T CreateCore(IServiceProvider context)
	{
		// NonPublic lets a private or internal parameterless constructor of T be found as well.
		var bindingFlags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
		var constructor = typeof(T).GetConstructor(bindingFlags, null, Type.EmptyTypes, null);

		if (constructor != null)
		{
			return (T)constructor.Invoke(null);
		}
		// Reached when T has only constructors with parameters and CreateCore is not overridden.
		throw new InvalidOperationException(Localization.Format("No empty constructor found for \"{0}\".", typeof(T).FullName));
	}

	internal sealed override void Initialize(VisualContent visual)
	{
		var v = ConvertType(visual);
		InitializeCore(v);
	}

	[ApiVersion("2.0")]
	protected virtual void AutoConfigureCore(T visual)
	{
		Utilities.Robustness.ValidateArgumentNotNull("visual", visual);
	}

	[ApiVersion("2.0")]
	protected virtual void InitializeCore(T visual)
	{
		Utilities.Robustness.ValidateArgumentNotNull("visual", visual);
		visual.Visual.Title = DefaultTitle;
	}

	private static T ConvertType(VisualContent visual)
	{
		// A null visual and a visual of another type both yield null here, so both end in the
		// ArgumentException below.
		T typedVisual = visual as T;
		if (typedVisual == null)
		{
			throw new ArgumentException(Localization.Format("Visual must be of type \"{0}\".", typeof(T).FullName));
		}
		return typedVisual;
	}
}
