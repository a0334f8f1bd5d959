namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// The primitive type of an action parameter value.
	/// </summary>
	internal enum PrimitiveParameterType
	{
		/// <summary>No type has been given.</summary>
		Undefined,
		/// <summary>A type that can not be mapped to a primitive type.</summary>
		Invalid,
		/// <summary>A true/false value.</summary>
		Boolean,
		/// <summary>A whole number.</summary>
		Integer,
		/// <summary>A real number.</summary>
		Number,
		/// <summary>A text value.</summary>
		String
	}
}
