using System;

namespace Elteno.Dxp.Framework.Persistence
{
	/// <summary>
	/// Marks the constructor that deserialization calls (the one taking a
	/// <see cref="System.Runtime.Serialization.SerializationInfo"/> and a
	/// <see cref="System.Runtime.Serialization.StreamingContext"/>), so that it is kept even though
	/// no code calls it directly.
	/// </summary>
	[AttributeUsage(AttributeTargets.Constructor, AllowMultiple = false, Inherited = false)]
	internal sealed class SerializationConstructorAttribute : Attribute
	{
	}
}
