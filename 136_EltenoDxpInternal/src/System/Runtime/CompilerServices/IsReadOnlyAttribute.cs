/*
 * Declares an empty internal sealed attribute class, adding no members of its own.
 */
namespace System.Runtime.CompilerServices
{
	using System;

	internal sealed class IsReadOnlyAttribute : Attribute
	{
	}
}
