using System;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Extension;

/// <summary>
/// The visual control state is a base class for additional state that is related to a particular visual.
/// The control state will be associated with a visual and trigger on that visuals render pipeline
/// for that visual. The last thing done in the pipeline of the visual will be to dispose the control
/// state.
/// </summary>
[ApiVersion("2.1.0")]
[Obsolete("Use Elteno.Dxp.Application.Extension.CustomVisualView instead.")]
public sealed class VisualControlState<TVisual, TValue> : CustomControlState<TVisual> where TVisual : VisualContent where TValue : class
{
	private TValue value;

	/// <summary>
	/// Creates a new controls for the provided visual.
	/// </summary>
	[ApiVersion("2.1.0")]
	public VisualControlState(TVisual visual)
		: base(visual)
	{
		// Every render of the visual clears the stored value, disposing it if it is IDisposable,
		// so values never outlive one render.
		EventManager.AddEventHandler(() => SetValue(null), visual.GetRenderTrigger());
	}

	/// <summary>
	/// Sets the value of this control state. The provided value will be kept stored and will be disposed
	/// when the system decides that the visual is no longer required.
	/// </summary>
	[ApiVersion("2.1.0")]
	public void SetValue(TValue value)
	{
		// The old value is disposed before being replaced. Setting the same instance again
		// disposes it and then stores the disposed object.
		IDisposable disposableValue = this.value as IDisposable;
		if (disposableValue != null)
		{
			disposableValue.Dispose();
		}
		this.value = value;
	}

	/// <summary>
	/// Gets the currently set value of the control state.
	/// </summary>
	[ApiVersion("2.1.0")]
	public bool TryGetValue(out TValue value)
	{
		// A null value is reported as absent, so null cannot be stored as a meaningful value.
		value = this.value;
		return value != null;
	}

	/// <inheritsdoc/>
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			// The value is released before the base class disposes the event manager that would
			// otherwise trigger clearing it.
			SetValue(null);
		}
		base.Dispose(disposing);
	}
}
