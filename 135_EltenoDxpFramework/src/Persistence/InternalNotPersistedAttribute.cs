using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Persistence
{
	/// <summary>
	/// Marks types of the product itself to be excluded from serialization for persistence, like
	/// <see cref="NotPersistedAttribute"/> does for public types.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum, AllowMultiple = false, Inherited = true)]
	internal sealed class InternalNotPersistedAttribute : Attribute
	{
	}
}
