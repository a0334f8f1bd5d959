using System;

namespace Elteno.Dxp.Internal.JetBrainsAnnotations
{
	/// <summary>
	/// Marks a symbol that is used without any code referring to it (e.g. through reflection or
	/// serialization), so that code analysis reports it as used.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	internal sealed class UsedImplicitlyAttribute : Attribute
	{
	}
}
