using System;

namespace Elteno.Dxp.Data.Formats.Stdf.Private {
	/// <summary>
	/// An attribute indicating that the annotated type is not part of the public API of the
	/// assembly and should never be used outside the assembly.
	/// </summary>
	/// <remarks>This attribute is intended to work exclusively at compile time, there is no
	/// guarantee that it will be preserved at runtime.</remarks>
	[AttributeUsage(AttributeTargets.Class
	    | AttributeTargets.Struct
	    | AttributeTargets.Enum
	    | AttributeTargets.Constructor
	    | AttributeTargets.Method
	    | AttributeTargets.Property
	    | AttributeTargets.Field
	    | AttributeTargets.Event
	    | AttributeTargets.Interface,
	    Inherited = true)]
	internal class DoNotUseOutsideAssemblyAttribute : Attribute {
	}
}
