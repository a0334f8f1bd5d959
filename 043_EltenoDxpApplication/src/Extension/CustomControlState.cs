using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Extension;

/// <summary>
/// Non-generic base class for custom control states.
/// </summary>
[ApiVersion("2.1.0")]
[Obsolete("Use Elteno.Dxp.Application.Extension.CustomVisualView instead.")]
public abstract class CustomControlState
{
	[DoNotUseOutsideAssembly]
	internal CustomControlState()
	{
	}
}

/// <summary>
/// Base class for additional state that is related to a particular document node.
/// </summary>
[ApiVersion("2.1.0")]
[ApiExtendable]
[Obsolete("Use Elteno.Dxp.Application.Extension.CustomVisualView instead.")]
public class CustomControlState<TNode> : CustomControlState, IDisposable where TNode : DocumentNode
{
	/// <summary>
	/// The node is stored as given, with no null check.
	/// </summary>
	private readonly TNode node;

	private ExternalEventManager eventManager;

	/// <summary>
	/// Creates a new control state for the provided node.
	/// </summary>
	[ApiVersion("2.1.0")]
	protected CustomControlState(TNode node)
	{
		this.node = node;
		eventManager = new ExternalEventManager();
	}

	/// <summary>
	/// Gets the event manager used to listen to changes in the document.
	/// </summary>
	public ExternalEventManager EventManager
	{
		[ApiVersion("2.1.0")]
		get { return eventManager; }
	}

	/// <summary>
	/// Gets the node this control state belongs to.
	/// </summary>
	public TNode Node
	{
		[ApiVersion("2.1.0")]
		get { return node; }
	}

	/// <inheritdoc/>
	[ApiVersion("2.1.0")]
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Releases the event manager.
	/// </summary>
	[ApiVersion("2.1.0")]
	protected virtual void Dispose(bool disposing)
	{
		// eventManager is set to null after disposal, so repeated Dispose calls do nothing; the
		// EventManager property returns null afterwards.
		if (disposing && eventManager != null)
		{
			eventManager.Dispose();
			eventManager = null;
		}
	}
}
