/*
 * Declares an empty, sealed internal attribute with a parameterless constructor.
 */
using System;

namespace Microsoft.CodeAnalysis
{
	internal sealed class EmbeddedAttribute : Attribute
	{
		public EmbeddedAttribute() { }
	}
}
