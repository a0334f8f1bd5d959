namespace Elteno.Dxp.Internal
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Marks a class that the web views see as a TypeScript union type alias of the given member
	/// types.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = false)]
	internal sealed class TypeScriptUnionAttribute : Attribute
	{
		/// <summary>Creates a new TypeScriptUnion attribute.</summary>
		/// <param name="types">The alternatives of the union, in order.</param>
		public TypeScriptUnionAttribute(params Type[] types)
		{
			this.Types = types;
		}

		/// <summary>The alternatives of the union, in order.</summary>
		public IReadOnlyList<Type> Types { get; }
	}
}
