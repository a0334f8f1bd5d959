using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Persistence
{
	/// <summary>
	/// Marks the constructor that rebuilds an object from its serialized state, so a reader can
	/// tell it apart from the constructors used by code.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[AttributeUsage(AttributeTargets.Constructor, AllowMultiple = false, Inherited = false)]
	internal sealed class PersistenceConstructorAttribute : Attribute
	{
	}
}
