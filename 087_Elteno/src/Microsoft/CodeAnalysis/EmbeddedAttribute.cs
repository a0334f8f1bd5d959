namespace Microsoft.CodeAnalysis
{
	using System;

	/// <summary>
	/// Tells the compiler not to include this type in the assembly it's used in.
	/// </summary>
	#pragma warning disable SA1649 // File must match first type name
	internal sealed class EmbeddedAttribute : Attribute
	#pragma warning restore SA1649 // File must match first type name
	{
	}
}
