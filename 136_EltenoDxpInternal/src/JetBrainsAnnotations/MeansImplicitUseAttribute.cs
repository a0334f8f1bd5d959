using System;

namespace Elteno.Dxp.Internal.JetBrainsAnnotations
{
	/// <summary>
	/// Marks an attribute whose targets count as used even when no code refers to them, so that
	/// code analysis reports no unused symbol for them.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	internal sealed class MeansImplicitUseAttribute : Attribute
	{
	}
}
