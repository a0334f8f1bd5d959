/*
 * Keeps a per-thread stack of running scripts. Create pushes a context whose parent is the current
 * one, AddDisposable registers resources with the innermost context, and Dispose frees them and
 * restores the parent. Contexts must be disposed on their own thread in reverse order of creation.
 */
namespace Elteno.Dxp.Framework.Scripting;

using System;
using Elteno.Dxp.Internal.Utilities.Collections;

internal sealed class ScriptExecutionContext : IDisposable
{
	/// <summary>
	/// The name of the executing script
	/// </summary>
	public string ScriptName { get; }

	private readonly ScriptExecutionContext? parentContext;
	private readonly DisposableCollection toDispose = new DisposableCollection();

	[ThreadStatic]
	private static ScriptExecutionContext? current;

	private ScriptExecutionContext(string scriptName, ScriptExecutionContext? parentContext)
	{
		this.ScriptName = scriptName;
		this.parentContext = parentContext;
	}

	public static ScriptExecutionContext? CurrentContext => current;

	/// <summary>
	/// Does nothing when no script context is active on this thread.
	/// </summary>
	public static void AddDisposable(IDisposable item) => CurrentContext?.toDispose.Add(item);

	public static ScriptExecutionContext Create(string scriptName)
	{
		return current = new ScriptExecutionContext(scriptName, current);
	}

	public void Dispose()
	{
		this.toDispose.Dispose();
		current = this.parentContext;
	}
}
