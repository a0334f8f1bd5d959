namespace Elteno.Dxp.Internal
{
	using System;

	/// <summary>
	/// Marks a class whose JSON form is exchanged with the web views, naming the TypeScript module
	/// and the type name that the DTO has there.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface, Inherited = false)]
	internal sealed class TypeScriptDtoAttribute : Attribute
	{
		/// <summary>Creates a new TypeScriptDto attribute.</summary>
		/// <param name="module">The TypeScript module path, e.g. "Data/SortOrderDialog".</param>
		/// <param name="name">The name of the type in that module.</param>
		public TypeScriptDtoAttribute(string module, string name)
		{
			this.Module = module;
			this.Name = name;
		}

		/// <summary>The TypeScript module path.</summary>
		public string Module { get; }

		/// <summary>The name of the type in the TypeScript module.</summary>
		public string Name { get; }
	}
}
