/*
 * Declares an empty sealed attribute class whose only member is a parameterless constructor.
 */
using System;

#pragma warning disable 1591
namespace Microsoft.CodeAnalysis
{
	internal sealed class EmbeddedAttribute : global::System.Attribute
	{
		public EmbeddedAttribute() { }
	}
}
#pragma warning restore 1591
